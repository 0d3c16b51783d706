/*
 * Wraps raw bytes as a BER BIT STRING element with universal tag 3, and writes them out through
 * the stream's bit-string writer.
 */
namespace PowerShellServer.core
{
	internal class BitStringNode : Asn1Element
	{
		public BitStringNode()
		{
			this.ExpectedTag = 3;
		}
		public BitStringNode(byte[] content)
		{
			this.ExpectedTag = 3;
			this.Content = content;
		}
		public override void WriteTo(BerStream stream)
		{
			stream.WriteBitString(this.Content, this.ExpectedTag);
		}
	}
}

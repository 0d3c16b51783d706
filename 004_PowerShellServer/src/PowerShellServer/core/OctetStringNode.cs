/*
 * OCTET STRING element with universal tag 4, holding raw bytes that WriteTo writes out unchanged
 * under ExpectedTag.
 */
namespace PowerShellServer.core
{
	internal class OctetStringNode : Asn1Element
	{
		public OctetStringNode()
		{
			this.ExpectedTag = 4;
		}
		public OctetStringNode(byte[] content)
		{
			this.ExpectedTag = 4;
			this.Content = content;
		}
		public override void WriteTo(BerStream stream)
		{
			stream.WriteTaggedBytes(this.Content, this.ExpectedTag);
		}
	}
}

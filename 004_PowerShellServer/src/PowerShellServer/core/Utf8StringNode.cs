/*
 * UTF8String element with tag 12, keeping already-encoded bytes in Content and writing them
 * unchanged under that tag.
 */
namespace PowerShellServer.core
{
	internal class Utf8StringNode : Asn1Element
	{
		public Utf8StringNode()
		{
			this.ExpectedTag = 12;
		}
		public Utf8StringNode(byte[] content)
		{
			this.ExpectedTag = 12;
			this.Content = content;
		}
		public override void WriteTo(BerStream stream)
		{
			stream.WriteTaggedBytes(this.Content, this.ExpectedTag);
		}
	}
}

/*
 * PrintableString element with tag 19 that keeps its value as Text. FinishContent fills Text from
 * the decoded Content, and WriteTo passes Text through ByteUtilities.f before writing.
 */
namespace PowerShellServer.core
{
	internal class PrintableStringNode : Asn1Element
	{
		internal string Text = "";
		public PrintableStringNode()
		{
			this.ExpectedTag = 19;
		}
		public PrintableStringNode(string text)
		{
			this.ExpectedTag = 19;
			this.Text = text;
		}
		public override void WriteTo(BerStream stream)
		{
			stream.WriteTaggedBytes(ByteUtilities.f(this.Text), this.ExpectedTag);
		}
		protected internal override void FinishContent()
		{
			this.Text = ByteUtilities.f(this.Content);
		}
	}
}

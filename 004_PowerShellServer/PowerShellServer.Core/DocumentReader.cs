namespace PowerShellServer.core
{
	/// <summary>Feeds a whole XML text to XmlTextParser and ends the document (its ParseText).</summary>
	internal class DocumentReader
	{
		public void Load(XmlTextParser parser, string text)
		{
			parser.AppendRawText(text);
			parser.EndParsing();
		}
	}
}

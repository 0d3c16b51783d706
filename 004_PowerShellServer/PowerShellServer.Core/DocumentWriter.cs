namespace PowerShellServer.core
{
	/// <summary>Parses an XML fragment into the tree XmlTextParser built (its ParseIntoDom).</summary>
	internal class DocumentWriter
	{
		public void Save(XmlTextParser parser, string text)
		{
			parser.AppendRawText(text);
		}
	}
}

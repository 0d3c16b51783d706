namespace PowerShellServer.core
{
	/// <summary>Splits a text at the delimiter characters, skipping empty parts (the XPath steps of XmlTextParser).</summary>
	internal class StringTokenizer
	{
		private string[] tokens;
		private int position;

		public StringTokenizer(string text, string delimiters)
		{
			tokens = text.Split(delimiters.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
		}

		public bool HasMoreTokens()
		{
			return position < tokens.Length;
		}

		public string NextToken()
		{
			return tokens[position++];
		}
	}
}

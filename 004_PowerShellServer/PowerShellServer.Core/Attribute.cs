namespace PowerShellServer.core
{
	/// <summary>
	/// An attribute XmlTextParser collected: name, namespace URI, prefix and value (003's ServerEndpoint:
	/// GetHost is the name, GetScheme the value).
	/// </summary>
	internal class Attribute
	{
		private string name;
		private string namespaceUri;
		private string prefix;
		private string value;

		public Attribute(string name, string namespaceUri, string prefix, string value)
		{
			this.name = name;
			this.namespaceUri = namespaceUri;
			this.prefix = prefix;
			this.value = value;
		}

		/// <summary>The local name.</summary>
		public string GetDotNetLabel()
		{
			return name;
		}

		/// <summary>The value.</summary>
		public string GetOsMajorVersion()
		{
			return value;
		}
	}
}

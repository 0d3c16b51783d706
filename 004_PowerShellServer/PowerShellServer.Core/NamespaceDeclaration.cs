namespace PowerShellServer.core
{
	/// <summary>A namespace declaration (xmlns[:prefix]="uri") seen by XmlTextParser.</summary>
	internal class NamespaceDeclaration
	{
		private string uri;
		private string prefix;

		public NamespaceDeclaration(string uri, string prefix)
		{
			this.uri = uri;
			this.prefix = prefix;
		}

		/// <summary>The namespace URI.</summary>
		public string GetDotNetLabel()
		{
			return uri;
		}

		/// <summary>The prefix ("" for the default namespace).</summary>
		public string GetFrameworkName()
		{
			return prefix;
		}

		public void SetValue(string uri)
		{
			this.uri = uri;
		}
	}
}

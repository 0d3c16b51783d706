namespace PowerShellServer.core
{
	/// <summary>An element or attribute name of XmlTextParser: prefix, local name and namespace URI.</summary>
	internal class QualifiedName
	{
		public string Prefix;
		public string LocalName;
		public string NamespaceUri;
		public string Name;

		public QualifiedName(string qualifiedName)
		{
			Name = qualifiedName;
			int colon = qualifiedName.IndexOf(':');
			Prefix = colon < 0 ? "" : qualifiedName.Substring(0, colon);
			LocalName = colon < 0 ? qualifiedName : qualifiedName.Substring(colon + 1);
			NamespaceUri = "";
		}

		public QualifiedName(string prefix, string localName, string namespaceUri, string qualifiedName)
		{
			Prefix = prefix;
			LocalName = localName;
			NamespaceUri = namespaceUri;
			Name = qualifiedName;
		}
	}
}

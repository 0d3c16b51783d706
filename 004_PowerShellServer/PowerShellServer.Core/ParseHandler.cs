namespace PowerShellServer.core
{
	/// <summary>
	/// The receiver of XmlTextParser's SAX events: 003's XmlSink, under the names its implementer
	/// FileTransferClient gives them.
	/// </summary>
	internal interface ParseHandler
	{
		/// <summary>Character data, encoded in the parser's charset.</summary>
		void OnRawData(byte[] data);

		/// <summary>Start of a namespace prefix mapping (prefix, URI).</summary>
		void OnResponse(string prefix, string uri);

		/// <summary>End of a namespace prefix mapping.</summary>
		void OnStatus(string prefix);

		/// <summary>Ignorable whitespace.</summary>
		void OnMessage(string text);

		/// <summary>An entity to resolve: its name and, in values[0], its replacement text.</summary>
		void OnListing(string name, string[] values);

		/// <summary>Start of an element (namespace URI, local name, qualified name, empty element).</summary>
		void DispatchReply(string namespaceUri, string localName, string qualifiedName, bool isEmpty);

		/// <summary>End of an element.</summary>
		void HandleReply(string namespaceUri, string localName, string qualifiedName, bool isEmpty);

		/// <summary>The XML declaration or another processing instruction.</summary>
		void OnDirectory(string text);

		/// <summary>A comment.</summary>
		void OnError(string text);

		/// <summary>A special section (e.g. CDATA): its name and text.</summary>
		void OnNotice(string sectionId, string text);

		/// <summary>The document type declaration.</summary>
		void OnProgress(string text);

		/// <summary>A parse error.</summary>
		void Report(int code, string message);
	}
}

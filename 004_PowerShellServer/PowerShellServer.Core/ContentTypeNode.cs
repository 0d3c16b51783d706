namespace PowerShellServer.core
{
    /// <summary>A PKCS#7 content read whole as a constructed element (ContentInfoChoice decodes into it)</summary>
    internal class ContentTypeNode : Asn1Sequence
    {
        public ContentTypeNode(Asn1ContentSink sink)
        {
        }
    }
}

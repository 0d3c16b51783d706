namespace PowerShellServer.core
{
    /// <summary>A PKCS#7 content read whole as a constructed element (ContentInfoChoice decodes into it)</summary>
    internal class SignedDataNode : Asn1Sequence
    {
        public SignedDataNode(Asn1ContentSink sink)
        {
        }
    }
}

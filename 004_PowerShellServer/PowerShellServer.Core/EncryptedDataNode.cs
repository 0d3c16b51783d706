namespace PowerShellServer.core
{
    /// <summary>PKCS#7 EncryptedData read whole as a constructed element (ContentInfoChoice decodes into it)</summary>
    internal class EncryptedDataNode : Asn1Sequence
    {
    }
}

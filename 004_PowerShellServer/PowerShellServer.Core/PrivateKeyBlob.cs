namespace PowerShellServer.core
{
    /// <summary>A private key object (RSA or DSA); cd gives its DER form</summary>
    internal interface PrivateKeyBlob
    {
        byte[] cd();
    }
}

namespace PowerShellServer.core
{
    /// <summary>A public key object (RSA or DSA); cd gives its DER form</summary>
    internal interface KeyBlob
    {
        byte[] cd();
    }
}

namespace PowerShellServer.core
{
    /// <summary>What MessageCrypto.EncryptMessage calls when it is done with the recipients (b: release).</summary>
    internal interface ICryptoCleanup
    {
        void b();
    }
}

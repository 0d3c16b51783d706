namespace PowerShellServer.core
{
    /// <summary>
    /// What CertificateTool reports while it lists: e0 a certificate of a chain, e1 a certificate of a store,
    /// e2 an error, e3 a key container, e4 a store name
    /// </summary>
    internal interface ICertificateCallback
    {
        void e0(byte[] encoded, string subject, string issuer, string serialNumber, int errorStatus, int infoStatus);

        void e1(byte[] encoded, string subject, string issuer, string serialNumber, bool hasPrivateKey);

        void e2(int code, string description);

        void e3(string containerName, int keySpec, string algorithm, int length);

        void e4(string storeName);
    }
}

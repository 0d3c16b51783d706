using System;

namespace PowerShellServer.core
{
    /// <summary>
    /// A certificate store as CertificateTool and Certificate use it: the system stores (CertificateStore,
    /// WindowsCertStore), PFX files (ServiceStore) and key files (CertificateStoreBase)
    /// </summary>
    internal interface IServerApi
    {
        void OpenStore(int storeType, byte[] store, string password);

        void CloseStore();

        void ForEachCertificate(CertificateTool tool);

        CertificateInfo GetCertificateInfo(string subject, byte[] encoded);

        PrivateKeyBlob GetPrivateKeyObject(string subject, string password);

        KeyBlob GetPublicKeyObject(string subject, byte[] encoded);

        bool HasPrivateKeyFor(string subject);


        string ExportPrivateKeyPem(string subject, string password);

        Certificate[] FindCertificateChain(string subject);

        void RemoveCertificates(string subject);

        IntPtr GetHandle();

        void ExportPfx(string fileName, string password);

        void ImportPfxFile(string fileName, string password, string subject, int flags);

        void InstallPrivateKey(byte[] certificate, string containerName, string providerName, int keyType);

        string CreateCertificateRequest(byte[] request, long serialNumber, int validityDays);

        void ImportGeneratedCertificate(string subject, int keyType, int keySize, Certificate issuer, CertificateInfo issuerInfo, ObjectList extensions, string providerName, int validityDays);

        void AddGeneratedCertificate(string subject, int keyType, int keySize, Certificate issuer, CertificateInfo issuerInfo, ObjectList extensions, string providerName, int validityDays);
    }
}

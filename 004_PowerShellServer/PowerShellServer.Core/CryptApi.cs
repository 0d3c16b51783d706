using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>The crypt32 certificate, store and message calls, as wincrypt.h declares them.</summary>
    internal static class CryptApi
    {
        private const string Crypt32 = "crypt32.dll";

        [DllImport(Crypt32, EntryPoint = "CertNameToStrW", CharSet = CharSet.Unicode)]
        internal static extern unsafe int CertNameToStr(int encodingType, ref DataBlob name, uint stringType, char* buffer, int bufferLength);

        [DllImport(Crypt32, EntryPoint = "CertStrToNameW", CharSet = CharSet.Unicode)]
        internal static extern bool CertStrToName(int encodingType, string x500, int stringType, IntPtr reserved, IntPtr encoded, ref int encodedLength, IntPtr error);

        [DllImport(Crypt32, EntryPoint = "CertFindCertificateInStore")]
        internal static extern unsafe CertContext* CertFindCertificateInStore(IntPtr store, int encodingType, int findFlags, int findType, IntPtr findParameter, CertContext* previous);

        [DllImport(Crypt32, EntryPoint = "CertFreeCertificateContext")]
        internal static extern unsafe bool CertFreeCertificateContext(CertContext* context);

        [DllImport(Crypt32, EntryPoint = "CertAddCertificateContextToStore", SetLastError = true)]
        internal static extern unsafe bool CertAddCertificateContextToStore(IntPtr store, CertContext* context, int addDisposition, CertContext** storeContext);

        [DllImport(Crypt32, EntryPoint = "CertAddEncodedCertificateToStore", SetLastError = true)]
        internal static extern unsafe bool CertAddEncodedCertificateToStore(IntPtr store, int encodingType, byte* encoded, int encodedLength, int addDisposition, ref CertContext* context);

        [DllImport(Crypt32, EntryPoint = "CertDeleteCertificateFromStore", SetLastError = true)]
        internal static extern unsafe bool CertDeleteCertificateFromStore(CertContext* context);

        [DllImport(Crypt32, EntryPoint = "CertGetCertificateContextProperty", SetLastError = true)]
        internal static extern unsafe bool CertGetCertificateContextProperty(CertContext* context, int propertyId, IntPtr data, ref int dataLength);

        [DllImport(Crypt32, EntryPoint = "CertGetCertificateContextProperty", SetLastError = true)]
        internal static extern unsafe bool CertGetCertificateContextProperty(CertContext* context, int propertyId, FixedBuffer512* data, ref int dataLength);

        [DllImport(Crypt32, EntryPoint = "PFXImportCertStore", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern unsafe IntPtr PFXImportCertStore(DataBlob* pfx, string password, uint flags);

        [DllImport(Crypt32, EntryPoint = "CertVerifyCertificateChainPolicy", SetLastError = true)]
        internal static extern unsafe bool CertVerifyCertificateChainPolicy(void* policyOid, void* chainContext, void* policyParameters, void* policyStatus);

        [DllImport(Crypt32, EntryPoint = "CryptVerifyDetachedMessageSignature", SetLastError = true)]
        internal static extern unsafe bool CryptVerifyDetachedMessageSignature(ref ListEntry verifyParameters, uint signerIndex, byte* detachedSignature, int detachedSignatureLength, uint toBeSignedCount, byte** toBeSigned, int* toBeSignedLengths, CertContext** signerCertificate);

        [DllImport(Crypt32, EntryPoint = "CryptEncryptMessage", SetLastError = true)]
        internal static extern unsafe bool CryptEncryptMessage(ProcessHandleInfo* encryptParameters, int recipientCount, CertContext** recipients, byte* toBeEncrypted, int toBeEncryptedLength, byte* encrypted, int* encryptedLength);

        [DllImport(Crypt32, EntryPoint = "CryptDecryptMessage", SetLastError = true)]
        internal static extern unsafe bool CryptDecryptMessage(PacketBuffer* decryptParameters, byte* encrypted, int encryptedLength, byte* decrypted, int* decryptedLength, CertContext** exchangeCertificate);
    }
}

using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>
    /// The CryptoAPI key-container, certificate-context and store calls (advapi32, crypt32) and the
    /// SSPI message functions (secur32) that SChannel runs through, as wincrypt.h and sspi.h declare them.
    /// </summary>
    internal static class CertContextFactory
    {
        private const string Advapi32 = "advapi32.dll";
        private const string Crypt32 = "crypt32.dll";
        private const string Secur32 = "secur32.dll";

        internal delegate bool StoreEnumCallback(IntPtr storeName, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr argument);

        internal delegate int ApplyControlTokenFunction(CredentialHandle context, ref SecBufferDescriptor input);

        internal unsafe delegate int EncryptMessageFunction(CredentialHandle context, uint qualityOfProtection, void* message, uint sequenceNumber);

        internal unsafe delegate int DecryptMessageFunction(CredentialHandle context, void* message, uint sequenceNumber, uint* qualityOfProtection);

        [DllImport(Secur32, EntryPoint = "ApplyControlToken")]
        private static extern int ApplyControlToken(CredentialHandle context, ref SecBufferDescriptor input);

        [DllImport(Secur32, EntryPoint = "EncryptMessage")]
        private static extern unsafe int EncryptMessage(CredentialHandle context, uint qualityOfProtection, void* message, uint sequenceNumber);

        [DllImport(Secur32, EntryPoint = "DecryptMessage")]
        private static extern unsafe int DecryptMessage(CredentialHandle context, void* message, uint sequenceNumber, uint* qualityOfProtection);

        internal static readonly ApplyControlTokenFunction b0 = ApplyControlToken;

        internal static readonly unsafe EncryptMessageFunction bz = EncryptMessage;

        internal static readonly unsafe DecryptMessageFunction by = DecryptMessage;

        [DllImport(Secur32, EntryPoint = "DeleteSecurityContext")]
        internal static extern int DeleteSecurityContext(CredentialHandle context);

        [DllImport(Advapi32, EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool AcquireContext(ref IntPtr provider, string container, string providerName, uint providerType, uint flags);

        [DllImport(Advapi32, EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool b1(ref IntPtr provider, string container, string providerName, uint providerType, uint flags);

        [DllImport(Advapi32, EntryPoint = "CryptReleaseContext", SetLastError = true)]
        internal static extern bool b2(IntPtr provider, uint flags);

        [DllImport(Advapi32, EntryPoint = "CryptGenKey", SetLastError = true)]
        internal static extern bool b3(IntPtr provider, int algorithmId, uint flags, ref IntPtr key);

        [DllImport(Advapi32, EntryPoint = "CryptDestroyKey", SetLastError = true)]
        internal static extern bool b4(IntPtr key);

        [DllImport(Advapi32, EntryPoint = "CryptGetProvParam", SetLastError = true)]
        internal static extern bool b5(IntPtr provider, uint parameter, byte[] data, ref int dataLength, uint flags);

        [DllImport(Advapi32, EntryPoint = "CryptGetKeyParam", SetLastError = true)]
        internal static extern bool b6(IntPtr key, uint parameter, byte[] data, ref int dataLength, uint flags);

        [DllImport(Advapi32, EntryPoint = "CryptGetUserKey", SetLastError = true)]
        internal static extern bool b7(IntPtr provider, int keySpec, ref IntPtr key);

        [DllImport(Advapi32, EntryPoint = "CryptExportKey", SetLastError = true)]
        internal static extern bool b8(IntPtr key, IntPtr exportKey, int blobType, int flags, byte[] data, ref int dataLength);

        [DllImport(Crypt32, EntryPoint = "CertCreateCertificateContext", SetLastError = true)]
        internal static extern IntPtr CreateCertificateContext(int encodingType, byte[] encoded, int encodedLength);

        [DllImport(Crypt32, EntryPoint = "CertCreateCertificateContext", SetLastError = true)]
        internal static extern IntPtr a(int encodingType, byte[] encoded, int encodedLength);

        [DllImport(Crypt32, EntryPoint = "CertFreeCertificateContext")]
        internal static extern bool FreeCertificateContext(IntPtr context);

        [DllImport(Crypt32, EntryPoint = "CertFreeCertificateContext")]
        internal static extern bool a(IntPtr context);

        [DllImport(Crypt32, EntryPoint = "CertDuplicateCertificateContext")]
        internal static extern IntPtr c(IntPtr context);

        [DllImport(Crypt32, EntryPoint = "CertDeleteCertificateFromStore", SetLastError = true)]
        internal static extern bool d(IntPtr context);

        [DllImport(Crypt32, EntryPoint = "CertFreeCertificateChain")]
        internal static extern void FreeCertificateChain(IntPtr chainContext);

        [DllImport(Crypt32, EntryPoint = "CertFreeCertificateChain")]
        internal static extern void b(IntPtr chainContext);

        [DllImport(Crypt32, EntryPoint = "CryptFindOIDInfo")]
        internal static extern IntPtr a(uint keyType, byte[] key, int groupId);

        [DllImport(Crypt32, EntryPoint = "CertEnumSystemStore", SetLastError = true)]
        internal static extern bool a(int flags, IntPtr systemStoreLocation, IntPtr argument, StoreEnumCallback callback);

        [DllImport(Crypt32, EntryPoint = "CertFindCertificateInStore", SetLastError = true)]
        internal static extern IntPtr a(IntPtr store, int encodingType, int findFlags, int findType, IntPtr findParameter, IntPtr previous);

        [DllImport(Crypt32, EntryPoint = "CertGetCertificateContextProperty", SetLastError = true)]
        internal static extern bool a(IntPtr context, int propertyId, IntPtr data, ref int dataLength);

        [DllImport(Crypt32, EntryPoint = "CertSetCertificateContextProperty", SetLastError = true)]
        internal static extern bool a(IntPtr context, uint propertyId, uint flags, char[] data);

        [DllImport(Crypt32, EntryPoint = "CertCloseStore", SetLastError = true)]
        internal static extern bool a(IntPtr store, int flags);

        [DllImport(Crypt32, EntryPoint = "CryptAcquireCertificatePrivateKey", SetLastError = true)]
        private static extern bool CryptAcquireCertificatePrivateKey(IntPtr context, int flags, IntPtr parameters, ref IntPtr provider, ref int keySpec, ref bool callerFreeProvider);

        [DllImport(Crypt32, EntryPoint = "CertOpenStore", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CertOpenStore(IntPtr storeProvider, int encodingType, IntPtr provider, int flags, string parameter);

        [DllImport(Crypt32, EntryPoint = "CertAddCertificateContextToStore", SetLastError = true)]
        private static extern bool CertAddCertificateContextToStore(IntPtr store, IntPtr context, int addDisposition, IntPtr storeContext);

        [DllImport(Crypt32, EntryPoint = "CryptDecodeObject", SetLastError = true)]
        private static extern bool CryptDecodeObject(int encodingType, IntPtr structType, byte[] encoded, int encodedLength, int flags, byte[] structInfo, ref int structInfoLength);

        [DllImport(Crypt32, EntryPoint = "PFXExportCertStore", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern unsafe bool PFXExportCertStore(IntPtr store, DataBlob* pfx, string password, uint flags);

        internal static bool a(IntPtr context, int flags, ref IntPtr provider, ref int keySpec, ref bool callerFreeProvider)
        {
            return CryptAcquireCertificatePrivateKey(context, flags, IntPtr.Zero, ref provider, ref keySpec, ref callerFreeProvider);
        }

        internal static IntPtr a(int storeProvider, int encodingType, IntPtr provider, int flags, string parameter)
        {
            return CertOpenStore(new IntPtr(storeProvider), encodingType, provider, flags, parameter);
        }

        internal static bool a(IntPtr store, IntPtr context, int addDisposition)
        {
            return CertAddCertificateContextToStore(store, context, addDisposition, IntPtr.Zero);
        }

        internal static bool a(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] structInfo, ref int structInfoLength)
        {
            return CryptDecodeObject(encodingType, new IntPtr(structType), encoded, encodedLength, flags, structInfo, ref structInfoLength);
        }

        internal static unsafe bool a(IntPtr store, DataBlob pfx, string password, uint flags)
        {
            return PFXExportCertStore(store, &pfx, password, flags);
        }
    }
}

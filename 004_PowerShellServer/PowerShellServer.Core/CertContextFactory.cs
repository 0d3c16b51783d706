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

        [DllImport(Advapi32, EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool AcquireContext(ref IntPtr provider, string container, string providerName, uint providerType, uint flags);

        [DllImport(Crypt32, EntryPoint = "CertCreateCertificateContext", SetLastError = true)]
        internal static extern IntPtr CreateCertificateContext(int encodingType, byte[] encoded, int encodedLength);

        [DllImport(Crypt32, EntryPoint = "CertFreeCertificateContext")]
        internal static extern bool a(IntPtr context);
    }
}

using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>The secur32 (SSPI) and kernel32 calls of the Kerberos/NTLM client, as sspi.h declares them.</summary>
    internal static class SspiApi
    {
        private const string Secur32 = "secur32.dll";

        [DllImport(Secur32, EntryPoint = "AcquireCredentialsHandleA", CharSet = CharSet.Ansi)]
        internal static extern unsafe int AcquireCredentialsHandle(string principal, string package, int credentialUse,
            void* logonId, void* authData, nuint getKeyFunction, nuint getKeyArgument,
            [In, Out] CredentialHandle credential, void* expiry);

        [DllImport(Secur32, EntryPoint = "FreeCredentialsHandle")]
        internal static extern int FreeCredentialsHandle(CredentialHandle credential);

        [DllImport(Secur32, EntryPoint = "InitializeSecurityContextA", CharSet = CharSet.Ansi)]
        internal static extern unsafe int d(CredentialHandle credential, CredentialHandle context, string targetName,
            uint contextRequirements, int reserved1, int targetDataRepresentation, SecBufferDescriptor* input,
            int reserved2, [In, Out] CredentialHandle newContext, SecBufferDescriptor* output,
            ref uint contextAttributes, ref ulong expiry);

        [DllImport(Secur32, EntryPoint = "AcceptSecurityContext")]
        internal static extern unsafe int d(CredentialHandle credential, CredentialHandle context, SecBufferDescriptor* input,
            uint contextRequirements, int targetDataRepresentation, [In, Out] CredentialHandle newContext,
            SecBufferDescriptor* output, ref uint contextAttributes, ref ulong expiry);

        [DllImport(Secur32, EntryPoint = "QueryContextAttributesA")]
        internal static extern unsafe int d(CredentialHandle context, uint attribute, void* buffer);

        [DllImport(Secur32, EntryPoint = "FreeContextBuffer")]
        internal static extern unsafe int d(void* buffer);

        [DllImport(Secur32, EntryPoint = "QuerySecurityContextToken")]
        internal static extern int d(CredentialHandle context, out IntPtr token);

        [DllImport(Secur32, EntryPoint = "DeleteSecurityContext")]
        internal static extern int g(CredentialHandle context);

        [DllImport(Secur32, EntryPoint = "MakeSignature")]
        internal static extern unsafe int h(CredentialHandle context, uint qualityOfProtection, SecBufferDescriptor* message,
            uint sequenceNumber);

        [DllImport(Secur32, EntryPoint = "VerifySignature")]
        internal static extern unsafe int h(CredentialHandle context, SecBufferDescriptor* message, uint sequenceNumber,
            ref uint qualityOfProtection);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        internal static extern bool CloseHandle(IntPtr handle);
    }
}

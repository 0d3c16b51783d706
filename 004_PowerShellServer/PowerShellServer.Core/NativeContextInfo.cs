using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>schannel.h SCHANNEL_CRED.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct NativeContextInfo
    {
        internal uint Version;
        internal uint CredentialCount;
        internal CertContext** Credentials;
        internal void* RootStore;
        internal uint MapperCount;
        internal void** Mappers;
        internal uint SupportedAlgorithmCount;
        internal uint* SupportedAlgorithms;
        internal int EnabledProtocols;
        internal int MinimumCipherStrength;
        internal int MaximumCipherStrength;
        internal uint SessionLifespan;
        internal uint Flags;
        internal uint CredentialFormat;
    }
}

using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>wincrypt.h CERT_CHAIN_POLICY_STATUS: a = cbSize, b = dwError, c = lChainIndex, d = lElementIndex, e = pvExtraPolicyStatus.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct ProcessInfoBlock
    {
        internal int a;
        internal uint b;
        internal int c;
        internal int d;
        internal void* e;

        internal uint Status
        {
            get { return b; }
        }
    }

    /// <summary>wincrypt.h CERT_CHAIN_POLICY_PARA: a = cbSize, b = dwFlags, c = pvExtraPolicyPara.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct ChainPolicyParameters
    {
        internal int a;
        internal int b;
        internal void* c;
    }

    /// <summary>wincrypt.h SSL_EXTRA_CERT_CHAIN_POLICY_PARA (HTTPSPolicyCallbackData): cbSize, dwAuthType, fdwChecks, pwszServerName.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct TokenInfo
    {
        internal int Id;
        internal uint Flags;
        internal uint Mask;
        internal char* Name;
    }
}

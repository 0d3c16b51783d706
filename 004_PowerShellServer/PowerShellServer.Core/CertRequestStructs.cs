using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>wincrypt.h CERT_INFO as the certificate builder fills it: a = dwVersion, b = SerialNumber, c = SignatureAlgorithm, d = Issuer, e = NotBefore, f = NotAfter, g = Subject, h = SubjectPublicKeyInfo, i/j = Issuer/SubjectUniqueId, k = cExtension, l = rgExtension.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct dv
    {
        internal uint a;
        internal CryptoBlob b;
        internal PipeMessage c;
        internal DataBlob d;
        internal UintPair e;
        internal UintPair f;
        internal DataBlob g;
        internal PublicKeyInfo h;
        internal BitBlob i;
        internal BitBlob j;
        internal uint k;
        internal IntPtr l;
    }

    /// <summary>wincrypt.h CERT_REQUEST_INFO: a = dwVersion, b = Subject, c = SubjectPublicKeyInfo, d = cAttribute, e = rgAttribute.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RequestParams
    {
        internal uint a;
        internal DataBlob b;
        internal PublicKeyInfo c;
        internal uint d;
        internal IntPtr e;
    }

    /// <summary>wincrypt.h CERT_TRUST_STATUS: a = dwErrorStatus, b = dwInfoStatus.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct StoreCounts
    {
        internal int a;
        internal int b;
    }
}

using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>The encoded bytes of a CERT_CONTEXT (the other credential calls are CertificateUtilities').</summary>
    internal static class CredentialFactory
    {
        internal static unsafe byte[] GetEncodedCertificate(IntPtr certificate)
        {
            CertContext* context = (CertContext*)certificate;
            byte[] encoded = new byte[context->EncodedLength];
            Marshal.Copy((IntPtr)context->EncodedData, encoded, 0, encoded.Length);
            return encoded;
        }
    }
}

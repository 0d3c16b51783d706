using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>
    /// The Windows certificate context of a Certificate, for the SChannel credentials of a SecureChannel.
    /// </summary>
    public partial class Certificate
    {
        /// <summary>
        /// The CERT_CONTEXT of the certificate with this subject ("*": the first one) in its Windows store:
        /// the current user's (0) or the machine's (1) system store, or a PFX file (2) or blob (3);
        /// IntPtr.Zero for the other store types, which hold no Windows certificate.
        /// </summary>
        internal unsafe IntPtr GetContextHandle()
        {
            IntPtr store;
            switch (storeType)
            {
                case 0:
                case 1:
                    store = CryptoKeyBlobs.OpenCertificateStore((storeType == 0 ? 65536 : 131072) | 16384, ByteUtilities.f(storeData));
                    break;
                case 2:
                case 3:
                    byte[] pfx = storeType == 2 ? System.IO.File.ReadAllBytes(ByteUtilities.f(storeData)) : storeData;
                    fixed (byte* pfxPtr = pfx)
                    {
                        DataBlob blob = new DataBlob();
                        blob.Length = pfx.Length;
                        blob.Data = new IntPtr(pfxPtr);
                        store = CryptApi.PFXImportCertStore(&blob, storePassword, 0);
                    }
                    if (store == IntPtr.Zero)
                        throw new CertificateException("Cannot open PFX store: " + NativeMethods.GetLastErrorMessage());
                    break;
                default:
                    return IntPtr.Zero;
            }
            IntPtr name = Marshal.StringToHGlobalUni(subject);
            try
            {
                bool any = subject == null || subject.Length == 0 || subject == "*";
                IntPtr context = CertContextFactory.a(store, 65537, 0, any ? 0 : 524295, any ? IntPtr.Zero : name, IntPtr.Zero);
                if (context == IntPtr.Zero)
                    throw new CertificateException("Certificate not found: " + subject);
                return context;
            }
            finally
            {
                Marshal.FreeHGlobal(name);
                CertContextFactory.a(store, 0);
            }
        }
    }
}

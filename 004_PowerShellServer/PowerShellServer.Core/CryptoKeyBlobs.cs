using System;

namespace PowerShellServer.core
{
    /// <summary>crypt32 CertOpenStore of a system store by its name (CERT_STORE_PROV_SYSTEM_W).</summary>
    internal static class CryptoKeyBlobs
    {
        internal static IntPtr OpenCertificateStore(int flags, string name)
        {
            IntPtr store = CertContextFactory.a(10, 0, IntPtr.Zero, flags, name);
            if (store == IntPtr.Zero)
            {
                throw new CertificateException("Cannot open certificate store: " + NativeMethods.GetLastErrorMessage());
            }
            return store;
        }
    }
}

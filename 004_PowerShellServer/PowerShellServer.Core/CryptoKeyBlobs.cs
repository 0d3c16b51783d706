using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>crypt32 CertOpenStore of a system store by its name (CERT_STORE_PROV_SYSTEM_W).</summary>
    internal static class CryptoKeyBlobs
    {
        [DllImport("crypt32.dll", EntryPoint = "CertOpenStore", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CertOpenStore(IntPtr storeProvider, int encodingType, IntPtr provider, int flags, string parameter);

        internal static IntPtr OpenCertificateStore(int flags, string name)
        {
            IntPtr store = CertOpenStore(new IntPtr(10), 0, IntPtr.Zero, flags, name);
            if (store == IntPtr.Zero)
            {
                throw new CertificateException("Cannot open certificate store: " + NativeMethods.GetLastErrorMessage());
            }
            return store;
        }
    }
}

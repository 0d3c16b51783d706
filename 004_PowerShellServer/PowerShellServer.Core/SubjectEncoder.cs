using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>
    /// A distinguished name in its encoded X.500 form for a certificate request (crypt32 CertStrToName), or a blob to fill:
    /// a(name) encodes, a(size) allocates, a() gives the blob
    /// </summary>
    internal class SubjectEncoder
    {
        private DataBlob encoded;

        internal void a(string name)
        {
            int length = 0;
            if (!CryptApi.CertStrToName(65537, name, 2, IntPtr.Zero, IntPtr.Zero, ref length, IntPtr.Zero))
            {
                throw new CertificateException("Cannot encode the subject name: " + NativeMethods.GetLastErrorMessage());
            }
            encoded.Data = Marshal.AllocHGlobal(length);
            encoded.Length = length;
            if (!CryptApi.CertStrToName(65537, name, 2, IntPtr.Zero, encoded.Data, ref encoded.Length, IntPtr.Zero))
            {
                throw new CertificateException("Cannot encode the subject name: " + NativeMethods.GetLastErrorMessage());
            }
        }

        /// <summary>an empty blob of size bytes for crypt32 to fill</summary>
        internal void a(int size)
        {
            encoded.Data = Marshal.AllocHGlobal(size);
            encoded.Length = size;
        }

        internal DataBlob a()
        {
            return encoded;
        }
    }
}

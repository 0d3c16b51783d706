using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>
    /// What crypt32 structures hold, where CertificateUtilities has no reader for it
    /// </summary>
    internal class NameText
    {
        /// <summary>the name (pwszName) of a CRYPT_OID_INFO that CryptFindOIDInfo returned</summary>
        internal static string a(IntPtr oidInfo)
        {
            if (oidInfo == IntPtr.Zero)
            {
                return "";
            }
            return Marshal.PtrToStringUni(Marshal.ReadIntPtr(oidInfo, IntPtr.Size * 2));
        }

        /// <summary>the serial number of a CERT_CONTEXT in hex, most significant byte first</summary>
        internal static unsafe string d(IntPtr certContext)
        {
            CertContext* context = (CertContext*)certContext;
            byte[] serial = new byte[context->CertInfo->SerialNumber.Length];
            Marshal.Copy(context->CertInfo->SerialNumber.Data, serial, 0, serial.Length);
            Array.Reverse(serial);
            return BitConverter.ToString(serial).Replace("-", "");
        }

        /// <summary>the length in bits of the public key of a CERT_CONTEXT</summary>
        internal static int g(IntPtr certContext)
        {
            byte[] encoded = CredentialFactory.GetEncodedCertificate(certContext);
            return new System.Security.Cryptography.X509Certificates.X509Certificate2(encoded).PublicKey.Key.KeySize;
        }

        /// <summary>the public key info of a CERT_CONTEXT (algorithm and key bits)</summary>
        internal static unsafe CertBlobPair b(IntPtr certContext)
        {
            CertContext* context = (CertContext*)certContext;
            return *(CertBlobPair*)&context->CertInfo->SubjectPublicKeyInfo;
        }

        /// <summary>the CERT_EXTENSION after previous (the first one for IntPtr.Zero)</summary>
        internal static unsafe IntPtr a(IntPtr certContext, IntPtr previous)
        {
            CertContext* context = (CertContext*)certContext;
            return previous == IntPtr.Zero ? context->CertInfo->Extensions : previous + IntPtr.Size * 4;
        }

        /// <summary>the value of a CERT_EXTENSION (pszObjId, fCritical, Value)</summary>
        internal static byte[] j(IntPtr extension)
        {
            byte[] value = new byte[Marshal.ReadInt32(extension, IntPtr.Size * 2)];
            Marshal.Copy(Marshal.ReadIntPtr(extension, IntPtr.Size * 3), value, 0, value.Length);
            return value;
        }
    }
}

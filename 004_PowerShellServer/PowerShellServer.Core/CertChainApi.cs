using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>
    /// crypt32 certificate chains (CertGetCertificateChain and a walk over CERT_CHAIN_CONTEXT,
    /// CERT_SIMPLE_CHAIN and CERT_CHAIN_ELEMENT) and the certificate builder's calls
    /// (CryptExportPublicKeyInfo, CryptSignAndEncodeCertificate, PFXExportCertStore, key provider info).
    /// </summary>
    internal static class CertChainApi
    {
        private const string Crypt32 = "crypt32.dll";
        private const int EncodingType = 65537;

        [StructLayout(LayoutKind.Sequential)]
        private struct ChainContext
        {
            internal int Size;
            internal StoreCounts TrustStatus;
            internal int ChainCount;
            internal IntPtr Chains;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SimpleChain
        {
            internal int Size;
            internal StoreCounts TrustStatus;
            internal int ElementCount;
            internal IntPtr Elements;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ChainElement
        {
            internal int Size;
            internal IntPtr Certificate;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ChainParameters
        {
            internal int Size;
            internal int UsageType;
            internal int UsageCount;
            internal IntPtr Usages;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct KeyProviderInfo
        {
            internal string ContainerName;
            internal string ProviderName;
            internal uint ProviderType;
            internal uint Flags;
            internal uint ParameterCount;
            internal IntPtr Parameters;
            internal int KeySpec;
        }

        [DllImport(Crypt32, EntryPoint = "CertGetCertificateChain", SetLastError = true)]
        private static extern bool CertGetCertificateChain(IntPtr engine, IntPtr context, IntPtr time, IntPtr additionalStore, ref ChainParameters parameters, int flags, IntPtr reserved, out IntPtr chainContext);

        [DllImport(Crypt32, EntryPoint = "CryptExportPublicKeyInfo", SetLastError = true)]
        private static extern bool CryptExportPublicKeyInfo(IntPtr provider, int keySpec, int encodingType, IntPtr info, ref int infoLength);

        [DllImport(Crypt32, EntryPoint = "CryptSignAndEncodeCertificate", SetLastError = true)]
        private static extern unsafe bool CryptSignAndEncodeCertificate(IntPtr provider, int keySpec, int encodingType, IntPtr structType, void* structInfo, PipeMessage* signatureAlgorithm, IntPtr reserved, byte[] encoded, ref int encodedLength);

        [DllImport(Crypt32, EntryPoint = "PFXExportCertStore", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern unsafe bool PFXExportCertStore(IntPtr store, DataBlob* pfx, string password, uint flags);

        [DllImport(Crypt32, EntryPoint = "CertSetCertificateContextProperty", SetLastError = true)]
        private static extern bool CertSetCertificateContextProperty(IntPtr context, int propertyId, uint flags, ref KeyProviderInfo data);

        internal static IntPtr GetChain(IntPtr certificate, int flags)
        {
            ChainParameters parameters = new ChainParameters();
            parameters.Size = Marshal.SizeOf(typeof(ChainParameters));
            IntPtr chain;
            if (!CertGetCertificateChain(IntPtr.Zero, certificate, IntPtr.Zero, IntPtr.Zero, ref parameters, flags, IntPtr.Zero, out chain))
            {
                throw new CertificateException("Cannot get the certificate chain: " + NativeMethods.GetLastErrorMessage());
            }
            return chain;
        }

        internal static unsafe IntPtr GetSimpleChains(IntPtr chain)
        {
            return ((ChainContext*)chain)->Chains;
        }

        internal static unsafe int GetSimpleChainCount(IntPtr chain)
        {
            return ((ChainContext*)chain)->ChainCount;
        }

        internal static unsafe IntPtr NextSimpleChain(IntPtr simpleChains)
        {
            return simpleChains + IntPtr.Size;
        }

        internal static unsafe IntPtr GetFirstElement(IntPtr simpleChains)
        {
            return ((SimpleChain*)Marshal.ReadIntPtr(simpleChains))->Elements;
        }

        internal static unsafe int GetElementCount(IntPtr simpleChains)
        {
            return ((SimpleChain*)Marshal.ReadIntPtr(simpleChains))->ElementCount;
        }

        internal static IntPtr NextElement(IntPtr elements)
        {
            return elements + IntPtr.Size;
        }

        internal static unsafe IntPtr GetCertificate(IntPtr elements)
        {
            return ((ChainElement*)Marshal.ReadIntPtr(elements))->Certificate;
        }

        internal static IntPtr j(IntPtr certificate)
        {
            return GetChain(certificate, 0);
        }

        internal static IntPtr i(IntPtr chain)
        {
            return GetSimpleChains(chain);
        }

        internal static int h(IntPtr chain)
        {
            return GetSimpleChainCount(chain);
        }

        internal static IntPtr g(IntPtr simpleChains)
        {
            return NextSimpleChain(simpleChains);
        }

        internal static IntPtr f(IntPtr simpleChains)
        {
            return GetFirstElement(simpleChains);
        }

        internal static int e(IntPtr simpleChains)
        {
            return GetElementCount(simpleChains);
        }

        internal static IntPtr d(IntPtr elements)
        {
            return GetCertificate(elements);
        }

        internal static IntPtr c(IntPtr elements)
        {
            return NextElement(elements);
        }

        internal static unsafe StoreCounts b(IntPtr chain)
        {
            return ((ChainContext*)chain)->TrustStatus;
        }

        internal static unsafe IntPtr a(IntPtr certificate)
        {
            return (IntPtr)((CertContext*)certificate)->CertInfo;
        }

        internal static unsafe DataBlob k(IntPtr certificate)
        {
            return ((CertContext*)certificate)->CertInfo->Subject;
        }

        internal static unsafe PipeMessage l(IntPtr certificate)
        {
            return ((CertContext*)certificate)->CertInfo->SignatureAlgorithm;
        }

        internal static unsafe void a(int size, IntPtr provider, int keySpec, ref PublicKeyInfo info)
        {
            IntPtr buffer = Marshal.AllocHGlobal(size);
            if (!CryptExportPublicKeyInfo(provider, keySpec, EncodingType, buffer, ref size))
            {
                string message = "Cannot export the public key: " + NativeMethods.GetLastErrorMessage();
                Marshal.FreeHGlobal(buffer);
                throw new CertificateException(message);
            }
            info = *(PublicKeyInfo*)buffer;
        }

        internal static unsafe void a(IntPtr provider, int keySpec, byte[] algorithmOid, RequestParams request, byte[] encoded, ref int length)
        {
            fixed (byte* oid = algorithmOid)
            {
                PipeMessage algorithm = new PipeMessage();
                algorithm.ObjectId = oid;
                if (!CryptSignAndEncodeCertificate(provider, keySpec, EncodingType, new IntPtr(4), &request, &algorithm, IntPtr.Zero, encoded, ref length))
                {
                    throw new CertificateException("Cannot sign the certificate request: " + NativeMethods.GetLastErrorMessage());
                }
            }
        }

        internal static unsafe void a(IntPtr provider, int keySpec, dv info, PipeMessage algorithm, byte[] encoded, ref int length)
        {
            if (!CryptSignAndEncodeCertificate(provider, keySpec, EncodingType, new IntPtr(2), &info, &algorithm, IntPtr.Zero, encoded, ref length))
            {
                throw new CertificateException("Cannot sign the certificate: " + NativeMethods.GetLastErrorMessage());
            }
        }

        internal static unsafe void a(byte[] algorithmOid, ref dv info)
        {
            IntPtr oid = Marshal.AllocHGlobal(algorithmOid.Length);
            Marshal.Copy(algorithmOid, 0, oid, algorithmOid.Length);
            info.c.ObjectId = (byte*)oid;
        }

        internal static unsafe RequestParams a(byte[] decoded)
        {
            fixed (byte* data = decoded)
            {
                return *(RequestParams*)data;
            }
        }

        internal static unsafe byte[] a(int size, IntPtr store, DataBlob pfx, string password, uint flags)
        {
            byte[] buffer = new byte[size];
            fixed (byte* data = buffer)
            {
                pfx.Data = (IntPtr)data;
                pfx.Length = size;
                if (!PFXExportCertStore(store, &pfx, password, flags))
                {
                    throw new CertificateException("Cannot export the certificate: " + NativeMethods.GetLastErrorMessage());
                }
            }
            byte[] result = new byte[pfx.Length];
            Array.Copy(buffer, result, result.Length);
            return result;
        }

        internal static void a(string containerName, string providerName, uint flags, int keySpec, uint providerType, IntPtr certificate)
        {
            KeyProviderInfo info = new KeyProviderInfo();
            info.ContainerName = containerName;
            info.ProviderName = providerName;
            info.ProviderType = providerType;
            info.Flags = flags;
            info.KeySpec = keySpec;
            if (!CertSetCertificateContextProperty(certificate, 2, 0, ref info))
            {
                throw new CertificateException("Cannot set the key provider of the certificate: " + NativeMethods.GetLastErrorMessage());
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>wincrypt.h CERT_CONTEXT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct CertContext
    {
        internal int EncodingType;
        internal byte* EncodedData;
        internal uint EncodedLength;
        internal CertInfo* CertInfo;
        internal IntPtr Store;
    }

    /// <summary>wincrypt.h CERT_INFO.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CertInfo
    {
        internal uint Version;
        internal DataBlob SerialNumber;
        internal PipeMessage SignatureAlgorithm;
        internal DataBlob Issuer;
        internal UintPair NotBefore;
        internal UintPair NotAfter;
        internal DataBlob Subject;
        internal PublicKeyInfo SubjectPublicKeyInfo;
        internal BitBlob IssuerUniqueId;
        internal BitBlob SubjectUniqueId;
        internal uint ExtensionCount;
        internal IntPtr Extensions;
    }

    /// <summary>wincrypt.h CRYPT_DATA_BLOB (CERT_NAME_BLOB, CRYPT_INTEGER_BLOB...): cbData, pbData.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DataBlob
    {
        internal int Length;
        internal IntPtr Data;
    }

    /// <summary>wincrypt.h CRYPT_OBJID_BLOB / CRYPT_INTEGER_BLOB as CERT_INFO and CRYPT_ALGORITHM_IDENTIFIER hold it: a = cbData, b = pbData.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CryptoBlob
    {
        internal int a;
        internal IntPtr b;
    }

    /// <summary>wincrypt.h CRYPT_BIT_BLOB.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct BitBlob
    {
        internal int Length;
        internal byte* Data;
        internal int UnusedBits;
    }

    /// <summary>wincrypt.h CRYPT_ALGORITHM_IDENTIFIER: pszObjId, Parameters.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct PipeMessage
    {
        internal byte* ObjectId;
        internal DataBlob Parameters;
    }

    /// <summary>wincrypt.h CRYPT_ALGORITHM_IDENTIFIER as the public key info holds it: pszObjId, Parameters (Blob).</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct AlgorithmBlob
    {
        internal byte* ObjectId;
        internal DataBlob Blob;
    }

    /// <summary>wincrypt.h CERT_PUBLIC_KEY_INFO: Algorithm, PublicKey.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PublicKeyInfo
    {
        internal PipeMessage Algorithm;
        internal BitBlob PublicKey;
    }

    /// <summary>wincrypt.h CERT_PUBLIC_KEY_INFO read as its two blobs: Outer = Algorithm (its Parameters), Blob = PublicKey.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CertBlobPair
    {
        internal AlgorithmBlob Outer;
        internal BitBlob Blob;
    }

    /// <summary>A 512-byte buffer that CertGetCertificateContextProperty(CERT_KEY_PROV_INFO_PROP_ID) fills: wincrypt.h CRYPT_KEY_PROV_INFO at its start.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 512)]
    internal unsafe struct FixedBuffer512
    {
        internal char* ContainerName;
        internal char* ProviderName;
        internal uint ProviderType;
        internal uint Flags;
        internal uint ParameterCount;
        internal IntPtr Parameters;
        internal uint KeySpec;
    }
}

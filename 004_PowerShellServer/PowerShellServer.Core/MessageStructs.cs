using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>wincrypt.h CRYPT_VERIFY_MESSAGE_PARA: a = cbSize, b = dwMsgAndCertEncodingType, c = hCryptProv, d = pfnGetSignerCertificate, e = pvGetArg.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ListEntry
    {
        internal int a;
        internal int b;
        internal IntPtr c;
        internal IntPtr d;
        internal IntPtr e;
    }

    /// <summary>wincrypt.h CRYPT_ALGORITHM_IDENTIFIER of CryptEncryptMessage: a = pszObjId, b = Parameters.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct EncryptAlgorithmSpec
    {
        internal byte* a;
        internal CryptoBlob b;
    }

    /// <summary>wincrypt.h CRYPT_ENCRYPT_MESSAGE_PARA: a = cbSize, b = dwMsgEncodingType, c = hCryptProv, d = ContentEncryptionAlgorithm, e = pvEncryptionAuxInfo, f = dwFlags, g = dwInnerContentType.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct ProcessHandleInfo
    {
        internal int a;
        internal int b;
        internal IntPtr c;
        internal EncryptAlgorithmSpec d;
        internal void* e;
        internal int f;
        internal int g;
    }

    /// <summary>wincrypt.h CMSG_RC2_AUX_INFO: cbSize, dwBitLen.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SizeInt
    {
        internal int Width;
        internal int Height;
    }

    /// <summary>wincrypt.h CRYPT_DECRYPT_MESSAGE_PARA: cbSize, dwMsgAndCertEncodingType, cMessageStore, rghMessageStore.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct PacketBuffer
    {
        internal int Offset;
        internal int Size;
        internal int Capacity;
        internal void** Data;
    }
}

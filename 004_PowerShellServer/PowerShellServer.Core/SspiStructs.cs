using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>sspi.h SecBuffer: a = cbBuffer, b = BufferType, c = pvBuffer.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct BufferInfo
    {
        internal int a;
        internal int b;
        internal byte* c;

        internal int Size
        {
            get { return a; }
        }

        internal int BufferType
        {
            get { return b; }
        }
    }

    /// <summary>sspi.h SecBufferDesc: a = ulVersion, b = cBuffers, c = pBuffers.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct SecBufferDescriptor
    {
        internal int a;
        internal int b;
        internal BufferInfo* c;
    }

    /// <summary>sspi.h SecPkgContext_NativeNames: client and server name (ANSI strings the package allocates).</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct HandlePair
    {
        internal IntPtr First;
        internal IntPtr Second;
    }

    /// <summary>sspi.h SecPkgContext_Names: the user name (an ANSI string the package allocates).</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct HandleWrapper
    {
        internal IntPtr Handle;
    }

    /// <summary>schannel.h SecPkgContext_ConnectionInfo.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ConnectionInfo
    {
        internal uint Protocol;
        internal uint Cipher;
        internal uint CipherStrength;
        internal uint Hash;
        internal uint HashStrength;
        internal uint Exchange;
        internal uint ExchangeStrength;
    }

    /// <summary>sspi.h SecPkgContext_StreamSizes.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SslStreamSizes
    {
        internal int Header;
        internal int Trailer;
        internal int MaximumMessage;
        internal int Buffers;
        internal int BlockSize;
    }
}

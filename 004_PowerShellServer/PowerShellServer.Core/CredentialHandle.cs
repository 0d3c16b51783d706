using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>
    /// SSPI CredHandle / CtxtHandle (sspi.h SecHandle): two ULONG_PTR words, handed to secur32
    /// by reference (a formatted class is passed as a pointer; null is a NULL handle).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class CredentialHandle
    {
        internal IntPtr Lower = IntPtr.Zero;
        internal IntPtr Upper = IntPtr.Zero;
    }
}

using System;

namespace PowerShellServer.core
{
    /// <summary>A Win32 call that failed, by its error code (GetLastError when none is given).</summary>
    internal class NativeNetworkException : Exception
    {
        private int code;

        internal NativeNetworkException() : this(NativeMethods.GetLastErrorCode())
        {
        }

        internal NativeNetworkException(int code) : base(NativeMethods.GetErrorMessage(code))
        {
            this.code = code;
        }
    }
}

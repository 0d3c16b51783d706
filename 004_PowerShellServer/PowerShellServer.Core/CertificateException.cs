using System;

namespace PowerShellServer.core
{
    /// <summary>A CryptoAPI/SChannel call that failed, with the system's message.</summary>
    internal class CertificateException : Exception
    {
        internal CertificateException(string message) : base(message)
        {
        }
    }
}

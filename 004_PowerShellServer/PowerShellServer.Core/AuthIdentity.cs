using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>rpcdce.h SEC_WINNT_AUTH_IDENTITY_A: the user, domain and password of AcquireCredentialsHandle.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct AuthIdentity
    {
        internal string User;
        internal int UserLength;
        internal string Domain;
        internal int DomainLength;
        internal string Password;
        internal int PasswordLength;
        internal int Flags;
    }
}

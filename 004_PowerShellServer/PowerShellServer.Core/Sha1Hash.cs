using System.Security.Cryptography;

namespace PowerShellServer.core
{
    /// <summary>The SHA-1 hash the signing code hands to RSA SignData (the BCL implementation)</summary>
    internal class Sha1Hash : SHA1Managed
    {
    }
}

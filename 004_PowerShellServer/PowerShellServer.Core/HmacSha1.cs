using System.Security.Cryptography;

namespace PowerShellServer.core
{
	/// <summary>
	/// HMAC-SHA1, the MAC of a CipherSuite.
	/// </summary>
	internal class HmacSha1 : KeyedHash
	{
		internal HmacSha1() : base(new HMACSHA1())
		{
		}
	}
}

using System.Security.Cryptography;

namespace PowerShellServer.core
{
	/// <summary>
	/// HMAC-SHA256, the MAC of a CipherSuite.
	/// </summary>
	internal class HmacWithKey : KeyedHash
	{
		internal HmacWithKey() : base(new HMACSHA256())
		{
		}
	}
}

using System.Security.Cryptography;

namespace PowerShellServer.core
{
	/// <summary>
	/// HMAC-MD5, the MAC of a CipherSuite.
	/// </summary>
	internal class HmacMd5 : KeyedHash
	{
		internal HmacMd5() : base(new HMACMD5())
		{
		}
	}
}

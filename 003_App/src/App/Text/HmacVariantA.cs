using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// HMAC-MD5 of the managed crypto factory and the TLS engine.
	/// </summary>
	internal partial class HmacVariantA : KeyedHmacBase
	{
		public HmacVariantA() : base(new HMACMD5())
		{
		}

		public HmacVariantA(byte[] key) : base(new HMACMD5(key))
		{
		}
	}
}

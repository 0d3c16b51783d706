using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// HMAC-SHA256 of the managed crypto factory and the TLS engine.
	/// </summary>
	internal class HmacVariantC : KeyedHmacBase
	{
		public HmacVariantC() : base(new HMACSHA256())
		{
		}

		public HmacVariantC(byte[] key) : base(new HMACSHA256(key))
		{
		}
	}
}

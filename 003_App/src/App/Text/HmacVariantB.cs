using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// HMAC-SHA1 of the managed crypto factory and the TLS engine.
	/// </summary>
	internal partial class HmacVariantB : KeyedHmacBase
	{
		public HmacVariantB() : base(new HMACSHA1())
		{
		}

		public HmacVariantB(byte[] key) : base(new HMACSHA1(key))
		{
		}
	}
}

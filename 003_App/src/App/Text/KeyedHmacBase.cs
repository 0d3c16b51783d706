using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// Base of the client library's HMACs (HmacVariantA/B/C): a keyed hash over one of the BCL's HMACs.
	/// </summary>
	internal abstract class KeyedHmacBase : KeyedHashAlgorithm
	{
		private HMAC hmac;

		protected KeyedHmacBase(HMAC hmac)
		{
			this.hmac = hmac;
			HashSizeValue = hmac.HashSize;
		}

		public override byte[] Key
		{
			get { return hmac.Key; }
			set { hmac.Key = value; }
		}

		public override void Initialize()
		{
			hmac.Initialize();
		}

		protected override void HashCore(byte[] array, int offset, int length)
		{
			hmac.TransformBlock(array, offset, length, null, 0);
		}

		protected override byte[] HashFinal()
		{
			hmac.TransformFinalBlock(new byte[0], 0, 0);
			byte[] hash = hmac.Hash;
			hmac.Initialize();
			return hash;
		}
	}
}

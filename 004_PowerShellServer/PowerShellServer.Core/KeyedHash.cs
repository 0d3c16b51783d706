using System.Security.Cryptography;

namespace PowerShellServer.core
{
	/// <summary>
	/// The MAC of a CipherSuite: a keyed hash over one of the BCL HMACs.
	/// </summary>
	internal abstract class KeyedHash : KeyedHashAlgorithm
	{
		private HMAC inner;

		protected KeyedHash(HMAC inner)
		{
			this.inner = inner;
			HashSizeValue = inner.HashSize;
		}

		public override byte[] Key
		{
			get { return inner.Key; }
			set { inner.Key = value; }
		}

		public override void Initialize()
		{
			inner.Initialize();
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			inner.TransformBlock(array, ibStart, cbSize, null, 0);
		}

		protected override byte[] HashFinal()
		{
			inner.TransformFinalBlock(new byte[0], 0, 0);
			return inner.Hash;
		}
	}
}

using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// MD5, the "MD5" hash of the managed crypto factory (the BCL's MD5 inside).
	/// </summary>
	internal partial class HashFactory : HashAlgorithm
	{
		private HashAlgorithm md5 = MD5.Create();

		public HashFactory()
		{
			HashSizeValue = 128;
		}

		public override void Initialize()
		{
			md5.Initialize();
		}

		protected override void HashCore(byte[] array, int offset, int length)
		{
			md5.TransformBlock(array, offset, length, null, 0);
		}

		protected override byte[] HashFinal()
		{
			md5.TransformFinalBlock(new byte[0], 0, 0);
			byte[] hash = md5.Hash;
			md5.Initialize();
			return hash;
		}
	}
}

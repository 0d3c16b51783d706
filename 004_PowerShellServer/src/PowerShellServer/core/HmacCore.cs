/*
 * Computes HMAC over any HashAlgorithm with a 64-byte block: NormalizeKey brings a key to exactly
 * 64 bytes, and ComputeHmac hashes the key XOR 0x36 followed by the data, then hashes the key XOR
 * 0x5C followed by that inner digest.
 */
namespace PowerShellServer.core
{
	using System.Security.Cryptography;


	internal class HmacCore
	{
		private const int BlockSize = 64;
		private const int InnerPad = 54;
		private const int OuterPad = 92;

		/// <summary>
		/// The key must hold at least 64 bytes, as NormalizeKey gives, or the pad loops index past
		/// its end.
		/// </summary>
		internal static byte[] ComputeHmac(HashAlgorithm algorithm, byte[] key, byte[] data)
		{
			byte[] array = new byte[64];
			for (int i = 0; i < 64; i++)
			{
				array[i] = (byte)(key[i] ^ 54);
			}
			byte[] array2 = new byte[64];
			for (int j = 0; j < 64; j++)
			{
				array2[j] = (byte)(key[j] ^ 92);
			}
			byte[] array3 = new byte[64 + data.Length];
			ArrayCopier.a(array, 0, array3, 0, 64);
			ArrayCopier.a(data, 0, array3, 64, data.Length);
			// The same algorithm object computes both hashes, so the result has that algorithm's
			// digest length, 16 bytes for MD5.
			byte[] array4 = algorithm.ComputeHash(array3);
			byte[] array5 = new byte[64 + array4.Length];
			ArrayCopier.a(array2, 0, array5, 0, 64);
			ArrayCopier.a(array4, 0, array5, 64, array4.Length);
			return algorithm.ComputeHash(array5);
		}

		internal static byte[] NormalizeKey(HashAlgorithm algorithm, byte[] key)
		{
			byte[] array;
			// A key over 64 bytes is replaced by its digest; either way the rest up to 64 stays
			// zero, so a 20-byte key becomes those 20 bytes followed by 44 zeros.
			if (key.Length > 64)
			{
				byte[] hash = algorithm.ComputeHash(key);
				array = new byte[64];
				ArrayCopier.a(hash, 0, array, 0, hash.Length);
			}
			else
			{
				array = new byte[64];
				ArrayCopier.a(key, 0, array, 0, key.Length);
			}
			return array;
		}
	}
}

using System.Security.Cryptography;

namespace PowerShellServer.core
{
	internal class AesBlockOps : AesCipher
	{
		/// <summary>
		/// Transforms one 8-byte block in place. The bytes are read as two little-endian 32-bit
		/// words, given three passes, and written back in the same byte order. Example: bytes 01 02
		/// 03 04 become word 0x04030201.
		/// </summary>
		internal static void EncryptBlock(byte[] block, uint[] key1, uint[] key2, uint[] key3)
		{
			uint[] array = new uint[2];
			int num, num2;
			for (num = (num2 = 0); num < 2; num++)
			{
				array[num] = ((uint)(block[num2++] & byte.MaxValue) | (uint)block[num2++] << 8 & 65280U | (uint)block[num2++] << 16 & 16711680U);
				array[num] |= (uint)block[num2++] << 24 & 4278190080U;
			}
			KeyWordPacker.b(array, key1);
			KeyWordPacker.a(array, key2);
			KeyWordPacker.b(array, key3);
			for (num = (num2 = 0); num < 2; num++)
			{
				block[num2++] = (byte)array[num];
				block[num2++] = (byte)(array[num] >> 8);
				block[num2++] = (byte)(array[num] >> 16);
				block[num2++] = (byte)(array[num] >> 24);
			}
		}

		/// <summary>
		/// Reverses EncryptBlock by running the passes in the opposite order, starting with key3
		/// and with a and b swapped. The byte packing must match EncryptBlock exactly.
		/// </summary>
		internal static void DecryptBlock(byte[] block, uint[] key1, uint[] key2, uint[] key3)
		{
			uint[] array = new uint[2];
			int num, num2;
			for (num = (num2 = 0); num < 2; num++)
			{
				array[num] = ((uint)(block[num2++] & byte.MaxValue) | (uint)block[num2++] << 8 & 65280U | (uint)block[num2++] << 16 & 16711680U);
				array[num] |= (uint)block[num2++] << 24 & 4278190080U;
			}
			KeyWordPacker.a(array, key3);
			KeyWordPacker.b(array, key2);
			KeyWordPacker.a(array, key1);
			for (num = (num2 = 0); num < 2; num++)
			{
				block[num2++] = (byte)array[num];
				block[num2++] = (byte)(array[num] >> 8);
				block[num2++] = (byte)(array[num] >> 16);
				block[num2++] = (byte)(array[num] >> 24);
			}
		}
	}
}

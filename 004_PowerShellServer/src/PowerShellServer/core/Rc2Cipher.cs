/*
 * Encrypts and decrypts byte arrays and streams with PKCS7 padding. Each call builds a fresh fz
 * instance, sets its key size from keySize, then creates the encryptor or decryptor from key and
 * iv. Every public method first refuses to run while ConnectionBase.UseFipsCompliant is set. The
 * stream methods work in chunks of 1000 input blocks: each full chunk goes through TransformBlock,
 * and the first short chunk ends the loop and goes to TransformFinalBlock, so padding is added or
 * removed once, at the end. EncryptStream also feeds the same plaintext into the supplied hash
 * algorithms.
 */
using System;
using System.Security.Cryptography;
namespace PowerShellServer.core
{
	internal class Rc2Cipher
	{
		public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv, int keySize)
		{
			if (ConnectionBase.UseFipsCompliant)
			{
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			ICryptoTransform cryptoTransform = null;
			SymmetricAlgorithm symmetricAlgorithm = new fz();
			((fz)symmetricAlgorithm).KeySize = keySize;
			symmetricAlgorithm.Padding = PaddingMode.PKCS7;
			cryptoTransform = symmetricAlgorithm.CreateEncryptor(key, iv);
			return cryptoTransform.TransformFinalBlock(data, 0, data.Length);
		}
		public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv, int keySize)
		{
			if (ConnectionBase.UseFipsCompliant)
			{
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			ICryptoTransform cryptoTransform = null;
			SymmetricAlgorithm symmetricAlgorithm = new fz();
			((fz)symmetricAlgorithm).KeySize = keySize;
			symmetricAlgorithm.Padding = PaddingMode.PKCS7;
			cryptoTransform = symmetricAlgorithm.CreateDecryptor(key, iv);
			return cryptoTransform.TransformFinalBlock(data, 0, data.Length);
		}
		public static void EncryptStream(byte[] prefix, SourceStream input, SourceStream output, byte[] key, byte[] iv, int keySize, HashAlgorithm[] hashes)
		{
			if (ConnectionBase.UseFipsCompliant)
			{
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			ICryptoTransform cryptoTransform = null;
			SymmetricAlgorithm symmetricAlgorithm = new fz();
			((fz)symmetricAlgorithm).KeySize = keySize;
			symmetricAlgorithm.Padding = PaddingMode.PKCS7;
			cryptoTransform = symmetricAlgorithm.CreateEncryptor(key, iv);
			// The buffer holds 1000 input blocks, so an 8-byte block gives 8000 bytes.
			// TransformBlock is only called on a completely filled buffer, so its input length
			// stays a multiple of the block size.
			byte[] array = new byte[cryptoTransform.InputBlockSize * 1000];
			byte[] array2 = new byte[cryptoTransform.OutputBlockSize * 1000];
			int num = 0;
			int num2 = 0;
			// The prefix sits at the start of the first chunk, so it is encrypted and hashed ahead
			// of the input. A prefix longer than the buffer makes Array.Copy throw.
			if (prefix.Length > 0)
			{
				Array.Copy(prefix, array, prefix.Length);
				num = prefix.Length;
			}
			// Hashes are reset before use; null entries are skipped here and in both loops below.
			for (int i = 0; i < hashes.Length; i++)
			{
				if (hashes[i] != null)
				{
					hashes[i].Initialize();
				}
			}
			// The count returned by input.eq is floored at zero and added to num, so the loop
			// stops once a pass yields no data and nothing is pending.
			while ((num += Math.Max(0, input.eq(array, num, array.Length - num))) > 0)
			{
				if (num == array.Length)
				{
					num2 = cryptoTransform.TransformBlock(array, 0, num, array2, 0);
					for (int i = 0; i < hashes.Length; i++)
					{
						if (hashes[i] != null)
						{
							hashes[i].TransformBlock(array, 0, num, array, 0);
						}
					}
					output.eh(array2, 0, num2);
				}
				else
				{
					break;
				}
				// After a full chunk num is reset; if the next pass yields nothing,
				// TransformFinalBlock gets zero bytes and emits only the padding block.
				num = 0;
			}
			output.ee(cryptoTransform.TransformFinalBlock(array, 0, (num != -1) ? num : 0));
			for (int i = 0; i < hashes.Length; i++)
			{
				if (hashes[i] != null)
				{
					// The hashes get the same trailing bytes as the cipher, so each digest covers
					// the prefix plus all input.
					hashes[i].TransformFinalBlock(array, 0, (num != -1) ? num : 0);
				}
			}
		}
		public static void DecryptStream(SourceStream input, SourceStream output, byte[] key, byte[] iv, int keySize)
		{
			if (ConnectionBase.UseFipsCompliant)
			{
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			ICryptoTransform cryptoTransform = null;
			SymmetricAlgorithm symmetricAlgorithm = new fz();
			((fz)symmetricAlgorithm).KeySize = keySize;
			symmetricAlgorithm.Padding = PaddingMode.PKCS7;
			cryptoTransform = symmetricAlgorithm.CreateDecryptor(key, iv);
			byte[] array = new byte[cryptoTransform.InputBlockSize * 1000];
			int num;
			// The loop ends on the first chunk shorter than the buffer; a count of -1 reaches
			// TransformFinalBlock as zero bytes.
			while ((num = input.cq(array)) > 0)
			{
				byte[] array2 = new byte[cryptoTransform.OutputBlockSize * 1000];
				if (num == array.Length)
				{
					int num2 = cryptoTransform.TransformBlock(array, 0, num, array2, 0);
					output.eh(array2, 0, num2);
				}
				else
				{
					break;
				}
			}
			output.ee(cryptoTransform.TransformFinalBlock(array, 0, (num != -1) ? num : 0));
		}
		public static int GetBlockSize(byte[] key, byte[] iv, int keySize)
		{
			if (ConnectionBase.UseFipsCompliant)
			{
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			ICryptoTransform cryptoTransform = null;
			SymmetricAlgorithm symmetricAlgorithm = new fz();
			((fz)symmetricAlgorithm).KeySize = keySize;
			symmetricAlgorithm.Padding = PaddingMode.PKCS7;
			cryptoTransform = symmetricAlgorithm.CreateEncryptor(key, iv);
			// Returns the input block size of a transform built with these settings, without
			// encrypting anything.
			return cryptoTransform.InputBlockSize;
		}
	}
}

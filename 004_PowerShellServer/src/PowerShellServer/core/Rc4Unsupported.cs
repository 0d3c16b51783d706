/*
 * RC4 entry points that all throw an Exception, whatever their arguments, with a message saying
 * RC4 needs UseCryptoAPI to be true. Callers of any method here, the stream variants that take
 * hash algorithms included, get no result and must handle the exception.
 */
using System;
using System.Security.Cryptography;
namespace PowerShellServer.core
{
	internal class Rc4Unsupported
	{
		public static byte[] Encrypt(byte[] data, byte[] key)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
		public static byte[] Decrypt(byte[] data, byte[] key)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
		public static void EncryptStream(byte[] prefix, SourceStream input, SourceStream output, byte[] key, HashAlgorithm[] hashes)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
		public static void DecryptStream(SourceStream input, SourceStream output, byte[] key)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
		public static int GetKeyLength(byte[] key, byte[] iv)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
	}
}

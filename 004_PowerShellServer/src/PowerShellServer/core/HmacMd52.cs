/*
 * Pairs an MD5 hash object with a key normalized once in the constructor, so each ComputeMac call
 * runs HmacCore.ComputeHmac with the same 64-byte key.
 */
namespace PowerShellServer.core
{
	using System;
	using System.Security.Cryptography;


	internal class HmacMd52 : HmacCore
	{
		internal byte[] NormalizedKey;

		internal HashAlgorithm Algorithm;

		internal HmacMd52(byte[] key)
		{
			// A failure to create MD5 is wrapped in a ServerException.
			try
			{
				this.Algorithm = HashAlgorithm.Create("MD5");
			}
			catch (Exception ex)
			{
				throw new ServerException(ex);
			}
			this.NormalizedKey = HmacCore.NormalizeKey(this.Algorithm, key);
		}

		public byte[] ComputeMac(byte[] data)
		{
			return HmacCore.ComputeHmac(this.Algorithm, this.NormalizedKey, data);
		}
	}
}

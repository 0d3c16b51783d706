/*
 * Reads an RSA private key from a ByteWriter: after one call to b, six integers fill b, c, ake, h,
 * d and e in that order, and a is then called with the provider name; f and g are not set here.
 */
namespace PowerShellServer.core
{
	using System;
	using System.Security.Cryptography;


	internal class SshRsaPrivateKey : RsaKeyBase
	{
		public SshRsaPrivateKey(byte[] keyData, string providerName)
		{
			try
			{
				ByteWriter reader = new ByteWriter(keyData);
				reader.b();
				this.b = new BigInteger(1, reader.p());
				this.c = new BigInteger(1, reader.p());
				this.ake = new BigInteger(1, reader.p());
				this.h = new BigInteger(1, reader.p());
				this.d = new BigInteger(1, reader.p());
				this.e = new BigInteger(1, reader.p());
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ServerException(280, text);
			}
			this.a(providerName);
		}
	}
}

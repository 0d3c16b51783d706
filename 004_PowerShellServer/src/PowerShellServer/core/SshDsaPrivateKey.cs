/*
 * Reads a DSA private key from a ByteWriter: two values are consumed with b, then five integers
 * with p in the order prime, generator, subprime, public value and private value, and LoadKeyData
 * builds both key objects. The generator comes before the subprime here, unlike in
 * SshDsaPublicKey.
 */
namespace PowerShellServer.core
{
	using System;


	internal class SshDsaPrivateKey : DsaKeyBase
	{
		public SshDsaPrivateKey(byte[] keyData, string providerName)
		{
			ByteWriter reader = new ByteWriter(keyData);
			try
			{
				reader.b();
				reader.b();
				this.Prime = new BigInteger(1, reader.p());
				this.Generator = new BigInteger(1, reader.p());
				this.SubPrime = new BigInteger(1, reader.p());
				this.PublicValue = new BigInteger(1, reader.p());
				this.PrivateValue = new BigInteger(1, reader.p());
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ServerException(280, text);
			}
			this.LoadKeyData(providerName);
		}
	}
}

/*
 * Reads prime, subprime, generator and public value in that order from a packet through m, then
 * LoadKeyData builds only the public key object.
 */
namespace PowerShellServer.core
{
	using System;


	internal class SshDsaPublicKey : DsaKeyBase
	{
		public SshDsaPublicKey(ByteWriter packet, string providerName)
		{
			try
			{
				this.Prime = new BigInteger(1, packet.m());
				this.SubPrime = new BigInteger(1, packet.m());
				this.Generator = new BigInteger(1, packet.m());
				this.PublicValue = new BigInteger(1, packet.m());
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

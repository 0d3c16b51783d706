/*
 * Reads two integers from the packet with m, the first into b and the second into ake, then calls
 * a with the provider name; read failures become ServerException 280.
 */
namespace PowerShellServer.core
{
	using System;
	using System.Security.Cryptography;


	internal class SshRsaPublicKey : RsaKeyBase
	{
		public SshRsaPublicKey(ByteWriter packet, string providerName)
		{
			try
			{
				this.b = new BigInteger(1, packet.m());
				this.ake = new BigInteger(1, packet.m());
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

/*
 * Adds length, array and clearing calls over the base stream, plus a static RSA encryption helper.
 */
using System.Security.Cryptography;

namespace App.Text
{
	internal sealed class EncryptedMemoryStream : BufferedStreamBase
	{
		public long Length()
		{
			return CertStoreCollector.GetStreamLength(base.Q, 803, 884);
		}

		public byte[] ToArray()
		{
			return this.Jm();
		}

		public void Clear()
		{
			PeldeLix.PowerShellServer.Commands.Certificate.o(base.Q, 0L, 531, 632);
			base.Q.SetLength(0L);
		}

		internal static byte[] EncryptWithRsa(RSA rsa, byte[] data, int seed, int check)
		{
			// PKCS#1 v1.5 padding caps the input at key size in bytes minus 11, e.g. 245 bytes for
			// a 2048-bit key.
			return rsa.Encrypt(data, RSAEncryptionPadding.Pkcs1);
		}
	}
}

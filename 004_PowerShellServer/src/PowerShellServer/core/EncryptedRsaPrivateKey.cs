/*
 * Decodes a BER-encoded RSA private key into the eight integers ake and b through h, accepting
 * either the bare key sequence or one wrapped as a version, algorithm identifier and OCTET STRING.
 * The integers are stored by position, then a is called with the provider name.
 */
namespace PowerShellServer.core
{
	using System;
	using System.Security.Cryptography;


	internal class EncryptedRsaPrivateKey : RsaKeyBase
	{
		public EncryptedRsaPrivateKey(byte[] keyData, string providerName)
		{
			BerStream reader = new BerStream(keyData);
			int version;
			try
			{
				reader.SliceToElement();
				version = reader.ReadInteger();
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ServerException(280, text);
			}
			byte[] content = reader.ReadContentBytes();
			// After the version, a SEQUENCE means the wrapped form: the OID and NULL are read, and
			// a following OCTET STRING holds the inner sequence, whose own version is read before
			// its first integer; otherwise content already is the first integer.
			bool skip = !((reader.GetTag() & 16) == 16);
			if (!skip)
			{
				BerStream algorithmReader = new BerStream(content);
				string oid = algorithmReader.ReadOid();
				algorithmReader.ReadNull();
				content = reader.ReadContentBytes();
				skip = !((reader.GetTag() & 4) == 4);
				if (!skip)
				{
					reader = new BerStream(content);
					reader.SliceToElement();
					int innerVersion = reader.ReadInteger();
					content = reader.ReadContentBytes();
				}
			}
			skip = (reader.GetTag() & 2) == 2;
			if (!skip)
			{
				string text = "Unknown ASN.1 format for RSA key.";
				throw new ServerException(280, text);
			}
			// The order of these reads maps element positions to fields, first to ake, second to b
			// and on to h; a sequence with too few integers throws and is reported as an incorrect
			// password.
			try
			{
				this.ake = new BigInteger(1, content);
				this.b = new BigInteger(1, reader.ReadContentBytes());
				this.c = new BigInteger(1, reader.ReadContentBytes());
				this.d = new BigInteger(1, reader.ReadContentBytes());
				this.e = new BigInteger(1, reader.ReadContentBytes());
				this.f = new BigInteger(1, reader.ReadContentBytes());
				this.g = new BigInteger(1, reader.ReadContentBytes());
				this.h = new BigInteger(1, reader.ReadContentBytes());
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

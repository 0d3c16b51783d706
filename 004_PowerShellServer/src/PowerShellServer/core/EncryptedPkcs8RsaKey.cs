/*
 * Decodes a BER-encoded RSA public key, optionally preceded by an algorithm identifier of an OID
 * and NULL and wrapped in a BIT STRING, into the two integers ake and b, then calls a with the
 * provider name.
 */
namespace PowerShellServer.core
{
	using System;
	using System.Security.Cryptography;


	internal class EncryptedPkcs8RsaKey : RsaKeyBase
	{
		public EncryptedPkcs8RsaKey(byte[] keyData, string providerName)
		{
			BerStream reader = new BerStream(keyData);
			byte[] array = null;
			try
			{
				reader.SliceToElement();
				array = reader.ReadContentBytes();
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ServerException(280, text);
			}
			// When the first element is a SEQUENCE it is the algorithm identifier, so the key data
			// comes from the next element.
			bool skip = !((reader.GetTag() & 16) == 16);
			if (!skip)
			{
				BerStream algorithmReader = new BerStream(array);
				string oid = algorithmReader.ReadOid();
				algorithmReader.ReadNull();
				array = reader.ReadContentBytes();
			}
			// Skips the BIT STRING's leading unused-bits byte and opens the inner sequence.
			skip = !((reader.GetTag() & 3) == 3);
			if (!skip)
			{
				int unusedBits = (int)array[0];
				reader = new BerStream(ByteUtilities.k(array, 1, array.Length - 1));
				reader.SliceToElement();
				array = reader.ReadContentBytes();
			}
			// Unlike in the DSA decoders, this check sits outside any try, so its own message
			// reaches the caller.
			skip = (reader.GetTag() & 2) == 2;
			if (!skip)
			{
				string text = "Unknown ASN.1 format for RSA key.";
				throw new ServerException(280, text);
			}
			try
			{
				this.ake = new BigInteger(1, array);
				this.b = new BigInteger(1, reader.ReadContentBytes());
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

/*
 * Decodes a BER-encoded DSA public key whose p, q and g come first, bare or inside an algorithm
 * identifier, followed by the public value, bare or inside a BIT STRING. No private value is read,
 * so LoadKeyData builds only the public key object.
 */
namespace PowerShellServer.core
{
	using System;


	internal class EncryptedPkcs8DsaKey : DsaKeyBase
	{
		internal EncryptedPkcs8DsaKey(byte[] keyData, string providerName)
		{
			try
			{
				BerStream reader = new BerStream(keyData);
				BerStream parameterReader = reader;
				byte[] array = null;
				// There is no version integer in this layout; the first element's content is read
				// directly.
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
				bool skip = !((reader.GetTag() & 16) == 16);
				if (!skip)
				{
					BerStream algorithmReader = new BerStream(array);
					string oid = algorithmReader.ReadOid();
					parameterReader = new BerStream(algorithmReader.ReadContentBytes());
					array = parameterReader.ReadContentBytes();
				}
				skip = (parameterReader.GetTag() & 2) == 2;
				if (!skip)
				{
					string text = "Unknown ASN.1 format for DSA key.";
					throw new ServerException(280, text);
				}
				this.Prime = new BigInteger(1, array);
				this.SubPrime = new BigInteger(1, parameterReader.ReadContentBytes());
				this.Generator = new BigInteger(1, parameterReader.ReadContentBytes());
				array = reader.ReadContentBytes();
				// Tag 3 is a BIT STRING: its first content byte counts unused bits, and the bytes
				// from index 1 on are parsed as a new element whose content is the public value.
				skip = !((reader.GetTag() & 3) == 3);
				if (!skip)
				{
					int unusedBits = (int)array[0];
					reader = new BerStream(ByteUtilities.k(array, 1, array.Length - 1));
					reader.SliceToElement();
					array = reader.ReadContentBytes();
				}
				skip = (reader.GetTag() & 2) == 2;
				if (!skip)
				{
					string text = "Unknown ASN.1 format for DSA key.";
					throw new ServerException(280, text);
				}
				this.PublicValue = new BigInteger(1, array);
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

/*
 * Decodes a BER-encoded DSA private key into the DsaKeyBase fields, accepting either a flat layout
 * or one where p, q and g sit inside an algorithm identifier, then builds the provider keys with
 * LoadKeyData. Elements are read in order from one BerStream, with nested streams opened for the
 * parameter sequence and for an OCTET STRING wrapper.
 */
namespace PowerShellServer.core
{
	using System;


	internal class EncryptedDsaKey : DsaKeyBase
	{
		internal EncryptedDsaKey(byte[] keyData, string providerName)
		{
			try
			{
				BerStream reader = new BerStream(keyData);
				BerStream parameterReader = reader;
				int version;
				// A decode failure on the first element is reported as an incorrect password.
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
				// Bit 16 of the tag, as carried by a SEQUENCE (0x30), means this element is an
				// algorithm identifier: its OID is read past and its parameter sequence supplies
				// p, q and g; otherwise content already holds p.
				bool skip = !((reader.GetTag() & 16) == 16);
				if (!skip)
				{
					BerStream algorithmReader = new BerStream(content);
					string oid = algorithmReader.ReadOid();
					parameterReader = new BerStream(algorithmReader.ReadContentBytes());
					content = parameterReader.ReadContentBytes();
				}
				skip = (parameterReader.GetTag() & 2) == 2;
				if (!skip)
				{
					string text = "Unknown ASN.1 format for DSA key.";
					throw new ServerException(280, text);
				}
				this.Prime = new BigInteger(1, content);
				this.SubPrime = new BigInteger(1, parameterReader.ReadContentBytes());
				this.Generator = new BigInteger(1, parameterReader.ReadContentBytes());
				content = reader.ReadContentBytes();
				// Bit 4 marks an OCTET STRING, whose content is reparsed so its first integer can
				// be read.
				skip = !((reader.GetTag() & 4) == 4);
				if (!skip)
				{
					reader = new BerStream(content);
					content = reader.ReadContentBytes();
				}
				skip = (reader.GetTag() & 2) == 2;
				if (!skip)
				{
					string text = "Unknown ASN.1 format for DSA key.";
					throw new ServerException(280, text);
				}
				// When another element follows, the integer just read is the public value and the
				// next one the private value; with nothing after it, the single integer is the
				// private value and LoadKeyData derives the public one.
				skip = !reader.HasNext();
				if (!skip)
				{
					this.PublicValue = new BigInteger(1, content);
					content = reader.ReadContentBytes();
					skip = (reader.GetTag() & 2) == 2;
					if (!skip)
					{
						string text = "Unknown ASN.1 format for DSA key.";
						throw new ServerException(280, text);
					}
				}
				this.PrivateValue = new BigInteger(1, content);
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ServerException(280, text);
			}
			// Called outside the try, so its own messages reach the caller unchanged.
			this.LoadKeyData(providerName);
		}
	}
}

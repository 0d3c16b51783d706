namespace App.Text
{
	/// <summary>
	/// A SubjectPublicKeyInfo: algorithm (Reader) and key bits (Trailer); once read, active holds the key: an RSA
	/// PairedStage or a DSA public value (NullElement).
	/// </summary>
	internal sealed class PublicKeyInfo : StructuredElement
	{
		internal DecoderBase Reader = new DecoderBase();
		internal BitStringElement Trailer = new BitStringElement();
		internal Asn1Element active = null;

		public PublicKeyInfo()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Reader, Trailer };
		}

		protected internal override void Finish()
		{
			byte[] bits = Trailer.Content;
			if (bits.Length < 2 || bits[0] != 0)
			{
				return;
			}
			byte[] key = BinaryCodec.Slice(bits, 1, bits.Length - 1);
			if (Reader.Q.Oid == FieldNames.X)
			{
				active = new PairedStage();
			}
			else if (Reader.Q.Oid == FieldNames.Q)
			{
				active = new NullElement();
			}
			else
			{
				return;
			}
			active.Decode(key);
		}
	}
}

namespace App.Text
{
	/// <summary>A PKCS#8 PrivateKeyInfo: version (Q), algorithm (abf), the private key (abg) and attributes (abh, [0]).</summary>
	internal sealed class EnvelopeWriter : StructuredElement
	{
		internal IntegerElement Q = new IntegerElement();
		internal DecoderBase abf = new DecoderBase();
		internal ValueElement abg = new ValueElement();
		internal Asn1Element abh = new Asn1Element();

		public EnvelopeWriter()
		{
			Tag = 48;
			abh.SetTag(160);
			abh.SetLengthKnown(false);
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, abf, abg, abh };
		}
	}
}

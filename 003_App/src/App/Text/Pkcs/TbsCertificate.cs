namespace App.Text
{
	/// <summary>
	/// The TBSCertificate of a certificate written (SessionCodec.Codec): version ([0], Q), serial (acb), signature
	/// algorithm (acc), issuer (acd), validity (ace), subject (J), public key (acf), extensions ([3], X).
	/// </summary>
	internal class TbsCertificate : StructuredElement
	{
		internal BufferSegment Q = new BufferSegment(160);
		internal NullElement acb = new NullElement();
		internal DecoderBase acc = new DecoderBase();
		internal DistinguishedName acd = new DistinguishedName();
		internal DistinguishedName J = new DistinguishedName();
		internal PublicKeyInfo acf = new PublicKeyInfo();
		internal Asn1Element issuerId = new Asn1Element();
		internal Asn1Element subjectId = new Asn1Element();
		internal Asn1Element X = new Asn1Element();
		internal ValidityPeriod ace = new ValidityPeriod();

		public TbsCertificate()
		{
			Tag = 48;
			Q.Q = new IntegerElement();
			issuerId.SetTag(129);
			subjectId.SetTag(130);
			X.SetTag(163);
			issuerId.SetLengthKnown(false);
			subjectId.SetLengthKnown(false);
			X.SetLengthKnown(false);
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, acb, acc, acd, ace, J, acf, issuerId, subjectId, X };
		}
	}
}

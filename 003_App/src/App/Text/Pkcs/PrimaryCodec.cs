namespace App.Text
{
	/// <summary>The DigestInfo of a PKCS#12 MacData: digest algorithm (Q) and digest (adh).</summary>
	internal sealed class PrimaryCodec : StructuredElement
	{
		internal DecoderBase Q = new DecoderBase();
		internal ValueElement adh = new ValueElement();

		public PrimaryCodec()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, adh };
		}
	}
}

namespace App.Text
{
	/// <summary>An X.509 Certificate written: TBSCertificate (Codec), signature algorithm (HeaderWriter) and signature (TrailerWriter).</summary>
	internal sealed class SessionCodec : StructuredElement
	{
		internal TbsCertificate Codec = new TbsCertificate();
		internal DecoderBase HeaderWriter = new DecoderBase();
		internal BitStringElement TrailerWriter = new BitStringElement();

		public SessionCodec()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Codec, HeaderWriter, TrailerWriter };
		}
	}
}

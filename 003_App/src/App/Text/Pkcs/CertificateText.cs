namespace App.Text
{
	/// <summary>An X.509 Certificate read (Reader.Q): TBSCertificate (Q), signature algorithm (acl) and signature.</summary>
	internal sealed class CertificateText : StructuredElement
	{
		internal TbsCertificateText Q = new TbsCertificateText();
		internal DecoderBase acl = new DecoderBase();
		internal BitStringElement signature = new BitStringElement();

		public CertificateText()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, acl, signature };
		}
	}
}

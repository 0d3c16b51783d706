namespace App.Text
{
	/// <summary>A PKCS#7 SignedData as a certificate file (.p7b) holds it: its certificates ([0], Certificates) are read as Reader.</summary>
	internal sealed class SignedCertificates : StructuredElement
	{
		internal ElementSet Certificates = new ElementSet(160, delegate { return new Reader(); });
		private IntegerElement version = new IntegerElement();
		private StructuredElement digestAlgorithms = new StructuredElement(true);
		private StructuredElement contentInfo = new StructuredElement(true);
		private Asn1Element crls = new Asn1Element();
		private StructuredElement signerInfos = new StructuredElement(true);

		public SignedCertificates()
		{
			Tag = 48;
			crls.SetTag(161);
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { version, digestAlgorithms, contentInfo, Certificates, crls, signerInfos };
		}
	}
}

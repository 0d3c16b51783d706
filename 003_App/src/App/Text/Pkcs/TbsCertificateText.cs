namespace App.Text
{
	/// <summary>The TBSCertificate of a certificate read (Reader.Q.Q): as TbsCertificate, with the validity's times as text.</summary>
	internal sealed class TbsCertificateText : TbsCertificate
	{
		internal new ValidityText ace = new ValidityText();

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, acb, acc, acd, ace, J, acf, issuerId, subjectId, X };
		}
	}
}

namespace App.Text
{
	/// <summary>The content of a PKCS#7 data ContentInfo: an OCTET STRING.</summary>
	partial class HeaderStage : Asn1Element
	{
		public HeaderStage()
		{
			Tag = 4;
		}
	}
}

namespace App.Text
{
	/// <summary>A PKCS#8 EncryptedPrivateKeyInfo (the PKCS#12 shrouded key bag): algorithm (HashHelper.Q) and the encrypted key (abj).</summary>
	partial class PayloadDecoder : HashHelper
	{
		internal ValueElement abj = new ValueElement();

		public PayloadDecoder()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { ((HashHelper)this).Q, abj };
		}
	}
}

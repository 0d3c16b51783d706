namespace App.Text
{
	/// <summary>A PKCS#1 RSAPrivateKey: version (Q), n (adp), e (J), d (X), p (adq), q (r), dP (o), dQ (F), qInv (d), otherPrimeInfos (adr).</summary>
	internal sealed class SettingsRecord : StructuredElement
	{
		internal IntegerElement Q = new IntegerElement();
		internal NullElement adp = new NullElement();
		internal NullElement J = new NullElement();
		internal NullElement X = new NullElement();
		internal NullElement adq = new NullElement();
		internal NullElement r = new NullElement();
		internal NullElement o = new NullElement();
		internal NullElement F = new NullElement();
		internal NullElement d = new NullElement();
		internal Asn1Element adr = new Asn1Element();

		public SettingsRecord()
		{
			Tag = 48;
			adr.SetTag(48);
			adr.SetLengthKnown(false);
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, adp, J, X, adq, r, o, F, d, adr };
		}
	}
}

namespace App.Text
{
	/// <summary>The Validity of a certificate written: notBefore (Q) and notAfter (J).</summary>
	internal sealed class ValidityPeriod : StructuredElement
	{
		internal StringElement Q = new StringElement();
		internal StringElement J = new StringElement();

		public ValidityPeriod()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, J };
		}
	}
}

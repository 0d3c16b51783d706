namespace App.Text
{
	/// <summary>The Validity of a certificate read: notBefore (Q) and notAfter (J).</summary>
	internal sealed class ValidityText : StructuredElement
	{
		internal TimeText Q = new TimeText();
		internal TimeText J = new TimeText();

		public ValidityText()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, J };
		}
	}
}

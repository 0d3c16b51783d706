namespace App.Text
{
	/// <summary>The PKCS#12 PBE parameters: salt (Q) and iteration count (abk).</summary>
	partial class ListHelper : StructuredElement
	{
		internal ValueElement Q = new ValueElement();
		internal IntegerElement abk = new IntegerElement();

		public ListHelper()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, abk };
		}
	}
}

namespace App.Text
{
	/// <summary>DSA domain parameters (Dss-Parms): p (J), q (X), g (adt).</summary>
	internal sealed class DescriptorReader : StructuredElement
	{
		internal NullElement J = new NullElement();
		internal NullElement X = new NullElement();
		internal NullElement adt = new NullElement();

		public DescriptorReader()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { J, X, adt };
		}
	}
}

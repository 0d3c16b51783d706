namespace App.Text
{
	/// <summary>The extended key usage extension: a SEQUENCE OF ObjectIdentifierElement.</summary>
	partial class BoolToSwitch : CompositeElement
	{
		public BoolToSwitch()
		{
			Tag = 48;
		}

		protected internal override Asn1Element CreateElement()
		{
			return new ObjectIdentifierElement();
		}
	}
}

namespace App.Text
{
	/// <summary>The Extensions of a certificate: a SEQUENCE OF Node.</summary>
	partial class Collection2 : CompositeElement
	{
		public Collection2()
		{
			Tag = 48;
		}

		protected internal override Asn1Element CreateElement()
		{
			return new Node();
		}
	}
}

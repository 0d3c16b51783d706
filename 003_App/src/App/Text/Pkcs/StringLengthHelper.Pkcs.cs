namespace App.Text
{
	/// <summary>The GeneralNames of the subject alternative name extension: a SEQUENCE OF ErrorHelper.</summary>
	partial class StringLengthHelper : CompositeElement
	{
		public StringLengthHelper()
		{
			Tag = 48;
		}

		protected internal override Asn1Element CreateElement()
		{
			return new ErrorHelper();
		}
	}
}

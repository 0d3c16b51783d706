namespace App.Text
{
	/// <summary>An AttributeTypeAndValue of a distinguished name: its type (Q) and value (abm: tag and content).</summary>
	internal sealed class ParseState : StructuredElement
	{
		internal HeaderRecord Q = new HeaderRecord();
		internal StructuredElement abm = new StructuredElement(true);

		public ParseState()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, abm };
		}
	}
}

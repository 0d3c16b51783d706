namespace App.Text
{
	/// <summary>A RelativeDistinguishedName: a SET OF ParseState (mj).</summary>
	internal sealed class DocumentNode : CompositeElement
	{
		public DocumentNode()
		{
			Tag = 49;
		}

		internal ObjectList mj
		{
			get { return elements; }
		}

		protected internal override Asn1Element CreateElement()
		{
			return new ParseState();
		}
	}
}

namespace App.Text
{
	/// <summary>An RDNSequence: a SEQUENCE OF DocumentNode (mj).</summary>
	partial class ParsedDocument : CompositeElement
	{
		public ParsedDocument()
		{
			Tag = 48;
		}

		internal ObjectList mj
		{
			get { return elements; }
		}

		protected internal override Asn1Element CreateElement()
		{
			return new DocumentNode();
		}
	}
}

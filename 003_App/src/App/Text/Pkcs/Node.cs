namespace App.Text
{
	/// <summary>An X.509 Extension: its OID (Q), critical flag (adl) and value (adm).</summary>
	internal sealed class Node : StructuredElement
	{
		internal HeaderRecord Q = new HeaderRecord();
		internal Asn1Element adl = new Asn1Element();
		internal ValueElement adm = new ValueElement();

		public Node()
		{
			Tag = 48;
			adl.SetTag(1);
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, adl, adm };
		}
	}
}

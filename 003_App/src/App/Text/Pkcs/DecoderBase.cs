namespace App.Text
{
	/// <summary>An AlgorithmIdentifier: the algorithm's OID (Q) and its parameters (abo, NULL unless set).</summary>
	internal class DecoderBase : StructuredElement
	{
		internal HeaderRecord Q = new HeaderRecord();
		internal StructuredElement abo = new StructuredElement(true);

		public DecoderBase()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, abo };
		}
	}
}

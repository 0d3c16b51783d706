namespace App.Text
{
	/// <summary>A PKCS#12 CertBag: certificate type (Q) and the certificate ([0], abl).</summary>
	internal sealed class LinkNode : StructuredElement
	{
		internal HeaderRecord Q = new HeaderRecord();
		internal BufferSegment abl = new BufferSegment(160);

		public LinkNode()
		{
			Tag = 48;
			abl.Q = new ValueNode();
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, abl };
		}
	}
}

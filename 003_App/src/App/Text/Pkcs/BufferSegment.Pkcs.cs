namespace App.Text
{
	/// <summary>
	/// An explicitly tagged element ([0] and the like) around Q; inner holds what the content gave when it is not an
	/// element (the certificates of a PKCS#7 SignedData).
	/// </summary>
	partial class BufferSegment : StructuredElement
	{
		internal Asn1Element Q = null;
		internal object inner = null;

		public BufferSegment(int tag)
		{
			Tag = tag;
		}

		/// <summary>Reads the element with inner as its content.</summary>
		public int d(byte[] data, int offset, Asn1Element inner)
		{
			Q = inner;
			return ReadElement(data, offset);
		}

		protected internal override Asn1Element[] Fields()
		{
			if (Q == null)
			{
				Q = new StructuredElement(true);
			}
			return new Asn1Element[] { Q };
		}
	}
}

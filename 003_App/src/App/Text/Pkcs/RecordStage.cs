namespace App.Text
{
	/// <summary>
	/// A PKCS#7 ContentInfo: content type (inner) and content ([0], buffer): data is read as a HeaderStage, encrypted data
	/// as an AttributeNode; for signed data buffer.inner holds the certificates (an ObjectList of Reader).
	/// </summary>
	internal sealed class RecordStage : StructuredElement
	{
		internal HeaderRecord inner = new HeaderRecord();
		internal BufferSegment buffer = new BufferSegment(160);

		public RecordStage()
		{
			Tag = 48;
		}

		public void Parse(byte[] data)
		{
			Decode(data);
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { inner, buffer };
		}

		protected internal override int ReadContent(byte[] data, int offset)
		{
			offset = inner.ReadElement(data, offset);
			if (!inner.Completed)
			{
				return offset;
			}
			if (inner.Oid == FieldNames.F)
			{
				buffer.Q = new HeaderStage();
			}
			else if (inner.Oid == FieldNames.b)
			{
				buffer.Q = new AttributeNode();
			}
			else if (inner.Oid == "1.2.840.113549.1.7.2")
			{
				buffer.Q = new SignedCertificates();
			}
			else
			{
				buffer.Q = new StructuredElement(true);
			}
			if (offset < data.Length && PeekByte(data, offset) == 160)
			{
				offset = buffer.ReadElement(data, offset);
				if (!buffer.Completed)
				{
					return offset;
				}
				if (buffer.Q is SignedCertificates)
				{
					buffer.inner = new ObjectList(((SignedCertificates)buffer.Q).Certificates.elements);
				}
			}
			return SkipEocMarker(data, offset);
		}
	}
}

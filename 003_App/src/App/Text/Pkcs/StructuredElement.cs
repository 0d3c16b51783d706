namespace App.Text
{
	/// <summary>
	/// Base of the certificate files' ASN.1 structures (X.509, PKCS#1, #8, #12): a SEQUENCE of the fields Fields gives,
	/// in order, each written when present (IsLengthKnown) and read when the next tag is its own (optional fields that
	/// are absent are marked so); an element with AnyTag takes whatever element comes. C decodes; JJ gives the element's
	/// encoding as it was read (or as it is written).
	/// </summary>
	internal class StructuredElement : Asn1Element
	{
		internal bool AnyTag = false;
		private byte[] encoded = null;

		public StructuredElement()
		{
		}

		/// <summary>An element of any type, kept as its tag and content.</summary>
		public StructuredElement(bool anyTag)
		{
			AnyTag = anyTag;
			Primitive = !anyTag;
		}

		protected internal virtual Asn1Element[] Fields()
		{
			return null;
		}

		public void C(byte[] data)
		{
			Decode(data);
		}

		public byte[] JJ()
		{
			if (encoded != null)
			{
				return encoded;
			}
			return GetEncoded();
		}

		public override int ReadElement(byte[] data, int offset)
		{
			int start = offset;
			offset = base.ReadElement(data, offset);
			if (Completed && encoded == null)
			{
				encoded = BinaryCodec.Slice(data, start, offset - start);
			}
			return offset;
		}

		public override void Write(BerCodec output)
		{
			Asn1Element[] fields = Fields();
			if (fields == null)
			{
				output.WriteBytes(Content, Tag);
				return;
			}
			BerCodec buffer = new BerCodec();
			for (int index = 0; index < fields.Length; index++)
			{
				if (fields[index] != null && fields[index].IsLengthKnown())
				{
					fields[index].Write(buffer);
				}
			}
			buffer.SetMode(Tag);
			output.WriteBlock(buffer.ReadBlock());
		}

		protected internal override int ReadContent(byte[] data, int offset)
		{
			Asn1Element[] fields = Fields();
			if (fields == null)
			{
				return base.ReadContent(data, offset);
			}
			if (!IsIndefinite && offset + ContentLength > data.Length)
			{
				return offset;
			}
			int end = IsIndefinite ? data.Length : offset + ContentLength;
			Content = BinaryCodec.Slice(data, offset, end - offset);
			for (int index = 0; index < fields.Length; index++)
			{
				Asn1Element field = fields[index];
				bool atEnd = offset >= end || (IsIndefinite && offset + 1 < data.Length && data[offset] == 0 && data[offset + 1] == 0);
				if (atEnd || !Accepts(field, PeekByte(data, offset)))
				{
					field.SetLengthKnown(false);
					continue;
				}
				field.SetLengthKnown(true);
				offset = field.ReadElement(data, offset);
				if (!field.Completed)
				{
					throw new CodecException(446, StringDecryptor.DecodeString3(1452862018));
				}
			}
			return SkipEocMarker(data, offset);
		}

		private static bool Accepts(Asn1Element field, int tag)
		{
			if (field is StructuredElement && ((StructuredElement)field).AnyTag)
			{
				return true;
			}
			if (field is StringElement)
			{
				return tag == 23 || tag == 24;
			}
			return (tag & -33) == (field.Tag & -33);
		}

		protected internal override void Finish()
		{
			if (AnyTag)
			{
				CommitTag();
			}
		}
	}
}

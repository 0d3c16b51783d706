namespace App.Text
{
	/// <summary>
	/// An ASN.1 SEQUENCE OF or SET OF: it reads elements that CreateElement makes until its content ends and keeps them
	/// in elements; a subclass writes them.
	/// </summary>
	internal abstract partial class CompositeElement : Asn1Element
	{
		protected internal ElementList elements = new ElementList();
		private int contentEnd = -1;

		protected internal abstract Asn1Element CreateElement();

		public void Add(Asn1Element element)
		{
			elements.Add(element);
		}

		public void u(Asn1Element element)
		{
			elements.Add(element);
		}

		/// <summary>The number of elements (it hides Asn1Element's IsLengthKnown, which callers reach by a cast).</summary>
		public new int IsLengthKnown()
		{
			return elements.Count;
		}

		public int JQ()
		{
			return elements.Count;
		}

		public Asn1Element ElementAt(int index)
		{
			return (Asn1Element)elements[index];
		}

		public Asn1Element L(int index)
		{
			return (Asn1Element)elements[index];
		}

		public void C(byte[] data)
		{
			Decode(data);
		}

		public byte[] JJ()
		{
			return GetEncoded();
		}

		public override void Write(BerCodec output)
		{
			BerCodec buffer = new BerCodec();
			for (int index = 0; index < elements.Count; index++)
			{
				((Asn1Element)elements[index]).Write(buffer);
			}
			buffer.SetMode(Tag);
			output.WriteBlock(buffer.ReadBlock());
		}

		protected internal override int ReadContent(byte[] data, int offset)
		{
			if (contentEnd < 0)
			{
				contentEnd = IsIndefinite ? data.Length : offset + ContentLength;
			}
			while (offset < contentEnd && !(IsIndefinite && offset + 1 < data.Length && data[offset] == 0 && data[offset + 1] == 0))
			{
				Asn1Element element = CreateElement();
				offset = element.ReadElement(data, offset);
				if (!element.Completed)
				{
					return offset;
				}
				elements.Add(element);
			}
			return SkipEocMarker(data, offset);
		}
	}
}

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

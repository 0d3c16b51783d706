using System;

namespace App.Text
{
	/// <summary>A SET OF or SEQUENCE OF whose elements CreateElement makes with the given factory.</summary>
	internal sealed class ElementSet : CompositeElement
	{
		private Func<Asn1Element> factory;

		public ElementSet(int tag, Func<Asn1Element> factory)
		{
			Tag = tag;
			this.factory = factory;
		}

		protected internal override Asn1Element CreateElement()
		{
			return factory();
		}
	}
}

namespace App.Text
{
	/// <summary>A PKCS#7 EncryptedData: version (Q) and the EncryptedContentInfo (adk).</summary>
	internal sealed class AttributeNode : StructuredElement
	{
		internal IntegerElement Q = new IntegerElement();
		internal EncryptedContent adk = new EncryptedContent();

		public AttributeNode()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, adk };
		}
	}
}

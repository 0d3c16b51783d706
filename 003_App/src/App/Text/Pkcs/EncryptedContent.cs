namespace App.Text
{
	/// <summary>A PKCS#7 EncryptedContentInfo: content type (Q), algorithm (abt) and encrypted content ([0], abu).</summary>
	internal sealed class EncryptedContent : StructuredElement
	{
		internal HeaderRecord Q = new HeaderRecord();
		internal DecoderBase abt = new DecoderBase();
		internal Asn1Element abu = new Asn1Element();

		public EncryptedContent()
		{
			Tag = 48;
			abu.SetTag(128);
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Q, abt, abu };
		}
	}
}

namespace App.Text
{
	/// <summary>A PKCS#12 PFX: version (Header), the authenticated safe (Body) and the MacData (Trailer).</summary>
	internal sealed class FrameWriter : StructuredElement
	{
		internal IntegerElement Header = new IntegerElement();
		internal RecordStage Body = new RecordStage();
		internal FrameCodec Trailer = new FrameCodec();

		public FrameWriter()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Header, Body, Trailer };
		}
	}
}

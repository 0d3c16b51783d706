namespace App.Text
{
	/// <summary>An X.509 certificate of a key source: it reads as its Certificate (Q); JJ gives the certificate's DER encoding.</summary>
	internal sealed class Reader : StructuredElement
	{
		internal CertificateText Q = new CertificateText();

		public Reader()
		{
			Tag = 48;
		}

		public override int ReadElement(byte[] data, int offset)
		{
			offset = Q.ReadElement(data, offset);
			Completed = Q.Completed;
			return offset;
		}

		public override void Write(BerCodec output)
		{
			Q.Write(output);
		}

		public new byte[] JJ()
		{
			return Q.JJ();
		}
	}
}

namespace App.Text
{
	/// <summary>An X.509 Name (the CHOICE of one RDNSequence, Q): it reads and writes as Q.</summary>
	internal sealed class DistinguishedName : Asn1Element
	{
		internal ParsedDocument Q = new ParsedDocument();

		public DistinguishedName()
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
	}
}

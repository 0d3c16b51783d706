namespace PowerShellServer.core
{
    /// <summary>A BER INTEGER that fits an int</summary>
    internal class Asn1Integer : Asn1Element
    {
        internal int Value = 0;

        public Asn1Integer()
        {
            ExpectedTag = 2;
        }

        public override void WriteTo(BerStream output)
        {
            output.WriteSigned(Value, ExpectedTag);
        }

        protected internal override void FinishContent()
        {
            if (ContentLength > 4)
            {
                throw new ServerException(446, "Error decoding: integer too long.");
            }
            Value = ContentLength > 0 && (Content[0] & 128) != 0 ? -1 : 0;
            for (int i = 0; i < ContentLength; i++)
            {
                Value = (Value << 8) | Content[i];
            }
        }
    }
}

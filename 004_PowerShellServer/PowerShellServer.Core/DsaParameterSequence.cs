namespace PowerShellServer.core
{
    /// <summary>DSA domain parameters: SEQUENCE { p, q, g }</summary>
    internal class DsaParameterSequence : Asn1Element
    {
        internal Asn1RawInteger P = new Asn1RawInteger();
        internal Asn1RawInteger Q = new Asn1RawInteger();
        internal Asn1RawInteger G = new Asn1RawInteger();

        public DsaParameterSequence()
        {
            ExpectedTag = 48;
        }

        public override void WriteTo(BerStream output)
        {
            BerStream content = new BerStream();
            P.WriteTo(content);
            Q.WriteTo(content);
            G.WriteTo(content);
            content.SetEncodeTag(ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
    }
}

namespace PowerShellServer.core
{
    /// <summary>PKCS#1 RSAPrivateKey</summary>
    internal class RsaPrivateKeyStructure : Asn1Element
    {
        internal Asn1Integer Version = new Asn1Integer();
        internal Asn1RawInteger Modulus = new Asn1RawInteger();
        internal Asn1RawInteger PublicExponent = new Asn1RawInteger();
        internal Asn1RawInteger PrivateExponent = new Asn1RawInteger();
        internal Asn1RawInteger Prime1 = new Asn1RawInteger();
        internal Asn1RawInteger Prime2 = new Asn1RawInteger();
        internal Asn1RawInteger Exponent1 = new Asn1RawInteger();
        internal Asn1RawInteger Exponent2 = new Asn1RawInteger();
        internal Asn1RawInteger Coefficient = new Asn1RawInteger();
        internal Asn1Sequence OtherPrimeInfos = new Asn1Sequence();

        public RsaPrivateKeyStructure()
        {
            ExpectedTag = 48;
        }

        public override void WriteTo(BerStream output)
        {
            BerStream content = new BerStream();
            Version.WriteTo(content);
            Modulus.WriteTo(content);
            PublicExponent.WriteTo(content);
            PrivateExponent.WriteTo(content);
            Prime1.WriteTo(content);
            Prime2.WriteTo(content);
            Exponent1.WriteTo(content);
            Exponent2.WriteTo(content);
            Coefficient.WriteTo(content);
            if (OtherPrimeInfos.Complete)
            {
                OtherPrimeInfos.WriteTo(content);
            }
            content.SetEncodeTag(ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
    }
}

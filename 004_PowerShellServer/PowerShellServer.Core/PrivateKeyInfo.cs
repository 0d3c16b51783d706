namespace PowerShellServer.core
{
    /// <summary>PKCS#8 PrivateKeyInfo: version, algorithm, key octets, optional attributes [0]</summary>
    internal class PrivateKeyInfo : Asn1Element
    {
        internal Asn1Integer Version = new Asn1Integer();
        internal IndefiniteLengthElement PrivateKeyAlgorithm = new IndefiniteLengthElement();
        internal OctetStringNode PrivateKey = new OctetStringNode();
        internal Asn1Sequence Attributes = new Asn1Sequence();

        public PrivateKeyInfo()
        {
            ExpectedTag = 48;
            Attributes.SetTag(160);
        }

        public override void WriteTo(BerStream output)
        {
            BerStream content = new BerStream();
            Version.WriteTo(content);
            PrivateKeyAlgorithm.WriteTo(content);
            PrivateKey.WriteTo(content);
            if (Attributes.Complete)
            {
                Attributes.WriteTo(content);
            }
            content.SetEncodeTag(ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
    }
}

namespace PowerShellServer.core
{
    /// <summary>PKCS#10 CertificationRequest: the request info, the signature algorithm and the signature</summary>
    internal class CertificationRequest : Asn1Element
    {
        internal CertificationRequestInfo RequestInfo = new CertificationRequestInfo();
        internal IndefiniteLengthElement SignatureAlgorithm = new IndefiniteLengthElement();
        internal BitStringNode Signature = new BitStringNode();

        public CertificationRequest()
        {
            ExpectedTag = 48;
        }

        public override void WriteTo(BerStream output)
        {
            BerStream content = new BerStream();
            RequestInfo.WriteTo(content);
            SignatureAlgorithm.WriteTo(content);
            Signature.WriteTo(content);
            content.SetEncodeTag(ExpectedTag);
            output.WriteEncoded(content.Encode());
        }

        protected internal override int ReadContent(byte[] data, int offset)
        {
            offset = RequestInfo.ReadFrom(data, offset);
            if (!RequestInfo.Finished)
            {
                return offset;
            }
            offset = SignatureAlgorithm.ReadFrom(data, offset);
            if (!SignatureAlgorithm.Finished)
            {
                return offset;
            }
            offset = Signature.ReadFrom(data, offset);
            if (!Signature.Finished)
            {
                return offset;
            }
            return ReadTrailer(data, offset);
        }
    }
}

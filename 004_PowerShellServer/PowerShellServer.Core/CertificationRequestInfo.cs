namespace PowerShellServer.core
{
    /// <summary>PKCS#10 CertificationRequestInfo: version, subject, subject public key, attributes [0]</summary>
    internal class CertificationRequestInfo : Asn1Element
    {
        internal Asn1Integer Version = new Asn1Integer();
        internal RdnSequenceWrapper Subject = new RdnSequenceWrapper();
        internal SubjectPublicKeyInfo SubjectPublicKeyInfo = new SubjectPublicKeyInfo();
        internal Asn1Sequence Attributes = new Asn1Sequence();

        public CertificationRequestInfo()
        {
            ExpectedTag = 48;
            Attributes.SetTag(160);
        }

        public override void WriteTo(BerStream output)
        {
            BerStream content = new BerStream();
            Version.WriteTo(content);
            Subject.WriteTo(content);
            SubjectPublicKeyInfo.WriteTo(content);
            Attributes.WriteTo(content);
            content.SetEncodeTag(ExpectedTag);
            output.WriteEncoded(content.Encode());
        }

        protected internal override int ReadContent(byte[] data, int offset)
        {
            offset = Version.ReadFrom(data, offset);
            if (!Version.Finished)
            {
                return offset;
            }
            offset = Subject.ReadFrom(data, offset);
            if (!Subject.Finished)
            {
                return offset;
            }
            offset = SubjectPublicKeyInfo.ReadFrom(data, offset);
            if (!SubjectPublicKeyInfo.Finished)
            {
                return offset;
            }
            offset = Attributes.ReadFrom(data, offset);
            if (!Attributes.Finished)
            {
                return offset;
            }
            return ReadTrailer(data, offset);
        }
    }
}

namespace PowerShellServer.core
{
    /// <summary>
    /// What a store tells of one certificate (subject, issuer, dates, encoded form, ...). The system-store
    /// classes set it under readable names (CertificateStore), the native one under the obfuscated ones (WindowsCertStore).
    /// </summary>
    internal class CertificateInfo
    {
        private byte[] encoded = ConnectionBase.EmptyBytes;
        private string validFrom = "";
        private string validTo = "";
        private ObjectList extensions = new ObjectList();
        private string issuer = "";
        private string friendlyName = "";
        private string publicKeyAlgorithm = "";
        private int keySize = 0;
        private string serialNumber = "";
        private string signatureAlgorithm = "";
        private string subject = "";
        private string md5Thumbprint = "";
        private string sha1Thumbprint = "";
        private string version = "";

        public void SetEncoded(byte[] value) { encoded = value; }
        public void SetValidFrom(string value) { validFrom = value; }
        public void SetValidTo(string value) { validTo = value; }
        public void SetExtensions(ObjectList value) { extensions = value; }
        public void SetIssuer(string value) { issuer = value; }
        public void SetFriendlyName(string value) { friendlyName = value; }
        public void SetPublicKeyAlgorithm(string value) { publicKeyAlgorithm = value; }
        public void SetKeySize(int value) { keySize = value; }
        public void SetSerialNumber(string value) { serialNumber = value; }
        public void SetSignatureAlgorithm(string value) { signatureAlgorithm = value; }
        public void SetSubject(string value) { subject = value; }
        public void SetMd5Thumbprint(string value) { md5Thumbprint = value; }
        public void SetSha1Thumbprint(string value) { sha1Thumbprint = value; }
        public void SetVersion(string value) { version = value; }

        public void a(byte[] value) { SetEncoded(value); }
        public void f(string value) { SetValidFrom(value); }
        public void e(string value) { SetValidTo(value); }
        public void a(ObjectList value) { SetExtensions(value); }
        public void h(string value) { SetIssuer(value); }
        public void b(string value) { SetPublicKeyAlgorithm(value); }
        public void a(int value) { SetKeySize(value); }
        public void c(string value) { SetSerialNumber(value); }
        public void a(string value) { SetSignatureAlgorithm(value); }
        public void j(string value) { SetSubject(value); }
        public void d(string value) { SetMd5Thumbprint(value); }
        public void i(string value) { SetSha1Thumbprint(value); }
        public void k(string value) { SetVersion(value); }

        public byte[] GetEncoded() { return encoded; }
        public string GetValidTo() { return validTo; }
        public ObjectList GetExtensions() { return extensions; }
        public string GetIssuer() { return issuer; }
        public string GetFriendlyName() { return friendlyName; }
        public string GetSerialNumber() { return serialNumber; }
        public string GetSubject() { return subject; }
    }
}

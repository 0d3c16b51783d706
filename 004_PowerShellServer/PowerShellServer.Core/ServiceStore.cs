using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509CertificateParser = Org.BouncyCastle.X509.X509CertificateParser;

namespace PowerShellServer.core
{
    /// <summary>
    /// The managed PFX store: store type 2 = the PFX file's path, type 3 = the PFX blob, opened with the store password
    /// </summary>
    internal class ServiceStore : IServerApi
    {
        /// <summary>a certificate of the store and its private key (null where the store has none)</summary>
        private class Entry
        {
            internal X509Certificate2 Certificate;
            internal X509Certificate Parsed;
            internal AsymmetricKeyParameter Key;
        }

        private List<Entry> certificates = null;

        private Pkcs12Store pfx = null;

        /// <summary>opens a PFX (2 file, 3 blob) with its password, or a certificate (8 file, 9 blob; PEM or DER)</summary>
        public void OpenStore(int storeType, byte[] store, string password)
        {
            byte[] data = storeType == 2 || storeType == 8 ? File.ReadAllBytes(ByteUtilities.ToText(store)) : store;
            certificates = new List<Entry>();
            if (storeType == 8 || storeType == 9)
            {
                Add(new X509CertificateParser().ReadCertificate(data), null);
                return;
            }
            Pkcs12Store p12 = new Pkcs12StoreBuilder().Build();
            try
            {
                p12.Load(new MemoryStream(data), (password ?? "").ToCharArray());
            }
            catch (IOException ex)
            {
                throw new ServerException(ex, 271, "Cannot open PFX store: " + ex.Message);
            }
            foreach (string alias in p12.Aliases)
            {
                if (p12.GetCertificate(alias) != null)
                {
                    Add(p12.GetCertificate(alias).Certificate, p12.IsKeyEntry(alias) ? p12.GetKey(alias).Key : null);
                }
            }
            pfx = p12;
        }

        private void Add(X509Certificate parsed, AsymmetricKeyParameter key)
        {
            Entry entry = new Entry();
            entry.Parsed = parsed;
            entry.Certificate = new X509Certificate2(parsed.GetEncoded());
            entry.Key = key;
            certificates.Add(entry);
        }

        public void CloseStore()
        {
            certificates = null;
        }

        public void ForEachCertificate(CertificateTool tool)
        {
            foreach (Entry entry in certificates)
            {
                X509Certificate2 certificate = entry.Certificate;
                tool.WriteFlagRecord(ByteUtilities.ToPem(certificate.RawData, "CERTIFICATE"), certificate.Subject, certificate.Issuer, certificate.SerialNumber, entry.Key != null);
            }
        }

        private Entry Find(string subject)
        {
            Entry found = null;
            foreach (Entry entry in certificates)
            {
                if (subject.Equals(entry.Certificate.Subject) || subject.Equals(entry.Certificate.FriendlyName))
                {
                    return entry;
                }
                if (found == null && Base64Util.MatchesName(subject, entry.Certificate.Subject))
                {
                    found = entry;
                }
            }
            return found;
        }

        private static BigInteger Number(Org.BouncyCastle.Math.BigInteger value)
        {
            return new BigInteger(1, value.ToByteArrayUnsigned());
        }

        public CertificateInfo GetCertificateInfo(string subject, byte[] encoded)
        {
            CertificateInfo info = new CertificateInfo();
            Entry entry = Find(subject);
            if (entry != null)
            {
                X509Certificate2 found = entry.Certificate;
                info.SetEncoded(found.RawData);
                info.SetValidFrom(HttpDate.FormatDate(found.NotBefore, "dd-MMM-yyyy HH:mm:ss"));
                info.SetValidTo(HttpDate.FormatDate(found.NotAfter, "dd-MMM-yyyy HH:mm:ss"));
                info.SetIssuer(found.Issuer);
                info.SetFriendlyName(found.FriendlyName.Length > 0 ? found.FriendlyName : found.Subject);
                info.SetSerialNumber(found.SerialNumber);
                info.SetSubject(found.Subject);
                info.SetSha1Thumbprint(found.Thumbprint);
            }
            return info;
        }

        public PrivateKeyBlob GetPrivateKeyObject(string subject, string password)
        {
            Entry entry = Find(subject);
            if (entry == null || entry.Key == null)
            {
                return null;
            }
            RsaPrivateCrtKeyParameters rsa = entry.Key as RsaPrivateCrtKeyParameters;
            if (rsa != null)
            {
                return new RsaCrtPrivateKey(Number(rsa.Modulus), Number(rsa.PublicExponent), Number(rsa.Exponent), Number(rsa.P), Number(rsa.Q), Number(rsa.DP), Number(rsa.DQ), Number(rsa.QInv));
            }
            Org.BouncyCastle.Crypto.Parameters.DsaPrivateKeyParameters dsa = (Org.BouncyCastle.Crypto.Parameters.DsaPrivateKeyParameters)entry.Key;
            return new PowerShellServer.core.DsaPrivateKeyParameters(Number(dsa.X), Number(dsa.Parameters.P), Number(dsa.Parameters.Q), Number(dsa.Parameters.G));
        }

        public KeyBlob GetPublicKeyObject(string subject, byte[] encoded)
        {
            Entry entry = Find(subject);
            if (entry == null)
            {
                return null;
            }
            AsymmetricKeyParameter key = entry.Parsed.GetPublicKey();
            RsaKeyParameters rsa = key as RsaKeyParameters;
            if (rsa != null)
            {
                return new RsaPublicKeyParameters(Number(rsa.Modulus), Number(rsa.Exponent));
            }
            Org.BouncyCastle.Crypto.Parameters.DsaPublicKeyParameters dsa = (Org.BouncyCastle.Crypto.Parameters.DsaPublicKeyParameters)key;
            return new PowerShellServer.core.DsaPublicKeyParameters(Number(dsa.Y), Number(dsa.Parameters.P), Number(dsa.Parameters.Q), Number(dsa.Parameters.G));
        }

        public bool HasPrivateKeyFor(string subject)
        {
            Entry entry = Find(subject);
            return entry != null && entry.Key != null;
        }

        public string ExportPrivateKeyPem(string subject, string password)
        {
            PrivateKeyBlob key = GetPrivateKeyObject(subject, password);
            return key == null ? ConnectionBase.EmptyText : ByteUtilities.ToText(ByteUtilities.ToPem(key.cd(), key is IRemoteSession ? "RSA PRIVATE KEY" : "DSA PRIVATE KEY"));
        }

        public Certificate[] FindCertificateChain(string subject)
        {
            Entry entry = Find(subject);
            return entry == null ? new Certificate[0] : new Certificate[] { new Certificate(ByteUtilities.ToPem(entry.Certificate.RawData, "CERTIFICATE")) };
        }

        public void ExportPfx(string fileName, string password)
        {
            if (pfx == null)
            {
                throw NotAvailable();
            }
            using (FileStream file = File.Create(fileName))
            {
                pfx.Save(file, password.ToCharArray(), new SecureRandom());
            }
        }

        public IntPtr GetHandle()
        {
            throw NotAvailable();
        }

        public void RemoveCertificates(string subject)
        {
            throw NotAvailable();
        }

        public void ImportPfxFile(string fileName, string password, string subject, int flags)
        {
            throw NotAvailable();
        }

        public void InstallPrivateKey(byte[] certificate, string containerName, string providerName, int keyType)
        {
            throw NotAvailable();
        }

        public string CreateCertificateRequest(byte[] request, long serialNumber, int validityDays)
        {
            throw NotAvailable();
        }

        public void ImportGeneratedCertificate(string subject, int keyType, int keySize, Certificate issuer, CertificateInfo issuerInfo, ObjectList extensions, string providerName, int validityDays)
        {
            throw NotAvailable();
        }

        public void AddGeneratedCertificate(string subject, int keyType, int keySize, Certificate issuer, CertificateInfo issuerInfo, ObjectList extensions, string providerName, int validityDays)
        {
            throw NotAvailable();
        }

        private static ServerException NotAvailable()
        {
            return new ServerException(ConnectionBase.ErrorCode702, "Functionality not available for PFX stores.");
        }
    }
}

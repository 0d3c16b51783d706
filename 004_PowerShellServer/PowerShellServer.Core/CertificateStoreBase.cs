using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace PowerShellServer.core
{
    /// <summary>
    /// The managed key store for store types 6 and up (the role of 003 RecordStore), as far as the SSH keys need it:
    /// type 6 = PEM key file (path or PEM text, optionally encrypted with the store password),
    /// type 10 = SSH public key blob. As an IServerApi it holds one key and no certificate of its own;
    /// the certificate blocks of a PEM file (bbr) are what WindowsCertStore imports for such a key
    /// </summary>
    internal class CertificateStoreBase : IServerApi
    {
        protected internal int bbt = 0;

        protected internal byte[] bbv = null;

        protected internal string bbq = null;

        /// <summary>the key the store holds, once read</summary>
        protected internal CryptoKeyBase bbo = null;

        /// <summary>the certificates the store holds (fb: PEM label and block)</summary>
        protected internal ObjectList bbr = new ObjectList();

        /// <summary>the subject and the encoded form of the certificate asked for</summary>
        protected internal string fensarex = "";

        protected internal byte[] bbu = null;

        private ServerException pendingError = null;

        public virtual void OpenStore(int type, byte[] data, string password)
        {
            bbt = type;
            bbv = data;
            bbq = password;
            bbr = new ObjectList();
            if (data != null && data.Length > 0 && (type == 6 || type == 7))
            {
                foreach (Match block in Regex.Matches(StoreText(), "-----BEGIN CERTIFICATE-----.*?-----END CERTIFICATE-----", RegexOptions.Singleline))
                {
                    bbr.Add(new fb("CERTIFICATE", Encoding.ASCII.GetBytes(block.Value)));
                }
            }
        }

        /// <summary>the PEM text of the store: the store itself or the file it names</summary>
        private string StoreText()
        {
            string text = Encoding.UTF8.GetString(bbv);
            if (text.IndexOf("-----BEGIN ") < 0)
            {
                text = File.ReadAllText(text);
            }
            return text;
        }

        /// <summary>the subject of a PEM certificate block</summary>
        protected internal string g(byte[] block)
        {
            return new System.Security.Cryptography.X509Certificates.X509Certificate2(d(block)).Subject;
        }

        /// <summary>the DER form of a PEM certificate block</summary>
        protected internal byte[] d(byte[] block)
        {
            return ByteUtilities.FromPem(block, "CERTIFICATE");
        }

        protected internal void SetError(ServerException error)
        {
            pendingError = error;
        }

        protected internal void ThrowPendingErrors()
        {
            ServerException error = pendingError;
            pendingError = null;
            if (error != null)
            {
                throw error;
            }
        }

        public virtual void CloseStore()
        {
        }

        /// <summary>a key file holds one key and no certificate: one record with the subject "*"</summary>
        public virtual void ForEachCertificate(CertificateTool tool)
        {
            tool.WriteFlagRecord(ConnectionBase.EmptyBytes, "*", "", "", HasPrivateKeyFor("*"));
        }

        public virtual CertificateInfo GetCertificateInfo(string subject, byte[] encoded)
        {
            return new CertificateInfo();
        }

        public virtual PrivateKeyBlob GetPrivateKeyObject(string subject, string password)
        {
            return (PrivateKeyBlob)ReadKey().akb;
        }

        public virtual KeyBlob GetPublicKeyObject(string subject, byte[] encoded)
        {
            return ReadKey().a();
        }

        public virtual bool HasPrivateKeyFor(string subject)
        {
            return ReadKey().akb != null;
        }

        public virtual string ExportPublicKeyPem(string subject, byte[] encoded)
        {
            KeyBlob key = GetPublicKeyObject(subject, encoded);
            return ByteUtilities.ToText(ByteUtilities.ToPem(key.cd(), key is IOutputSession ? "RSA PUBLIC KEY" : "DSA PUBLIC KEY"));
        }

        public virtual string ExportPrivateKeyPem(string subject, string password)
        {
            PrivateKeyBlob key = GetPrivateKeyObject(subject, password);
            return key == null ? ConnectionBase.EmptyText : ByteUtilities.ToText(ByteUtilities.ToPem(key.cd(), key is IRemoteSession ? "RSA PRIVATE KEY" : "DSA PRIVATE KEY"));
        }

        public virtual Certificate[] FindCertificateChain(string subject)
        {
            return new Certificate[0];
        }

        public virtual void RemoveCertificates(string subject)
        {
            throw NotAvailable();
        }

        public virtual IntPtr GetHandle()
        {
            throw NotAvailable();
        }

        public virtual void ExportPfx(string fileName, string password)
        {
            throw NotAvailable();
        }

        public virtual void ImportPfxFile(string fileName, string password, string subject, int flags)
        {
            throw NotAvailable();
        }

        public virtual void InstallPrivateKey(byte[] certificate, string containerName, string providerName, int keyType)
        {
            throw NotAvailable();
        }

        public virtual string CreateCertificateRequest(byte[] request, long serialNumber, int validityDays)
        {
            throw NotAvailable();
        }

        public virtual void ImportGeneratedCertificate(string subject, int keyType, int keySize, Certificate issuer, CertificateInfo issuerInfo, ObjectList extensions, string providerName, int validityDays)
        {
            throw NotAvailable();
        }

        public virtual void AddGeneratedCertificate(string subject, int keyType, int keySize, Certificate issuer, CertificateInfo issuerInfo, ObjectList extensions, string providerName, int validityDays)
        {
            throw NotAvailable();
        }

        public virtual CertificateInfo GetCertificateInfoByIssuer(string issuer, string serialNumber)
        {
            return new CertificateInfo();
        }

        protected internal virtual CertificateInfo CreateEntryCore(string issuer, string serialNumber, string subject, byte[] encoded)
        {
            return new CertificateInfo();
        }

        public virtual int GetKeySpec()
        {
            return -1;
        }

        public virtual string GetKeyContainerName(string subject)
        {
            return ConnectionBase.EmptyText;
        }

        public virtual void ReplaceCertificateHandle(IntPtr handle)
        {
            throw NotAvailable();
        }

        public virtual void Dispose(bool disposing)
        {
        }

        private static ServerException NotAvailable()
        {
            return new ServerException(ConnectionBase.ErrorCode702, "Functionality not available for key file stores.");
        }

        /// <summary>decodes the key the store holds</summary>
        internal CryptoKeyBase ReadKey()
        {
            if (bbt == 10)
            {
                ByteWriter blob = new ByteWriter(bbv);
                if (blob.a() == "ssh-dss")
                {
                    return bbo = new SshDsaPublicKey(blob, "");
                }
                return bbo = new SshRsaPublicKey(blob, "");
            }
            string text = StoreText();
            Match pem = Regex.Match(text, "-----BEGIN ([A-Z ]+)-----(.*?)-----END ", RegexOptions.Singleline);
            if (!pem.Success)
            {
                throw new ServerException(280, "No PEM-encoded key found.");
            }
            string label = pem.Groups[1].Value;
            string dekInfo = null;
            StringBuilder base64 = new StringBuilder();
            foreach (string line in pem.Groups[2].Value.Split('\n'))
            {
                if (line.StartsWith("DEK-Info:"))
                {
                    dekInfo = line.Substring(9).Trim();
                }
                else if (line.IndexOf(':') < 0)
                {
                    base64.Append(line.Trim());
                }
            }
            byte[] der = Convert.FromBase64String(base64.ToString());
            if (dekInfo != null)
            {
                der = Decrypt(der, dekInfo, bbq == null ? "" : bbq);
            }
            if (label == "DSA PRIVATE KEY")
            {
                return bbo = new EncryptedDsaKey(der, "");
            }
            if (label == "PUBLIC KEY")
            {
                return bbo = new EncryptedPkcs8RsaKey(der, "");
            }
            return bbo = new EncryptedRsaPrivateKey(der, "");
        }

        /// <summary>OpenSSL PEM encryption: key = MD5 chain over password and the first 8 IV bytes; CBC, block padding</summary>
        private static byte[] Decrypt(byte[] data, string dekInfo, string password)
        {
            string[] parts = dekInfo.Split(',');
            byte[] iv = new byte[parts[1].Length / 2];
            for (int i = 0; i < iv.Length; i++)
            {
                iv[i] = Convert.ToByte(parts[1].Substring(2 * i, 2), 16);
            }
            bool aes = parts[0].StartsWith("AES-");
            byte[] key = new byte[aes ? int.Parse(parts[0].Substring(4, 3)) / 8 : 24];
            byte[] digest = new byte[0];
            byte[] secret = Encoding.UTF8.GetBytes(password);
            HashAlgorithm md5 = CryptoHelper.c("MD5");
            for (int filled = 0; filled < key.Length; filled += digest.Length)
            {
                byte[] input = new byte[digest.Length + secret.Length + 8];
                digest.CopyTo(input, 0);
                secret.CopyTo(input, digest.Length);
                Array.Copy(iv, 0, input, input.Length - 8, 8);
                digest = md5.ComputeHash(input);
                Array.Copy(digest, 0, key, filled, Math.Min(digest.Length, key.Length - filled));
            }
            SymmetricAlgorithm cipher = CryptoHelper.f(aes ? "aes" : "3des");
            CryptoHelper.a(cipher, CipherMode.CBC);
            CryptoHelper.a(cipher, PaddingMode.None);
            byte[] plain = cipher.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
            if (plain[plain.Length - 1] > plain.Length)
            {
                throw new ServerException(280, "Error decoding key: password was incorrect.");
            }
            byte[] unpadded = new byte[plain.Length - plain[plain.Length - 1]];
            Array.Copy(plain, unpadded, unpadded.Length);
            return unpadded;
        }
    }
}

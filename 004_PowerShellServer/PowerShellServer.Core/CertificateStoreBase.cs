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
    /// type 10 = SSH public key blob
    /// </summary>
    internal class CertificateStoreBase
    {
        protected internal int bbt = 0;

        protected internal byte[] bbv = null;

        protected internal string bbq = null;

        public virtual void OpenStore(int type, byte[] data, string password)
        {
            bbt = type;
            bbv = data;
            bbq = password;
        }

        /// <summary>decodes the key the store holds</summary>
        internal CryptoKeyBase ReadKey()
        {
            if (bbt == 10)
            {
                ByteWriter blob = new ByteWriter(bbv);
                if (blob.a() == "ssh-dss")
                {
                    return new SshDsaPublicKey(blob, "");
                }
                return new SshRsaPublicKey(blob, "");
            }
            string text = Encoding.UTF8.GetString(bbv);
            if (text.IndexOf("-----BEGIN ") < 0)
            {
                text = File.ReadAllText(text);
            }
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
                return new EncryptedDsaKey(der, "");
            }
            if (label == "PUBLIC KEY")
            {
                return new EncryptedPkcs8RsaKey(der, "");
            }
            return new EncryptedRsaPrivateKey(der, "");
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

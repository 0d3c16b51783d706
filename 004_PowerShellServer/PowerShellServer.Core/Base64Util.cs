using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PowerShellServer.core
{
    /// <summary>
    /// Certificate helpers of the managed stores: PEM/base64 decoding, thumbprints, name matching,
    /// distinguished names and times in their ASN.1 form, and new self-signed certificates as PFX
    /// </summary>
    internal class Base64Util
    {
        /// <summary>the DER form of a certificate given as PEM, base64 or DER</summary>
        public static byte[] Decode(byte[] encoded)
        {
            if (encoded == null)
            {
                return ConnectionBase.EmptyBytes;
            }
            string text = Encoding.ASCII.GetString(encoded);
            if (text.IndexOf("-----BEGIN ") >= 0)
            {
                return ByteUtilities.FromPem(encoded, "CERTIFICATE");
            }
            try
            {
                return Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                return encoded;
            }
        }

        /// <summary>the bytes of a file that text names, else of the text itself</summary>
        public static byte[] a(string text)
        {
            return System.IO.File.Exists(text) ? System.IO.File.ReadAllBytes(text) : Encoding.ASCII.GetBytes(text);
        }

        /// <summary>whether a certificate subject is the one a name selects: "*", the whole subject or its CN</summary>
        public static bool MatchesName(string name, string subject)
        {
            if (name == "*" || string.Equals(name, subject, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            foreach (string part in subject.Split(','))
            {
                if (string.Equals(part.Trim(), "CN=" + name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>the hash of data as upper-case hex (a thumbprint)</summary>
        public static string ComputeHash(string algorithm, byte[] data)
        {
            byte[] hash = HashAlgorithm.Create(algorithm).ComputeHash(data);
            return BitConverter.ToString(hash).Replace("-", "");
        }

        public static RdnSequence EncodeDistinguishedName(string name)
        {
            RdnSequence sequence = new RdnSequence();
            sequence.Decode(new X500DistinguishedName(name).RawData);
            return sequence;
        }

        public static string EncodeUtcTime(DateTime time)
        {
            return time.ToString("yyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "Z";
        }

        /// <summary>a new certificate for subject with a new key (keyType 2: DSA is refused), signed by itself, as PFX</summary>
        public static byte[] CreatePfx(string subject, int keyType, string password, int keySize, Certificate issuer, CertificateInfo issuerInfo, ObjectList extensions, int validityDays)
        {
            if (keyType == 2)
            {
                throw new ServerException(ConnectionBase.ErrorCode702, "Functionality not available: DSA certificates cannot be generated.");
            }
            using (RSA key = RSA.Create())
            {
                key.KeySize = keySize;
                CertificateRequest request = new CertificateRequest(subject, key, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(validityDays));
                return certificate.Export(X509ContentType.Pfx, password.Length > 0 ? password : null);
            }
        }
    }
}

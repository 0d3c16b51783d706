using System;
using System.Collections;
using System.Text;

namespace PowerShellServer.core
{
    /// <summary>
    /// SSH algorithm names, the default and supported lists, the Diffie-Hellman groups
    /// and the GSSAPI mechanisms (003 ResourceStrings)
    /// </summary>
    public static class AlgorithmNames
    {
        public static readonly string bz = "diffie-hellman-group1-sha1";
        public static readonly string b0 = "diffie-hellman-group14-sha1";
        public static readonly string b2 = "diffie-hellman-group-exchange-sha256";
        private static readonly string GroupExchangeSha1 = "diffie-hellman-group-exchange-sha1";

        public static readonly string SSH_RSA = "ssh-rsa";
        public static readonly string SSH_DSS = "ssh-dss";
        public static readonly string cj = SSH_RSA;
        public static readonly string ck = SSH_DSS;

        public static readonly string AES256_CBC = "aes256-cbc";
        public static readonly string AES192_CBC = "aes192-cbc";
        public static readonly string AES128_CBC = "aes128-cbc";
        public static readonly string TRIPLEDES_CBC = "3des-cbc";
        // the counter-mode twins (RFC 4344), which SshTransport.CreateCipher runs for "-ctr" names
        public static readonly string AES256_CBC_OPENSSH_COM = "aes256-ctr";
        public static readonly string AES192_CBC_OPENSSH_COM = "aes192-ctr";
        public static readonly string AES128_CBC_OPENSSH_COM = "aes128-ctr";
        public static readonly string TRIPLEDES_CBC_OPENSSH_COM = "3des-ctr";

        public static readonly string HMAC_SHA1 = "hmac-sha1";
        public static readonly string HMAC_MD5 = "hmac-md5";

        /// <summary>Oakley group 2 (RFC 2409), 1024 bits</summary>
        public static readonly string bq =
            "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
            "EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
            "EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF";

        /// <summary>MODP group 14 (RFC 3526), 2048 bits</summary>
        public static readonly string bs =
            "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
            "EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
            "EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F" +
            "83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3B" +
            "E39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA0510" +
            "15728E5A8AACAA68FFFFFFFFFFFFFFFF";

        /// <summary>The groups offered for group exchange: sizes in bits (ascending) and primes</summary>
        public static readonly int[] cv = new int[] { 1024, 2048 };
        public static readonly string[] cw = new string[] { bq, bs };

        /// <summary>GSSAPI mechanisms: Kerberos V5 and NTLM</summary>
        public static readonly string bx = "1.2.840.113554.1.2.2";
        public static readonly string by = "1.3.6.1.4.1.311.2.2.10";

        public static readonly string[] DEFAULT_KEY_EXCHANGE_ALGORITHMS = new string[] { b2, GroupExchangeSha1, b0, bz };
        public static readonly string[] DEFAULT_PUBLIC_KEY_ALGORITHMS = new string[] { SSH_RSA, SSH_DSS };
        public static readonly string[] DEFAULT_ENCRYPTION_ALGORITHMS = new string[] {
            AES256_CBC_OPENSSH_COM, AES192_CBC_OPENSSH_COM, AES128_CBC_OPENSSH_COM,
            AES256_CBC, AES192_CBC, AES128_CBC, TRIPLEDES_CBC_OPENSSH_COM, TRIPLEDES_CBC };
        public static readonly string[] DEFAULT_MAC_ALGORITHMS = new string[] { HMAC_SHA1, HMAC_MD5, HMAC_SHA1 + "-96", HMAC_MD5 + "-96" };
        public static readonly string[] DEFAULT_COMPRESSION_ALGORITHMS = new string[] { "none", "zlib" };

        public static readonly string[] cl = DEFAULT_KEY_EXCHANGE_ALGORITHMS;
        public static readonly string[] cp = DEFAULT_PUBLIC_KEY_ALGORITHMS;
        public static readonly string[] cm = DEFAULT_ENCRYPTION_ALGORITHMS;
        public static readonly string[] co = DEFAULT_MAC_ALGORITHMS;
        public static readonly string[] cn = DEFAULT_COMPRESSION_ALGORITHMS;

        /// <summary>The names of the list that are supported, trimmed, in the list's order, each once</summary>
        private static string[] Supported(string[] names, string[] supported)
        {
            ArrayList result = new ArrayList();
            foreach (string name in names)
            {
                string text = name.Trim();
                if (Array.IndexOf(supported, text) >= 0 && !result.Contains(text))
                {
                    result.Add(text);
                }
            }
            return (string[])result.ToArray(typeof(string));
        }

        public static string[] a(string[] names)
        {
            return Supported(names, DEFAULT_PUBLIC_KEY_ALGORITHMS);
        }

        public static string[] b(string[] names)
        {
            return Supported(names, DEFAULT_MAC_ALGORITHMS);
        }

        public static string[] c(string[] names)
        {
            return Supported(names, DEFAULT_KEY_EXCHANGE_ALGORITHMS);
        }

        public static string[] d(string[] names)
        {
            return Supported(names, DEFAULT_ENCRYPTION_ALGORITHMS);
        }

        public static string[] e(string[] names)
        {
            return Supported(names, DEFAULT_COMPRESSION_ALGORITHMS);
        }

        public static string[] ParsePublicKeyAlgorithmList(string[] names)
        {
            return a(names);
        }

        public static string[] ParseMacAlgorithmList(string[] names)
        {
            return b(names);
        }

        public static string[] ParseKeyExchangeAlgorithmList(string[] names)
        {
            return c(names);
        }

        public static string[] ParseEncryptionAlgorithmList(string[] names)
        {
            return d(names);
        }

        public static string[] ParseCompressionAlgorithmList(string[] names)
        {
            return e(names);
        }

        /// <summary>True for the group exchange methods (RFC 4419)</summary>
        public static bool f(string keyExchange)
        {
            return keyExchange.StartsWith("diffie-hellman-group-exchange-");
        }

        /// <summary>A group size within the offered range</summary>
        public static int a(int bits)
        {
            return Math.Max(cv[0], Math.Min(8192, bits));
        }

        /// <summary>The mechanisms of the GSSAPIMechanisms setting: 1 Kerberos, 2 NTLM, else both</summary>
        public static string[] b(int mode)
        {
            if (mode == 1)
            {
                return new string[] { bx };
            }
            if (mode == 2)
            {
                return new string[] { by };
            }
            return new string[] { bx, by };
        }

        /// <summary>The dotted OID of a DER-encoded OBJECT IDENTIFIER</summary>
        public static string a(byte[] der)
        {
            int offset = 2;
            int length = der[1];
            if (length > 127)
            {
                offset += length & 0x7F;
            }
            StringBuilder text = new StringBuilder();
            text.Append(der[offset] / 40).Append('.').Append(der[offset] % 40);
            long value = 0;
            for (int i = offset + 1; i < der.Length; i++)
            {
                value = (value << 7) | (long)(der[i] & 0x7F);
                if ((der[i] & 0x80) == 0)
                {
                    text.Append('.').Append(value);
                    value = 0;
                }
            }
            return text.ToString();
        }

        /// <summary>Reads the client's mechanism list (count, DER OIDs) and picks the first one allowed</summary>
        public static string a(ByteWriter request, int mode)
        {
            string[] allowed = b(mode);
            int count = request.b();
            for (int i = 0; i < count; i++)
            {
                string mechanism = a(request.m());
                if (Array.IndexOf(allowed, mechanism) >= 0)
                {
                    return mechanism;
                }
            }
            return null;
        }
    }
}

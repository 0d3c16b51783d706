using System;
using System.Security.Cryptography;

namespace PowerShellServer.core
{
    /// <summary>
    /// The engine's crypto helpers (the role of 003 CryptoUtil): algorithms by name through CryptoConfig,
    /// random bytes, and SSH signatures from RSAParameters/DSAParameters
    /// </summary>
    internal class CryptoHelper
    {
        private static RandomNumberGenerator random = RandomNumberGenerator.Create();

        /// <summary>fills buffer[offset..offset+count) with random bytes</summary>
        public static void a(byte[] buffer, int offset, int count)
        {
            byte[] bytes = a(count);
            Array.Copy(bytes, 0, buffer, offset, count);
        }

        /// <summary>count random bytes</summary>
        public static byte[] a(int count)
        {
            byte[] bytes = new byte[count];
            lock (random)
            {
                random.GetBytes(bytes);
            }
            return bytes;
        }

        /// <summary>the hash value of a finished hash</summary>
        public static byte[] a(HashAlgorithm algorithm)
        {
            return algorithm.Hash;
        }

        /// <summary>hash size in bits</summary>
        public static int b(HashAlgorithm algorithm)
        {
            return algorithm.HashSize;
        }

        public static int b(ICryptoTransform transform)
        {
            return transform.InputBlockSize;
        }

        public static void a(KeyedHashAlgorithm algorithm, byte[] key)
        {
            algorithm.Key = key;
        }

        public static void a(SymmetricAlgorithm algorithm, byte[] key)
        {
            algorithm.Key = key;
        }

        public static void b(SymmetricAlgorithm algorithm, byte[] iv)
        {
            algorithm.IV = iv;
        }

        public static void a(SymmetricAlgorithm algorithm, CipherMode mode)
        {
            algorithm.Mode = mode;
        }

        public static void a(SymmetricAlgorithm algorithm, PaddingMode padding)
        {
            algorithm.Padding = padding;
        }

        /// <summary>hash algorithm by name ("SHA1", "SHA256", "MD5")</summary>
        public static HashAlgorithm c(string name)
        {
            return (HashAlgorithm)CryptoConfig.a().Create(name);
        }

        /// <summary>keyed hash by name ("hmacsha1", "hmacmd5")</summary>
        public static KeyedHashAlgorithm b(string name)
        {
            return (KeyedHashAlgorithm)CryptoConfig.a().Create(name);
        }

        /// <summary>symmetric algorithm by SSH cipher name without mode ("aes128", "3des", "aes256-cbc" ...)</summary>
        public static SymmetricAlgorithm f(string name)
        {
            string family = name.Split('-')[0].TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            if (family == "3des")
            {
                return new AesCipher();
            }
            return (SymmetricAlgorithm)CryptoConfig.a().Create(family);
        }

        /// <summary>signs data: SHA hash, then PKCS#1 v1.5 (RSA) or r|s (DSA)</summary>
        public static byte[] b(object key, byte[] data, string hashName)
        {
            byte[] hash = c(hashName).ComputeHash(data);
            if (key is RSAParameters)
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters((RSAParameters)key);
                return rsa.SignHash(hash, System.Security.Cryptography.CryptoConfig.MapNameToOID(hashName));
            }
            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
            dsa.ImportParameters((DSAParameters)key);
            return dsa.CreateSignature(hash);
        }

        /// <summary>verifies a signature made by b(key, data, hashName)</summary>
        public static bool b(object key, byte[] signature, byte[] data, string hashName)
        {
            try
            {
                byte[] hash = c(hashName).ComputeHash(data);
                if (key is RSAParameters)
                {
                    RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                    rsa.ImportParameters((RSAParameters)key);
                    return rsa.VerifyHash(hash, System.Security.Cryptography.CryptoConfig.MapNameToOID(hashName), signature);
                }
                DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
                dsa.ImportParameters((DSAParameters)key);
                return dsa.VerifySignature(hash, signature);
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The crypto provider setting (ConnectionBase "CryptoProvider", "UseFIPSCompliantAPI"; the role of 003 CryptoProvider).
    /// Only the .NET providers exist, so every name creates the .NET algorithm.
    /// </summary>
    internal class CryptoConfig
    {
        private static CryptoConfig current = new CryptoConfig("");

        private string name;

        private CryptoConfig(string name)
        {
            this.name = name;
        }

        public static CryptoConfig a()
        {
            return current;
        }

        public static void a(string providerName)
        {
            current = new CryptoConfig(providerName);
        }

        public static void b(bool useNative)
        {
            current = new CryptoConfig(useNative ? "Native" : "");
        }

        public string ct()
        {
            return name;
        }

        public object Create(string algorithm)
        {
            object created = System.Security.Cryptography.CryptoConfig.CreateFromName(algorithm);
            if (created == null)
            {
                throw new CryptographicException("Unsupported algorithm: " + algorithm + ".");
            }
            return created;
        }
    }
}

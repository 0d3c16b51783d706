/*
 * Gathers static helpers built on the process-wide CryptoProvider: each Create method asks
 * CryptoProvider.GetProvider() for an algorithm by name, and the sign, verify and RSA transform
 * methods build on those factories. The key methods choose their path from the boxed key type,
 * import it into a fresh algorithm instance and then branch on whether the provider returned a
 * framework CryptoServiceProvider class or a CustomRsa or DsaAdapter. Random bytes come from a new
 * generator made for each fill, and the KeySizes helpers test or report allowed key lengths.
 */
using System;
using System.Security.Cryptography;

namespace App.Text
{
    internal sealed class CryptoUtil
    {
        /// <summary>
        /// Performs a zero-filling right shift by going through uint, so the sign bit is not
        /// copied: -8 shifted by 1 gives 2147483644 here, where &gt;&gt; on int would give -4. Only
        /// the low five bits of count are used.
        /// </summary>
        public static int ShiftRightInt32(int value, int count)
        {
            int c = (int)((uint)value >> count);
            return c;
        }

        /// <summary>
        /// Same zero-filling shift for 64-bit values via ulong; only the low six bits of count are
        /// used, so a count of 64 shifts by nothing.
        /// </summary>
        public static long ShiftRightInt64(long value, int count)
        {
            long c = (long)((ulong)value >> count);
            return c;
        }

        /// <summary>
        /// This and the following setters pass the algorithm and value straight to a helper call
        /// with fixed trailing integer arguments; any checking or effect belongs to that helper.
        /// </summary>
        public static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode)
        {
            ServerConfig.SetCipherMode(algorithm, mode, 676, 687);
        }

        public static void SetPaddingMode(SymmetricAlgorithm algorithm, PaddingMode padding)
        {
            HeaderRecord.SetPaddingMode(algorithm, padding, 311, 376);
        }

        public static void SetKey(SymmetricAlgorithm algorithm, byte[] key)
        {
            nsoftware.Sys.Internal.Public.SSLSockFilter.SetKey(algorithm, key, 974, 945);
        }

        public static void SetIV(SymmetricAlgorithm algorithm, byte[] iv)
        {
            CertificateStore2.ApplyKey(algorithm, iv, 801, 844);
        }

        public static void SetFeedbackSize(SymmetricAlgorithm algorithm, int size)
        {
            HashHelper.SetFeedbackSize(algorithm, size, 454, 511);
        }

        public static void SetKeySize(AsymmetricAlgorithm algorithm, int size)
        {
            HmacVariantA.SetKeySize(algorithm, size, 946, 932);
        }

        public static int GetOutputBlockSize(ICryptoTransform transform)
        {
            int c = transform.OutputBlockSize;
            return c;
        }

        public static int GetInputBlockSize(ICryptoTransform transform)
        {
            int c = transform.InputBlockSize;
            return c;
        }

        public static int GetHashSize(HashAlgorithm algorithm)
        {
            int c = KeySizeHelper.GetHashSize(algorithm, 905, 963);
            return c;
        }

        public static byte[] GetHashValue(HashAlgorithm algorithm)
        {
            byte[] c = HashedReader.ComputeHash(algorithm, 640, 663);
            return c;
        }

        public static void SetHashKey(KeyedHashAlgorithm algorithm, byte[] key)
        {
            LookupCache.SetHashKey(algorithm, key, 982, 904);
        }

        /// <summary>
        /// Compares with StringComparison.OrdinalIgnoreCase and treats a result of zero as equal,
        /// so case is ignored but no culture rules apply; CryptoProvider.ContainsName relies on
        /// this for its lookups.
        /// </summary>
        public static bool EqualsIgnoreCase(string first, string second)
        {
            bool c = ShortReader.Compare(first, second, StringComparison.OrdinalIgnoreCase, 637, 512) == 0;
            return c;
        }

        /// <summary>
        /// The name must match symmetricNamePattern, and only capture group 1 of the match reaches
        /// CreateSymmetric, so text the pattern accepts outside that group is dropped. A
        /// non-matching name raises a CryptographicException whose message embeds it.
        /// </summary>
        public static SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
        {
            CertificateStore match = symmetricNamePattern.Match(name);
            if (!match.Succeeded())
            {
                throw new CryptographicException(HelperElement.Concatenate(StringDecryptor.GetText(1768584972), name, StringDecryptor.Decode(1153487680), 806, 813));
            }
            return CryptoProvider.GetProvider().CreateSymmetric(match.GetGroup(1));
        }

        /// <summary>
        /// Turns a CryptographicException from the provider into a null return; exceptions of other
        /// types still propagate.
        /// </summary>
        public static RandomNumberGenerator CreateRandomGenerator(string name)
        {
            RandomNumberGenerator generator = null;
            try
            {
                generator = CryptoProvider.GetProvider().CreateRandom(name);
            }
            catch (CryptographicException)
            {
            }
            return generator;
        }

        public static HashAlgorithm CreateHashAlgorithm(string name)
        {
            HashAlgorithm c = CryptoProvider.GetProvider().CreateHash(name);
            return c;
        }

        public static KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
        {
            KeyedHashAlgorithm c = CryptoProvider.GetProvider().CreateKeyedHash(name);
            return c;
        }

        public static AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
        {
            AsymmetricAlgorithm c = CryptoProvider.GetProvider().CreateAsymmetric(name);
            return c;
        }

        /// <summary>
        /// Allocates exactly count bytes and fills all of them; a negative count fails at the
        /// allocation.
        /// </summary>
        public static byte[] GenerateRandomBytes(int count)
        {
            byte[] c = new byte[count];
            CryptoUtil.FillRandomSegment(c, 0, count);
            return c;
        }

        public static void FillRandomBytes(byte[] buffer)
        {
            CryptoUtil.FillRandomSegment(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Creates a new generator from the current provider on every call, using a fixed looked-up
        /// name, instead of keeping one across calls.
        /// </summary>
        public static void FillRandomSegment(byte[] buffer, int offset, int count)
        {
            CryptoUtil.FillFromGenerator(CreateRandomGenerator(StringDecryptor.GetText(1768584973)), buffer, offset, count);
        }

        /// <summary>
        /// Passes count and the room left after offset to SmallerOf, fills a temporary array of the
        /// resulting size through BitWriter.FillNonZero, then copies it into buffer at offset. For
        /// a 10-byte buffer, offset 6 and count 8, SmallerOf gets 8 and 4. Bytes of buffer outside
        /// the copied range are never written.
        /// </summary>
        public static void FillFromGenerator(RandomNumberGenerator generator, byte[] buffer, int offset, int count)
        {
            count = nsoftware.Sys.Internal.Public.CSystemTime.SmallerOf(count, buffer.Length - offset, 757, 737);
            byte[] c = new byte[count];
            BitWriter.FillNonZero(generator, c, 879, 858);
            Array.Copy(c, 0, buffer, offset, count);
        }

        /// <summary>
        /// The single algorithm name selects both the hash function applied to data and the hash
        /// name given to the signer.
        /// </summary>
        public static byte[] SignHashWithAlgorithm(object key, byte[] data, string algorithm)
        {
            HashAlgorithm hashAlgorithm = CreateHashAlgorithm(algorithm);
            byte[] hash = AesHelper.ComputeHash(hashAlgorithm, data, 676, 665);
            return CryptoUtil.SignHash(key, hash, algorithm);
        }

        public static byte[] SignHash(object key, byte[] hash, string algorithm)
        {
            // RSA path: the provider builds an RSA instance from a looked-up name, and the key is
            // imported before signing. An RSACryptoServiceProvider is signed through a helper; any
            // other instance is cast to CustomRsa, so a different RSA type fails with
            // InvalidCastException.
            if (key is RSAParameters)
            {
                RSA rsa = (RSA)CreateAsymmetricAlgorithm(StringDecryptor.DecryptText(226261370));
                FileReadStream.ImportRsaParameters(rsa, (RSAParameters)key, 312, 339);
                if (rsa is RSACryptoServiceProvider)
                {
                    return PeldeLix.PowerShellServer.Commands.Certificate.SignHash((RSACryptoServiceProvider)rsa, hash, algorithm, 520, 526);
                }
                return ((CustomRsa)rsa).EncryptWithHashName(hash, algorithm);
            }
            // Mirrors the RSA path: a DSACryptoServiceProvider gets the key imported through a
            // helper, while any other result is treated as a DsaAdapter that imports the
            // parameters itself.
            if (key is DSAParameters)
            {
                AsymmetricAlgorithm dsa = CreateAsymmetricAlgorithm(StringDecryptor.DecodeString3(1452862044));
                if (dsa is DSACryptoServiceProvider)
                {
                    DSACryptoServiceProvider provider = (DSACryptoServiceProvider)dsa;
                    DateParser.ImportDsaParameters(provider, (DSAParameters)key, 794, 858);
                    return DsaSignatureHelper.SignHash(provider, hash, algorithm, 695, 640);
                }
                DsaAdapter adapter = (DsaAdapter)dsa;
                adapter.ImportParameters((DSAParameters)key);
                return adapter.SignHash(hash, algorithm);
            }
            // Reached for any other key type; a null key fails both type tests and then throws
            // NullReferenceException at key.ToString() instead of this CryptographicException.
            throw new CryptographicException(StringDecryptor.DecryptString2(2062723230) + key.ToString() + StringDecryptor.DecodeString4(748154541));
        }

        /// <summary>
        /// Only CryptographicException becomes false; errors of other types from hashing or
        /// verification propagate.
        /// </summary>
        public static bool VerifyDataWithAlgorithm(object key, byte[] signature, byte[] data, string algorithm)
        {
            bool result;
            try
            {
                HashAlgorithm hashAlgorithm = CreateHashAlgorithm(algorithm);
                byte[] hash = AesHelper.ComputeHash(hashAlgorithm, data, 120, 69);
                result = CryptoUtil.VerifyHash(key, signature, hash, algorithm);
            }
            catch (CryptographicException)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Unlike SignHash, there is no DSAParameters check: every key that is not RSAParameters
        /// takes the DSA branch and is unboxed as DSAParameters. Another key type or a null key
        /// therefore surfaces as an InvalidCastException or NullReferenceException, which the
        /// CryptographicException handler does not catch.
        /// </summary>
        public static bool VerifyHash(object key, byte[] signature, byte[] hash, string algorithm)
        {
            bool result;
            try
            {
                if (key is RSAParameters)
                {
                    RSA rsa = (RSA)CreateAsymmetricAlgorithm(StringDecryptor.DecodeString4(748154542));
                    FileReadStream.ImportRsaParameters(rsa, (RSAParameters)key, 101, 14);
                    if (rsa is RSACryptoServiceProvider)
                    {
                        result = PeldeLix.PowerShellServer.Commands.Certificate.VerifyHash((RSACryptoServiceProvider)rsa, hash, algorithm, signature, 211, 239);
                    }
                    else
                    {
                        result = ((CustomRsa)rsa).VerifyWithHashName(hash, algorithm, signature);
                    }
                }
                else
                {
                    AsymmetricAlgorithm dsa = CreateAsymmetricAlgorithm(StringDecryptor.GetText(1768584974));
                    if (dsa is DSACryptoServiceProvider)
                    {
                        DSACryptoServiceProvider provider = (DSACryptoServiceProvider)dsa;
                        DateParser.ImportDsaParameters(provider, (DSAParameters)key, 895, 831);
                        result = Diagnostics.VerifyDsaHash(provider, hash, algorithm, signature, 515, 573);
                    }
                    else
                    {
                        DsaAdapter adapter = (DsaAdapter)dsa;
                        adapter.ImportParameters((DSAParameters)key);
                        result = adapter.VerifyHash(hash, algorithm, signature);
                    }
                }
            }
            catch (CryptographicException)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// name starts as one looked-up string and is replaced per key type only so the error
        /// message can name it. RSA keys return before the throw, so DSAParameters, null and all
        /// other key types end in a CryptographicException.
        /// </summary>
        public static byte[] EncryptPkcs1(object key, byte[] data)
        {
            string name = StringDecryptor.Decode(1153487681);
            if (key is RSAParameters)
            {
                name = StringDecryptor.DecodeString3(1452862045);
                RSA rsa = (RSA)CreateAsymmetricAlgorithm(name);
                FileReadStream.ImportRsaParameters(rsa, (RSAParameters)key, 349, 310);
                if (rsa is RSACryptoServiceProvider)
                {
                    return EncryptedMemoryStream.EncryptWithRsa((RSACryptoServiceProvider)rsa, data, 919, 949);
                }
                return EncryptedMemoryStream.EncryptWithRsa((CustomRsa)rsa, data, 414, 444);
            }
            if (key is DSAParameters)
            {
                name = StringDecryptor.DecryptString2(2062723229);
            }
            throw new CryptographicException(StringDecryptor.DecodeString2(838501873) + name + StringDecryptor.DecryptString(1421193883));
        }

        /// <summary>
        /// Same shape as EncryptPkcs1, but the RSA work goes to HashedReader.DecryptBlock or
        /// CustomRsa.DecryptWithPadding, with useOaep passed through to both.
        /// </summary>
        public static byte[] EncryptOaep(object key, byte[] data, bool useOaep)
        {
            string name = StringDecryptor.DecryptString(1421193882);
            if (key is RSAParameters)
            {
                name = StringDecryptor.GetText(1768584975);
                RSA rsa = (RSA)CreateAsymmetricAlgorithm(name);
                FileReadStream.ImportRsaParameters(rsa, (RSAParameters)key, 497, 410);
                if (rsa is RSACryptoServiceProvider)
                {
                    return HashedReader.DecryptBlock((RSACryptoServiceProvider)rsa, data, useOaep, 660, 752);
                }
                return ((CustomRsa)rsa).DecryptWithPadding(data, useOaep);
            }
            if (key is DSAParameters)
            {
                name = StringDecryptor.DecryptString(1421193877);
            }
            throw new CryptographicException(StringDecryptor.DecryptString2(2062723228) + name + StringDecryptor.GetText(1768584968));
        }

        public static byte[] ExtractKeyBytes(Descriptor value)
        {
            byte[] c = StripLeadingZero(value.ToByteArray());
            return c;
        }

        /// <summary>
        /// Only one zero byte is removed: {0x00, 0x00, 0x05} becomes {0x00, 0x05}. An array
        /// starting with a non-zero byte is returned as is, and an empty array throws
        /// IndexOutOfRangeException at value[0].
        /// </summary>
        public static byte[] StripLeadingZero(byte[] value)
        {
            if (value[0] == 0)
            {
                byte[] c = new byte[value.Length - 1];
                NetworkHelpers.CopyArray(value, 1, c, 0, c.Length, 130, 225);
                value = c;
            }
            return value;
        }

        public static int GetMinKeySize(KeySizes sizes)
        {
            int c = CertificateObjectBuilder.GetMinKeySize(sizes, 108, 38);
            return c;
        }

        /// <summary>
        /// Its result serves as the upper bound of a range in IsValidKeySize and ValidateKeySizes,
        /// and GetStepSize's as the spacing.
        /// </summary>
        public static int GetSkipSize(KeySizes sizes)
        {
            int c = nsoftware.Sys.Internal.Public.SystemCrypto.CryptGetSignerCertificateCallbackDelegate.GetMaxKeySize(sizes, 6, 7);
            return c;
        }

        public static int GetStepSize(KeySizes sizes)
        {
            int c = SocketSession.GetSkipSize(sizes, 758, 680);
            return c;
        }

        /// <summary>
        /// Accepts keySize when some entry holds it within bounds and a whole number of steps above
        /// its minimum. With 512 to 1024 in steps of 64, 576 passes (offset 64, remainder 0), while
        /// 600 gives offset 88, remainder 24, and the next entry is tried. An empty array gives
        /// false.
        /// </summary>
        public static bool IsValidKeySize(KeySizes[] sizes, int keySize)
        {
            for (int i = 0; i < sizes.Length; i++)
            {
                KeySizes size = sizes[i];
                if (keySize < GetMinKeySize(size) || keySize > GetSkipSize(size))
                {
                    continue;
                }
                int offset = keySize - GetMinKeySize(size);
                if (offset % GetStepSize(size) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Never returns normally: it always throws a CryptographicException reporting the smallest
        /// minimum and largest upper bound over all entries and the first non-zero step. For
        /// 512–1024 step 64 and 2048–4096 step 1024 it reports 64, 512 and 4096; an empty array
        /// reports zeros.
        /// </summary>
        public static void ValidateKeySizes(KeySizes[] sizes)
        {
            int minSize = 0;
            int maxSize = 0;
            int step = 0;
            for (int i = 0; i < sizes.Length; i++)
            {
                KeySizes size = sizes[i];
                if (minSize == 0 || GetMinKeySize(size) < minSize)
                {
                    minSize = GetMinKeySize(size);
                }
                if (maxSize == 0 || GetSkipSize(size) > maxSize)
                {
                    maxSize = GetSkipSize(size);
                }
                if (step == 0)
                {
                    step = GetStepSize(size);
                }
            }
            object[] parts = new object[7];
            parts[0] = StringDecryptor.DecodeString2(838501874);
            parts[1] = step;
            parts[2] = StringDecryptor.GetText(1768584969);
            parts[3] = minSize;
            parts[4] = StringDecryptor.DecodeString3(1452862046);
            parts[5] = maxSize;
            parts[6] = StringDecryptor.DecodeString(1698793395);
            throw new CryptographicException(CodecException.Concat(parts, 192, 254));
        }

        public CryptoUtil()
        {
        }

        /// <summary>
        /// Built once at type initialization from a looked-up string; its first capture group
        /// supplies the name CreateSymmetricAlgorithm passes to the provider.
        /// </summary>
        private static AlgorithmInfo symmetricNamePattern = new AlgorithmInfo(StringDecryptor.DecodeString4(748154543), 4);
    }
}

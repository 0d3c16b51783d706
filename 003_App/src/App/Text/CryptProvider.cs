/*
 * Wraps one CryptoAPI provider context and one key handle obtained through WinSSL calls, and frees
 * both from Release or the finalizer. AcquireContextWithFlags drops any earlier handles and asks
 * for a PROV_RSA_FULL context. When the container does not exist, it retries with CRYPT_NEWKEYSET
 * to create it. GenerateKey and ImportKey store their result in the key handle, so a context must
 * be acquired before either is called.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.IO;
using System.Security.Cryptography;

namespace App.Text
{
    internal sealed class CryptProvider
    {
        /// <summary>
        /// NTE_BAD_KEYSET, the error reported when the named key container does not exist.
        /// </summary>
        private const int NteBadKeyset = -2146893802;

        private IntPtr providerHandle;
        private IntPtr keyHandle;
        internal CryptProvider()
        {
            providerHandle = IntPtr.Zero;
            keyHandle = IntPtr.Zero;
        }
        ~CryptProvider()
        {
            this.Release();
        }
        internal IntPtr GetHandle()
        {
            IntPtr c = providerHandle;
            return c;
        }
        internal void Release()
        {
            this.ReleaseContext();
            this.DestroyKey();
        }
        private void ReleaseContext()
        {
            if (FramedStage.AreEqual(providerHandle, IntPtr.Zero, 146, 148))
            {
                WinSSL.CryptReleaseContext(providerHandle, 0);
                providerHandle = IntPtr.Zero;
            }
        }
        private void DestroyKey()
        {
            if (FramedStage.AreEqual(keyHandle, IntPtr.Zero, 979, 981))
            {
                WinSSL.CryptDestroyKey(keyHandle);
                keyHandle = IntPtr.Zero;
            }
        }
        internal void AcquireContext(
            string providerName,
            string containerName
        )
        {
            this.AcquireContextWithFlags(providerName, containerName, (uint)0);
        }

        internal void AcquireContextWithFlags(string providerName, string containerName, uint flags)
        {
            uint e;
            this.Release();
            // When the helper returns zero for the provider name, the name becomes null, which
            // CryptAcquireContext reads as the default provider for the type.
            if (providerName != null && StringLengthHelper.Q(providerName, 177, 180) == 0)
            {
                providerName = null;
            }
            e = (uint)1;
            if (WinSSL.CryptAcquireContext(ref providerHandle, containerName, providerName, e, flags))
            {
                return;
            }
            // Flag 16 is CRYPT_DELETEKEYSET; a failed delete returns quietly instead of retrying
            // or throwing.
            if ((flags & 16u) == 16u)
            {
                return;
            }
            if (NSSystem.GetLastError() != NteBadKeyset)
            {
                string c = ErrorFormatter.J(StringDecryptor.DecodeString3(1452862146), NSSystem.FormatLastError(), 760, 727);
                throw new CodecException(221, c);
            }
            // Flag 8, CRYPT_NEWKEYSET, creates the missing container; the caller's flags are kept
            // alongside it.
            if (!WinSSL.CryptAcquireContext(ref providerHandle, containerName, providerName, e, 8u | flags))
            {
                string c = ErrorFormatter.J(StringDecryptor.DecryptString(1421193926), NSSystem.FormatLastError(), 261, 298);
                throw new CodecException(221, c);
            }
        }
        internal void GenerateKey(
            int algorithmId,
            uint keyLength
            )
        {
            this.GenerateKeyOfSize(algorithmId, keyLength, 1);
        }

        internal void GenerateKeyOfSize(
            int algorithmId,
            uint keyLength,
            int keyFlags)
        {
            // CryptGenKey takes the key size in bits in the upper 16 bits of its flags and the key
            // flags in the lower 16. For example, 2048 with flag 1 gives 0x08000001. Sizes above
            // 65535 lose their high bits in the shift.
            if (!WinSSL.CryptGenKey(providerHandle, algorithmId, keyLength << 16 | (uint)keyFlags, ref keyHandle))
            {
                throw new CodecException(222, StringDecryptor.DecryptString(1421193921));
            }
        }
        internal void ImportKey(byte[] keyBlob, uint flags)
        {
            // No decryption key is passed, so the blob is imported as given; a null blob fails on
            // its Length before the call.
            bool c = WinSSL.CryptImportKey(providerHandle, keyBlob, keyBlob.Length, IntPtr.Zero, flags, ref keyHandle);
            if (!c)
            {
                throw new CompatHelper(NSSystem.GetLastError(), StringDecryptor.DecodeString2(838501802));
            }
        }
        internal static byte[] ComputeHash(
            HashAlgorithm algorithm,
            byte[] data,
            int offset,
            int count,
            int key1,
            int key2)
        {
            while ((key2 ^ key1) != 19)
            {
            }
            return algorithm.ComputeHash(data, offset, count);
        }

        internal static bool CanWriteStream(
            Stream stream,
            int key1,
            int key2)
        {
            while ((key2 ^ key1) != 24)
            {
            }
            return stream.CanWrite;
        }
    }
}

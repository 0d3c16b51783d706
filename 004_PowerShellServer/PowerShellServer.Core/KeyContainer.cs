using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>
    /// A CryptoAPI key container (advapi32 HCRYPTPROV) and its key (HCRYPTKEY); counterpart: 003 CryptProvider.
    /// </summary>
    internal class KeyContainer
    {
        private const int NteBadKeyset = -2146893802;

        [DllImport("advapi32.dll", EntryPoint = "CryptImportKey", SetLastError = true)]
        private static extern bool CryptImportKey(IntPtr provider, byte[] data, int dataLength, IntPtr publicKey, uint flags, ref IntPtr key);

        private IntPtr providerHandle = IntPtr.Zero;
        private IntPtr keyHandle = IntPtr.Zero;

        ~KeyContainer()
        {
            Release();
        }

        internal IntPtr GetProviderHandle()
        {
            return providerHandle;
        }

        internal IntPtr GetKeyHandle()
        {
            return keyHandle;
        }

        internal void Release()
        {
            if (keyHandle != IntPtr.Zero)
            {
                CertContextFactory.b4(keyHandle);
                keyHandle = IntPtr.Zero;
            }
            if (providerHandle != IntPtr.Zero)
            {
                CertContextFactory.b2(providerHandle, 0);
                providerHandle = IntPtr.Zero;
            }
        }

        internal void AcquireContext(string providerName, string containerName)
        {
            AcquireContext(providerName, containerName, 0);
        }

        internal void AcquireContext(string providerName, string containerName, uint flags)
        {
            Release();
            if (providerName != null && providerName.Length == 0)
            {
                providerName = null;
            }
            if (CertContextFactory.b1(ref providerHandle, containerName, providerName, 1, flags))
            {
                return;
            }
            if ((flags & 16u) == 16u)
            {
                return;
            }
            if (NativeMethods.GetLastErrorCode() != NteBadKeyset)
            {
                throw new ServerException(221, "Could not acquire the key container: " + NativeMethods.GetLastErrorMessage());
            }
            if (!CertContextFactory.b1(ref providerHandle, containerName, providerName, 1, 8u | flags))
            {
                throw new ServerException(221, "Could not create new keyset: " + NativeMethods.GetLastErrorMessage());
            }
        }

        internal void GenerateKey(int algorithmId, uint keyLength)
        {
            if (!CertContextFactory.b3(providerHandle, algorithmId, keyLength << 16 | 1, ref keyHandle))
            {
                throw new ServerException(222, "Could not generate key: " + NativeMethods.GetLastErrorMessage());
            }
        }

        internal bool TryGetUserKey(int keySpec)
        {
            return CertContextFactory.b7(providerHandle, keySpec, ref keyHandle);
        }

        internal void GetUserKey(int keySpec)
        {
            if (!TryGetUserKey(keySpec))
            {
                throw new ServerException(222, "Could not get the key: " + NativeMethods.GetLastErrorMessage());
            }
        }

        internal void ImportKey(byte[] keyBlob, uint flags)
        {
            if (!CryptImportKey(providerHandle, keyBlob, keyBlob.Length, IntPtr.Zero, flags, ref keyHandle))
            {
                throw new NativeNetworkException();
            }
        }
    }
}

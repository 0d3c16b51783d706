using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>
    /// SSPI handles and token steps under AuthenticationClient (counterpart: 003 SspiHelper2):
    /// acquire and release the credentials and context handles, run one token exchange step.
    /// </summary>
    internal class SecurityPackageBase : IDisposable
    {
        private const int SEC_I_CONTINUE_NEEDED = 0x00090312;
        private const int SEC_I_COMPLETE_AND_CONTINUE = 0x00090314;
        private const uint ClientFlags = 0x00000100 | 0x00000002 | 0x00010000;
        private const uint ServerFlags = 0x00000100 | 0x00000002 | 0x00020000;

        public virtual void Dispose()
        {
        }

        internal static void a(ref CredentialHandle credentials, ref CredentialHandle context)
        {
            if (context != null)
            {
                SspiApi.g(context);
                context = null;
            }
            if (credentials != null)
            {
                SspiApi.FreeCredentialsHandle(credentials);
                credentials = null;
            }
        }

        internal static unsafe void a(string target, string package, string domain, string user, string password,
            bool useCurrentUser, ref CredentialHandle credentials, ref CredentialHandle context)
        {
            a(ref credentials, ref context);
            credentials = new CredentialHandle();
            ulong expiry = 0;
            int result;
            if (useCurrentUser)
            {
                result = SspiApi.AcquireCredentialsHandle(null, package, 3, null, null, 0, 0, credentials, &expiry);
            }
            else
            {
                AuthIdentity identity = new AuthIdentity();
                identity.User = user;
                identity.UserLength = user == null ? 0 : user.Length;
                identity.Domain = domain;
                identity.DomainLength = domain == null ? 0 : domain.Length;
                identity.Password = password;
                identity.PasswordLength = password == null ? 0 : password.Length;
                identity.Flags = 1;
                IntPtr identityPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AuthIdentity)));
                try
                {
                    Marshal.StructureToPtr(identity, identityPtr, false);
                    result = SspiApi.AcquireCredentialsHandle(null, package, 3, null, identityPtr.ToPointer(), 0, 0, credentials, &expiry);
                }
                finally
                {
                    Marshal.DestroyStructure(identityPtr, typeof(AuthIdentity));
                    Marshal.FreeHGlobal(identityPtr);
                }
            }
            if (result != 0)
            {
                credentials = null;
                string message = String.Format("Could not acquire security credentials ({0:X8}): {1}", result,
                    NativeMethods.GetErrorMessage(result));
                throw new SystemException(message);
            }
            context = new CredentialHandle();
        }

        /// <summary>
        /// One step of the token exchange: as client (InitializeSecurityContext) or as server
        /// (AcceptSecurityContext); true while the package needs another token.
        /// </summary>
        internal bool a(string package, string target, bool client, byte[] input, bool useCurrentUser,
            ref CredentialHandle credentials, ref CredentialHandle context, out byte[] output)
        {
            output = null;
            uint attributes = 0;
            ulong expiry = 0;
            BufferInfo outBuffer = new BufferInfo();
            int result;
            if (context != null && context.Lower == IntPtr.Zero && context.Upper == IntPtr.Zero)
            {
                context = null;
            }
            if (client && (input == null || input.Length == 0))
            {
                result = SspiBufferHelper.InitializeContextCore(credentials, target, ClientFlags,
                    ref attributes, ref expiry, ref context, ref outBuffer);
            }
            else
            {
                BufferInfo[] inBuffers = new BufferInfo[2];
                result = SspiBufferHelper.ProcessMessage(input, inBuffers, client ? ClientFlags : ServerFlags,
                    credentials, !client, input.Length, 0, ref outBuffer, ref context, ref attributes, ref expiry);
            }
            if (result < 0)
            {
                string message = String.Format("Error during the security token exchange ({0:X8}): {1}", result,
                    NativeMethods.GetErrorMessage(result));
                throw new SystemException(message);
            }
            if (SspiBufferHelper.GetBufferPointer(outBuffer) != IntPtr.Zero)
            {
                try
                {
                    output = SspiBufferHelper.CopyBufferBytes(outBuffer);
                }
                finally
                {
                    SspiBufferHelper.FreeBuffer(outBuffer);
                }
            }
            return result == SEC_I_CONTINUE_NEEDED || result == SEC_I_COMPLETE_AND_CONTINUE;
        }
    }
}

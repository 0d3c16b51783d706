using System;
using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>
    /// Client side of a Kerberos or NTLM security context, with optional
    /// caching of authenticated sessions.
    /// </summary>
    internal class AuthenticationClient : SecurityPackageBase
    {
        private const uint NoFlags = 0x00000000;
        /// <summary>
        /// Passed as the flags of both DsGetDcName calls. The two attribute ids below are the ones
        /// queried for the user name: NativeNamesAttribute under Kerberos and NamesAttribute
        /// otherwise.
        /// </summary>
        private const uint ReturnDnsNameFlag = 0x40000000;
        private const uint NamesAttribute = 1;
        private const uint NativeNamesAttribute = 13;
        
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern uint DsGetDcName(
            [MarshalAs(UnmanagedType.LPWStr)]string computerName,
            [MarshalAs(UnmanagedType.LPWStr)]string domainName,
            IntPtr domainGuid,
            [MarshalAs(UnmanagedType.LPWStr)]string siteName,
            uint flags,
            out IntPtr domainControllerInfo
            );

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// These settings are static, so they apply to every client in the process. The cache
        /// object is shared and does its own locking.
        /// </summary>
        private static bool cacheEnabled = false; 
        private static SessionCache sessionCache = new SessionCache(); 
        private static int ticketLifetime = 3600; 

        /// <summary>
        /// Both handles stay null until InitializeContext or NegotiateTokens computes them. While
        /// context is null, the name and token queries return an empty result instead of failing.
        /// </summary>
        private CredentialHandle credentials = null; 
        private CredentialHandle context = null; 

        private string target = null; 
        private string domain = null; 
        private string password = null; 
        private string user = null; 

        /// <summary>
        /// This is non-null only when the credentials came from the session cache or were handed to
        /// it. Dispose then leaves the credentials to the session.
        /// </summary>
        private NegotiatedSession session = null; 

        private const string KerberosPackage = "Kerberos";
        private const string NtlmPackage = "NTLM";
        /// <summary>
        /// Any name other than "Kerberos" makes IsKerberos false, which switches the user-name
        /// query to the NamesAttribute path.
        /// </summary>
        private string packageName = "Kerberos"; 

        public bool IsKerberos()
        {
            return packageName == KerberosPackage;
        }

        public void SetPackageName(string name)
        {
            packageName = name;
        }

        public static void SetCacheEnabled(bool enabled)
        {
            cacheEnabled = enabled;
        }

        public static bool IsCacheEnabled()
        {
            return cacheEnabled;
        }

        public static void PurgeExpiredSessions()
        {
            sessionCache.RemoveExpired();
        }

        public static int GetTicketLifetime()
        {
            return ticketLifetime;
        }

        public static void SetTicketLifetime(int lifetime)
        {
            ticketLifetime = lifetime;
        }

        public AuthenticationClient()
        {
        }
        
        /// <summary>
        /// With a session, only the context is released. The credentials handle is only dropped,
        /// not released, because the cached session holds it and FindSession can hand it to other
        /// clients. Without a session, both handles go back through the base class.
        /// </summary>
        public override void Dispose()
        {
            if (session != null)
            {
                if (context != null)
                {
                    SspiApi.g(context); 
                    context = null;
                }
                session.e(); 
                session = null; 
                credentials = null; 
            }
            else
            {
                SecurityPackageBase.a(ref credentials, ref context);
            }
        }

        /// <summary>
        /// Does nothing unless caching is enabled. An active call with no session wraps the current
        /// credentials in a new session and adds it to the shared cache. An inactive call on an
        /// existing session passes false to that session. Every other combination does nothing.
        /// </summary>
        public void RefreshSession(bool active)
        {
            if (cacheEnabled)
            {
                if (session == null)
                {
                    if (active)
                    {
                        // The session is keyed on the values current now, so SetCredentials and
                        // InitializeContext must run first or the key is built from nulls.
                        session = new NegotiatedSession(domain, user, target, credentials);
                        session.f();
                        session.a(true);
                        sessionCache.AddSession(session);
                    }
                }
                else
                {
                    if (!active)
                    {
                        session.a(false);
                    }
                }
            }    
        }

        /// <summary>
        /// Pass in the domain, username and password used for computation of the
        /// client credentials handle.
        /// </summary>
        /// <param name="domainName">The domain name.</param>
        /// <param name="userName">username.</param>
        /// <param name="userPassword">password.</param>
        public void SetCredentials(string domainName, string userName, string userPassword)
        {
            domain = domainName;
            password = userPassword;
            user = userName;
        }

        /// <summary>
        /// Compute the credentials for client authentication
        /// </summary>
        /// <param name="targetServer">The target server. This value maybe needed
        /// for computation of the credentials.</param>
        /// <param name="useCurrentUser">Indicates whether or not authentication is
        /// being attempted with the logged in user account.</param>
        public void InitializeContext(string targetServer, bool useCurrentUser)
        {
            // The target is stored before the cache lookup because it is part of the session key.
            target = targetServer;
            if (credentials == null)
            {
                if (cacheEnabled)
                {
                    // The lookup only happens while no credentials are held, so a client that
                    // already computed its own never switches to a cached session.
                    session = sessionCache.FindSession(domain, user, target);
                    if (session != null)
                    {
                        session.f();
                        credentials = session.c();
                        // A cached session supplies only credentials. The context starts as a
                        // fresh handle, and the method returns before the base computation.
                        context = new CredentialHandle();
                        return;
                    }
                }
            }

            // Runs when the cache gave no hit, and also fills a missing handle when only one of
            // the two is set.
            if (credentials == null || context == null)
                SecurityPackageBase.a(targetServer, packageName, domain, user, password, useCurrentUser, ref credentials, ref context);
        }

        /// <summary>
        /// Retrieves the name of the authenticated user.
        /// </summary>
        /// <returns>The current identity associated with the security context. This can be the various name formats.</returns>
        public string GetAuthenticatedUser()
        {
            // Without a context the name is empty rather than an error.
            if (context == null)
                return "";

            if (IsKerberos())
                return QueryNativeUserName();
            return QueryUserName();
        }

        /// <summary>
        /// Retrieves the token of the current security context.
        /// </summary>
        /// <returns>If successful this method will return a win32 handle to the token.</returns>
        public IntPtr GetSecurityToken()
        {
          
            // Every non-zero handle returned here must go back through ReleaseToken. Zero means
            // there is no context, and ReleaseToken accepts it.
            if (context == null)
                return IntPtr.Zero;

            IntPtr token = IntPtr.Zero;
            int result = SspiApi.d(context, out token);
            if (result != 0)
            {
                string message = String.Format("Error consuming security token ({0:X8}): {1}", result,
                    NativeMethods.GetLastErrorMessage());
                throw new SystemException(message);
            }
            return token;
        }
        /// <summary>
        /// Method to close the token handle.
        /// </summary>
        /// <param name="token">token handle, the return value of method GetSecurityToken().</param>
        public void ReleaseToken(IntPtr token)
        {
            if (token == IntPtr.Zero)
                return;
            SspiApi.CloseHandle(token);
        }

        /// <summary>
        /// Performs one step of the security token exchange with the server.
        /// </summary>
        /// <param name="targetServer">this client's target server.</param>
        /// <param name="initial">passed on to the token exchange.</param>
        /// <param name="useCurrentUser">used when the credentials still have to be computed.</param>
        /// <param name="input">token received from the server</param>
        /// <param name="output">token to send to the server</param>
        public bool NegotiateTokens(string targetServer, bool initial, bool useCurrentUser, byte[] input, out byte[] output)
        {
            output = null;
            // The context is computed on demand, so the first call may search the session cache
            // before any token is exchanged.
            if (credentials == null || context == null)
                InitializeContext(targetServer, useCurrentUser);
            return a(packageName, targetServer, initial, input, useCurrentUser, ref credentials, ref context, out output);
        }

        /// <summary>
        /// Signs a message with a sequence number of zero.
        /// </summary>
        /// <param name="message">byte array message to be signed</param>
        /// <returns>signature of the message</returns>
        public byte[] SignMessage(byte[] message)
        {
            // Uses sequence number zero. A peer that signs with other numbers must use
            // VerifySignatureWithSequence instead.
            return this.SignMessageWithSequence(message, 0);
        }

        /// <summary>
        /// Verifies the signature of a message with a sequence number of zero.
        /// </summary>
        /// <param name="message">byte array message that was signed</param>
        /// <param name="signature">signature of the message</param>
        public void VerifySignature(byte[] message, byte[] signature)
        {
            this.VerifySignatureWithSequence(message, 0, signature);
        }

        /// <summary>
        /// Retrieves the name of a domain controller.
        /// </summary>
        /// <param name="domainName">name passed as the computer to query</param>
        /// <returns>domain controller name</returns>
        public string GetDomainControllerName(string domainName)
        {
            IntPtr info = IntPtr.Zero;
            try
            {
                // The first call passes the given name as the computer to query. On any failure,
                // the second call passes nulls, which asks on behalf of the local computer and its
                // own domain.
                int result = (int) DsGetDcName(domainName, 
                    null, IntPtr.Zero, null, ReturnDnsNameFlag, out info);
                if (result != 0)
                {
                    result = (int) DsGetDcName(
                        null,
                        null,
                        IntPtr.Zero,
                        null,
                        ReturnDnsNameFlag,
                        out info);
                }
                if (result != 0)
                {
                    string message = String.Format(
                        "Could not query for the Domain Controller information ({0:X8}): {1}", result,
                        NativeMethods.GetErrorMessage(result));
                    throw new SystemException(message);
                }

                UserProfileInfo dcInfo = (UserProfileInfo) Marshal.PtrToStructure(info,
                    typeof(UserProfileInfo));
                return dcInfo.e; 
            }
            finally
            {
                // DsGetDcName allocates the returned block. It is freed here on every path, after
                // the structure has been marshalled out.
                if (info != IntPtr.Zero)
                {
                    NetApiBufferFree(info);
                }
            }
        }
        /// <summary>
        /// Signs a byte array.
        /// </summary>
        /// <param name="message">byte array to be signed</param>
        /// <param name="sequenceNumber">message sequence number</param>
        /// <returns>signature byte array</returns>
        internal unsafe byte[] SignMessageWithSequence(byte[] message, uint sequenceNumber)
        {
            SecBufferDescriptor descriptor;
            BufferInfo[] buffers = new BufferInfo[2];
            byte[] signature = null;

            
            // This is a fixed 16 KB scratch area for the signature. After the call, the second
            // buffer's length gives how many bytes were written, and only those are copied out;
            // for example, a reported length of 16 yields a 16-byte signature.
            byte[] buf = new byte[16 * 1024];
            // The buffer array, the message and the scratch area stay pinned for the whole call,
            // because the descriptor holds raw pointers into all three.
            fixed (BufferInfo* buffersPtr = buffers)
            {
                fixed (byte* messagePtr = message)
                {
                    fixed (byte* bufPtr = buf)
                    {
                        buffers[0] = new BufferInfo();
                        buffers[0].c = messagePtr;
                        buffers[0].a = message.Length;
                        buffers[0].b = 1;

                        buffers[1] = new BufferInfo();
                        buffers[1].c = bufPtr;
                        buffers[1].a = buf.Length;
                        buffers[1].b = 2;
                        
                        descriptor.b = 2;
                        descriptor.c = buffersPtr;
                        descriptor.a = 0;
                        int result = SspiApi.h(context, 0,
                            &descriptor, sequenceNumber);
                        // Only negative results count as failures; any non-negative status returns
                        // the signature.
                        if (result < 0)
                        {
                            string errorMessage = String.Format(
                                "Error Signing Data ({0:X8}): {1}", result,
                                NativeMethods.GetLastErrorMessage());
                            throw new SystemException(errorMessage);
                        }
                        signature = new byte[buffers[1].a];
                        Array.Copy(buf,0, signature, 0, signature.Length);
                        return signature;
                    }
                }
            }
        }

        /// <summary>
        /// Verifies a byte array against its signature.
        /// </summary>
        /// <param name="message">byte array that was signed</param>
        /// <param name="sequenceNumber">message sequence number</param>
        /// <param name="signature">signature of the message</param>
        internal unsafe void VerifySignatureWithSequence(byte[] message, uint sequenceNumber, byte[] signature)
        {
            SecBufferDescriptor descriptor;
            BufferInfo[] buffers = new BufferInfo[2];

            fixed (BufferInfo* buffersPtr = buffers)
            {
                // A null message or signature pins as a null pointer, and reading its Length then
                // throws NullReferenceException before the native call.
                fixed(byte* messagePtr = message, signaturePtr = signature)
                {
                    buffers[0] = new BufferInfo();
                    buffers[0].c = messagePtr;
                    buffers[0].a = message.Length;
                    buffers[0].b = 1;

                    buffers[1] = new BufferInfo();
                    buffers[1].c = signaturePtr;
                    buffers[1].a = signature.Length;
                    buffers[1].b = 2;
                        
                    descriptor.b = 2;
                    descriptor.c = buffersPtr;
                    descriptor.a = 0;
                
                    uint qualityOfProtection = 0;
                    int result = SspiApi.h(context, 
                        &descriptor, sequenceNumber, ref qualityOfProtection);
                    if (result < 0)
                    {
                        string errorMessage = String.Format(
                            "Error Verifying Signature ({0:X8}): {1}", result,
                            NativeMethods.GetLastErrorMessage());
                        throw new SystemException(errorMessage);
                    }
                }
            }
        }


        private unsafe int QueryAttribute(CredentialHandle handle, uint attribute, ref HandlePair value)
        {
            // The value is pinned so the native call writes straight into the caller's struct.
            fixed(HandlePair* valuePtr = &value) 
            {
                return SspiApi.d(
                    handle, attribute, (void*)valuePtr);
            }
        }

        int QueryAttribute(CredentialHandle handle, uint attribute, ref HandleWrapper value)
        {
            unsafe
            {
                fixed (HandleWrapper* valuePtr = &value)
                {
                    return SspiApi.d(handle, attribute, (void*)valuePtr);
                }
            }
        }

        private unsafe string QueryNativeUserName()
        {
            HandlePair names;
            names = new HandlePair();
            
            int result = QueryAttribute(context, NativeNamesAttribute, ref names);
            if (result != 0)
            {
                string message = String.Format("Could not query for authenticated user name ({0:X8}): {1}", result,
                    NativeMethods.GetErrorMessage(result));
                throw new SystemException(message);
            }

            // Both returned pointers are freed in finally, even though only the first is read and
            // even when the string is returned.
            try
            {
                // A zero first pointer gives an empty string rather than an error.
                if (names.First != IntPtr.Zero)
                {
                    return Marshal.PtrToStringAnsi(names.First);
                }
            }
            finally
            {
                if (names.First != IntPtr.Zero)
                    SspiApi.d(names.First.ToPointer());
                if (names.Second != IntPtr.Zero)
                    SspiApi.d(names.Second.ToPointer());
            }
            return "";
        }

        private unsafe string QueryUserName()
        {
            HandleWrapper name;
            name = new HandleWrapper();

            int result = QueryAttribute(context, NamesAttribute, ref name);
            if (result != 0)
            {
                string message = String.Format("Could not query for authenticated user name ({0:X8}): {1}", result,
                NativeMethods.GetErrorMessage(result));
                throw new SystemException(message);
            }

            // The returned pointer is freed in finally, even when the string is returned. A zero
            // pointer gives an empty string.
            try
            {
                if (name.Handle != IntPtr.Zero)
                {
                    return Marshal.PtrToStringAnsi(name.Handle);
                }
            }
            finally
            {
                if (name.Handle != IntPtr.Zero)
                    SspiApi.d(name.Handle.ToPointer());
            }
            return "";
        }
    }
}

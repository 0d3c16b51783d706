/*
 * Drives the client side of an SSH session on top of SshTransport. Opening a connection resets the
 * session, which connects the transport and then authenticates the user for the "ssh-connection"
 * service before channels are used. Incoming packets pass through DispatchMessage, which hands
 * them to HandleKeyExchangeMessage while kexState is not 4 and otherwise handles banner and GSSAPI
 * error messages itself. HandleDhGroupReply and HandleDhReply fill the shared Diffie-Hellman
 * properties and accept the server's host key from the trusted key, the accepted fingerprint, the
 * accept-any flag or the listener's answer. StringToText tries the server's offered methods in a
 * fixed priority until success or a thrown ServerException. Events, log lines and prompts go to
 * the IClientEvents and ILogSink objects given at construction or through AttachListener, and are
 * dropped when none is attached.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Collections;
using System.Net.Sockets;
using System.Net.Security;
using System.Configuration;

namespace PowerShellServer.core
{
    /// <summary>
    /// Holds per-connection client settings (host-key trust, credentials, authentication choices)
    /// and the first host key seen in a session. Every notification below checks clientEvents or
    /// logSink for null before calling it.
    /// </summary>
    internal class SshClient : SshTransport
    {
        #region Internal Constants

        /// <summary>
        /// Codes used with ServerException. The handlers below throw the same numbers as literals,
        /// for example 1030 for a rejected or changed host key, 1032 for failed authentication and
        /// 1033 for a refused channel request.
        /// </summary>
        public const int ErrorHostKeyRejected = 1030;
        public const int ErrorHostKeyNotVerified = 1031;
        public const int ErrorAuthenticationFailed = 1032;
        public const int ErrorChannelFailed = 1033;
        public const int ErrorDhGroupFailed = 1034;
        public const int ErrorProtocolViolation = 1035;
        public const int ErrorConnectionFailed = 1036;

        public const int StateIdle = 0;
        public const int StateKexInit = 1;
        public const int StateAwaitDhReply = 2;
        public const int StateAwaitGroupReply = 3;
        public const int StateAwaitNewKeys = 4;
        public const int StateAwaitAuth = 5;
        public const int StateAwaitChannel = 6;
        public const int StateEstablished = 7;

        public const int KexPhaseInitial = 0;
        public const int KexPhaseGroup = 1;
        public const int KexPhaseDh = 2;

        #endregion Internal Constants

        #region Private Member Variables

        /// <summary>
        /// The trusted host key to compare the server's host key with.
        /// </summary>
        private Certificate trustedHostKey = null;

        /// <summary>
        /// Accept any server host key.
        /// </summary>
        private bool acceptAnyServerHostKey = false;

        /// <summary>
        /// The accepted fingerprint for the host key.
        /// </summary>
        private string acceptedFingerprint = ConnectionBase.EmptyText;

        /// <summary>
        /// The username of the connected user.
        /// </summary>
        private string userName = ConnectionBase.EmptyText;

        /// <summary>
        /// The password of the connected user.
        /// </summary>
        private string password = ConnectionBase.EmptyText;

        /// <summary>
        /// Host key from the first key exchange of a session. While it is null, HandleDhReply runs
        /// the acceptance checks and the prompt. Once it is set, any later exchange must present
        /// the same key or 1030 is thrown. ResetSession clears it, so a new connection starts over.
        /// </summary>
        private Certificate serverHostKey = null;
        /// <summary>
        /// Read through GetAuthMode by StringToText: 6 selects the custom exchange and 5 allows
        /// gssapi-with-mic. The default 2 selects neither, which leaves public key, password and
        /// keyboard-interactive.
        /// </summary>
        private int authMode = 2;
        /// <summary>
        /// When true, the first authentication request names the "none" method, so the failure
        /// reply carries the list of methods the server offers. It is set through the UseNone
        /// option.
        /// </summary>
        private bool useNoneAuth = true;

        /// <summary>
        /// Flag to try each authentication method only once.
        /// </summary>
        private bool doNotRepeatAuthMethods = false;

        /// <summary>
        /// The realm to use when using GSSAPI with kerberos authentication.
        /// </summary>
        private string kerberosRealm = null;

        /// <summary>
        /// Flag to indicate to delegate user credentials to the server with GSSAPI.
        /// </summary>
        private bool kerberosDelegation = true;

        /// <summary>
        /// The GSSAPI mechanisms to offer to the server.
        /// </summary>
        private int gssapiMechanisms = 0;

        /// <summary>
        /// We don't have to have a log object, but it is recommended that
        /// calling code instantiate one to see debug output.
        /// </summary>
        private ILogSink logSink = null;

        /// <summary>
        /// The object to use to communicate user interaction with the calling interface.
        /// </summary>
        private IClientEvents clientEvents = null;
        #endregion Private Member Variables

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="facilitiesObject">Object that receives events and log output</param>
        /// <param name="mutex">Synchronization object for locking</param>
        public SshClient(object facilitiesObject, object mutex)
            : base(facilitiesObject, null, mutex)
        {
            // The same object may implement both interfaces. An object that implements neither
            // leaves both fields null, so events, log lines and prompts are dropped and every
            // prompt keeps the default answer its caller put in place.
            if (facilitiesObject is IClientEvents)
            {
                clientEvents = (IClientEvents)facilitiesObject;
            }

            if (facilitiesObject is ILogSink)
            {
                logSink = (ILogSink)facilitiesObject;
            }


            // Default identity string for this client. The ClientSSHVersion option in
            // GetConfigProperty reads or replaces it.
            SetLocalVersionString("SSH-2.0-IP*Works! SSH Client v9.0");
            // Sent as the middle value of the group-exchange request in SendDhGroupRequest,
            // between the fixed bounds 1024 and 8192. The PreferredDHGroupBits option reads or
            // changes it.
            this.MinGroupBits = 1024;
        }

        /// <summary>
        /// A method that allows the user to migrate facilities objects after construction.
        /// </summary>
        /// <param name="facilitiesObject"></param>
        public override void AttachListener(Object facilitiesObject)
        {
            // Only the listener kinds the new object implements are replaced. A listener of the
            // other kind attached earlier stays in place. The base class then receives the same
            // object.
            if (facilitiesObject is IClientEvents)
            {
                clientEvents = (IClientEvents)facilitiesObject;
            }

            if (facilitiesObject is ILogSink)
            {
                logSink = (ILogSink)facilitiesObject;
            }

            base.AttachListener(facilitiesObject);
        }

        #region Accessor Functions

        public Certificate GetTrustedHostKey()
        {
            return trustedHostKey;
        }

        /// <summary>
        /// Returns the accept-any flag as set, not the result of any key comparison.
        /// GetConfigProperty reports it for both AcceptAnyServerCert and SSHAcceptAnyServerHostKey.
        /// </summary>
        public bool IsHostKeyTrusted()
        {
            return acceptAnyServerHostKey;
        }

        public string GetUserName()
        {
            return userName;
        }

        public string GetPassword()
        {
            return password;
        }

        public int GetAuthMode()
        {
            return authMode;
        }

        public int GetGssapiMechanisms()
        {
            return gssapiMechanisms;
        }

        /// <summary>
        /// Sets trustedHostKey. On the first exchange, HandleDhReply compares its key blob with the
        /// server's, and the result replaces the accept-any flag whenever both blobs can be read.
        /// </summary>
        public void GetKeyParameters(Certificate securityCertificate)
        {
            trustedHostKey = securityCertificate;
        }

        /// <summary>
        /// Sets the flag that HandleDhReply uses as the starting answer for a new host key.
        /// </summary>
        public void BoolToText(bool acceptAnyHostKey)
        {
            acceptAnyServerHostKey = acceptAnyHostKey;
        }

        public void SetUserName(string username)
        {
            userName = username;
        }

        /// <summary>
        /// A non-empty password enables the password method. In gssapi-with-mic it also selects
        /// explicit credentials for the user name. StringToText overwrites it after an accepted
        /// password change.
        /// </summary>
        public void SetPassword(string password)
        {
            this.password = password;
        }

        /// <summary>
        /// Sets authMode, which StringToText reads through GetAuthMode to choose the custom or
        /// GSSAPI branch.
        /// </summary>
        public void IntToText(int authenticationMethods)
        {
            authMode = authenticationMethods;
        }

        /// <summary>
        /// Stored value that AlgorithmNames.b turns into the mechanism list sent in
        /// gssapi-with-mic.
        /// </summary>
        public void SetGssapiMechanisms(int mechanisms)
        {
            gssapiMechanisms = mechanisms;
        }

        #endregion Accessor Functions

        /// <summary>
        /// A function to communicate configuration changes to the object.
        /// </summary>
        /// <param name="option">An object that encapsulates the configuration setting.</param>
        /// <returns></returns>
        protected internal override string GetConfigProperty(AuthOptions option)
        {
            // Each branch matches the option name with option.a. When option.b() is true, the
            // branch returns the current value as text. Otherwise it stores the value read from
            // the option, and the method ends by returning EmptyText. Names not matched here go to
            // the base class.
            if (option.a("UseNone"))
            {
                if (option.b())
                {
                    // String concatenation formats a C# bool as "True" or "False".
                    return "" + this.useNoneAuth;
                }
                this.useNoneAuth = option.h();
            }
            else if ((option.a("AcceptAnyServerCert")) || (option.a("SSHAcceptAnyServerHostKey")))
            {
                if (option.b())
                {
                    return ConnectionBase.EmptyText + this.IsHostKeyTrusted();
                }
                // Both option names set the same accept-any flag.
                this.BoolToText(option.h());
            }
            else if (option.a("SSHAcceptServerHostKeyFingerPrint"))
            {
                if (option.b())
                {
                    return acceptedFingerprint;
                }
                // HandleDhReply compares this text with the fingerprint it builds, which uses the
                // colon-separated form, through ByteUtilities.d.
                acceptedFingerprint = option.c();
            }
            else if (option.a("DoNotRepeatAuthMethods"))
            {
                if (option.b())
                {
                    return "" + this.doNotRepeatAuthMethods;
                }
                this.doNotRepeatAuthMethods = option.h();
            }
            else if (option.a("ClientSSHVersion"))
            {
                if (option.b())
                {
                    return this.GetLocalVersionString();
                }
                SetLocalVersionString(option.c());
            }
            else if (option.a("KerberosRealm"))
            {
                if (option.b())
                {
                    return kerberosRealm;
                }
                // A null or empty realm makes gssapi-with-mic look one up through GssapiContext
                // when a Kerberos mechanism is in use.
                kerberosRealm = option.f();
            }
            else if (option.a("KerberosDelegation"))
            {
                if (option.b())
                {
                    return "" + this.kerberosDelegation;
                }
                this.kerberosDelegation = option.h();
            }
            else if (option.a("GSSAPIMechanisms"))
            {
                if (option.b())
                {
                    return "" + this.GetGssapiMechanisms();
                }
                this.SetGssapiMechanisms(option.g());
            }
            else if (option.a("KerberosCacheCredentials"))
            {
                if (option.b())
                {
                    // The Kerberos cache settings are read and written through static members of
                    // GssapiContext. They are held by the type, not by this client, so every
                    // instance in the process shares them.
                    return "" + GssapiContext.c();
                }
                GssapiContext.a(option.h());
            }
            else if (option.a("KerberosCacheExpiration"))
            {
                if (option.b())
                {
                    return "" + GssapiContext.a();
                }
                GssapiContext.a(option.g());
            }
            else if (option.a("KerberosReleaseCachedCredentials"))
            {
                // This option only acts. Nothing is stored, and the method returns EmptyText.
                GssapiContext.b();
            }
            else if (option.a("PreferredDHGroupBits"))
            {
                if (option.b())
                {
                    return "" + this.MinGroupBits;
                }
                // The option value passes through AlgorithmNames.a before it becomes the preferred
                // group size that SendDhGroupRequest sends.
                this.MinGroupBits = AlgorithmNames.a(option.g());
            }
            else
            {
                return base.GetConfigProperty(option);
            }
            return ConnectionBase.EmptyText;
        }

        /// <summary>
        /// Applies the host and port and opens the connection.
        /// </summary>
        /// <param name="hostname">The hostname of the target device</param>
        /// <param name="port">The port number of the target device</param>
        public void ConnectTo2(string hostname, int port)
        {
            // Holds SyncRoot for the whole call. SetOpen locks the same object again, which C#
            // allows on the same thread. PopMasterThread runs in finally, so it is reached whether
            // opening succeeds or throws.
            lock (SyncRoot)
            {
                try
                {
                    // The hostname goes to ApplyConfigString and the port to SetCompressionLevel
                    // before SetOpen starts the connection, so both are in place before
                    // ResetSession runs.
                    ApplyConfigString(hostname);
                    SetCompressionLevel(port);

                    SetOpen(true);
                }
                finally
                {
                    PopMasterThread();
                }
            }
        }

        /// <summary>
        /// Connect or Close a tunnel.
        /// </summary>
        /// <param name="connectIt">true - connect the tunnel, false - close the tunnel</param>
        public void SetOpen(bool connectIt)
        {
            lock (SyncRoot)
            {
                if (connectIt)
                {
                    // Opening twice is refused with code 104. The caller must close the current
                    // connection first.
                    if (IsConnected())
                    {
                        string message = "Already connected. If you want to reconnect, close the current connection first.";
                        throw new ServerException(104, message);
                    }

                    try
                    {
                        // ResetSession runs the whole connect and authentication sequence. Any
                        // exception calls base.SetOpen(false) before it is rethrown, so the caller
                        // sees a closed connection.
                        ResetSession();
                    }
                    catch (Exception ex)
                    {
                        base.SetOpen(false);
                        // A ServerException is rewrapped with its own details. Any other exception
                        // becomes code 1036, with its message prefixed by "SSH connection failed:
                        // ".
                        if (ex is ServerException)
                        {
                            throw new ServerException(ex);
                        }
                        else
                        {
                            string message = "SSH connection failed: " + ServerException.GetMessage(ex);
                            throw new ServerException(ex, 1036, message);
                        }
                    }
                }
                else
                {
                    // Closing clears the channel collection before the base class closes the
                    // transport. When nothing is connected, the call does nothing.
                    if (IsConnected())
                    {
                        Channels.Clear();
                        base.SetOpen(false);
                    }
                }
            }
        }

        protected internal override void ResetSession()
        {
            // Steps run in this order: reset the timeout, clear serverHostKey so the coming
            // exchange counts as the first of the session, connect, reset the base session, then
            // authenticate for "ssh-connection" through StringToText. A failure in any step
            // propagates to SetOpen, which closes the connection.
            ResetTimeout();
            serverHostKey = null;
            ConnectInternal(true, true);

            base.ResetSession();
            StringToText("ssh-connection");

            PopMasterThread();
        }

        /// <summary>
        /// Disconnect tunnel.
        /// </summary>
        public void Disconnect2()
        {
            // Same as SetOpen(false), so it does nothing when not connected.
            SetOpen(false);
        }

        /// <summary>
        /// Performs the key exchange.
        /// </summary>
        public void IsMonoRuntime()
        {
            // Delegates to PerformKeyExchange of the base transport.
            PerformKeyExchange();
        }

        /// <summary>
        /// Opens a channel for the command and returns its local channel id.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <returns>The local id of the opened channel.</returns>
        public string RunCommand(string command)
        {
            // The id is returned as text because the string overloads of OpenTerminal and
            // StartSubsystem and the open, close and end-of-data events all name channels by that
            // text. For example, local id 3 becomes "3".
            SshChannel ssr = base.OpenChannelWithArgs(command, null);
            return "" + ssr.GetLocalId();
        }

        /// <summary>
        /// Opens a direct channel and returns its local channel id.
        /// </summary>
        /// <returns>The local id of the opened channel.</returns>
        public string RunCommandWithOptions(string host, int port, string originatorHost, int originatorPort)
        {
            // Same id format as RunCommand. Both host and port pairs are passed to
            // OpenDirectChannel unchanged.
            SshChannel ssr = OpenDirectChannel(host, port, originatorHost, originatorPort);
            return "" + ssr.GetLocalId();
        }

        public void OpenTerminal(string channelId, string termType, int widthCols, int heightRows, bool usePixelSize, string terminalModes)
        {
            // Resolves the text id through GetChannel and forwards to the SshChannel overload,
            // which builds and sends the request.
            OpenTerminal(GetChannel(channelId), termType, widthCols, heightRows, usePixelSize, terminalModes);
        }

        public void StartSubsystem(string channelId, string serviceType, string subSystem)
        {
            // Resolves the text id through GetChannel and forwards to the SshChannel overload
            // below.
            StartSubsystem(GetChannel(channelId), serviceType, subSystem);
        }

        protected internal override void OnInitialize()
        {
            // Default remote port, set when the base class initializes.
            SetRemotePort(22);
        }

        protected internal override string SelectAlgorithm(string[] clientAlgorithms, string[] serverAlgorithms)
        {
            return SshTransport.FindCommonAlgorithm(clientAlgorithms, serverAlgorithms);
        }

        public override void SendKeyExchangeValue(BigInteger value)
        {
            // Stores the client's exchange value e in DhPublicE. No packet is written here.
            DhPublicE = value;
        }

        public override void SendKeyExchangeReply(BigInteger value)
        {
            // Stores the server's value f. HandleDhReply calls this with the value read from the
            // reply, before the exchange hash is computed.
            DhPublicF = value;
        }

        public override void ResetExchangeHash()
        {
            // Derives DhSharedSecret from DhPublicF, DhPrivateValue and DhGroupPrime, so all three
            // must already be set. In this class f is only known after HandleDhReply has read it.
            DhSharedSecret = DhPublicF.b(DhPrivateValue, DhGroupPrime);
        }

        public override void SendVersionString(string identity)
        {
            // This and the next three overrides only record the identity strings and raw
            // key-exchange init payloads of both sides on base-class properties.
            ClientIdentity = identity;
        }

        public override void ReceiveVersionString(string identity)
        {
            ServerIdentity = identity;
        }

        public override void SendKexInit(byte[] payload)
        {
            ClientKexInit = payload;
        }

        public override void ReceiveKexInit(byte[] payload)
        {
            ServerKexInit = payload;
        }

        protected internal override void ProcessKexInit(ByteWriter packet)
        {
            // The base class processes the packet first, and KeyExchangeAlgorithm is read after
            // that. The same AlgorithmNames.f test chooses the branch here and in
            // HandleKeyExchangeMessage, which keeps the message sent and the replies accepted in
            // step.
            base.ProcessKexInit(packet);

            if (AlgorithmNames.f(KeyExchangeAlgorithm))
            {
                // Request group keys from the server.
                SendDhGroupRequest();
            }
            else
            {
                // Plain Diffie-Hellman: the group is prepared locally, and the value from
                // GetExchangeValue1 goes out in message 30 straight away. The reply is then
                // accepted as message 31 while kexState is 1.
                InitializeDhGroup();

                LogMessage("Sending Diffie-Hellman key exchange initialization request.");

                packet = SshTransport.CreateMessage(30);
                packet.a(GetExchangeValue1().q());
                EncryptAndSendPacket(packet, true);
            }
        }
        
        protected internal void SendDhGroupRequest()
        {
            LogMessage("Sending Diffie-Hellman Group key exchange initialization request.");

            ByteWriter cs = SshTransport.CreateMessage(34);

            // Three sizes in the group-exchange request order: minimum, preferred, maximum. With
            // the default MinGroupBits the request carries 1024, 1024 and 8192.
            cs.h(1024);
            cs.h(MinGroupBits);
            cs.h(8192);
            EncryptAndSendPacket(cs, true);
        }

        protected internal void HandleDhGroupReply(ByteWriter packet)
        {
            // p and g are read in packet order and built with sign 1, so their bytes are taken as
            // a non-negative value.
            DhGroupPrime = new BigInteger(1, packet.m()); //p
            DhGenerator = new BigInteger(1, packet.m()); //g
            int bits = DhGroupPrime.k();

            try
            {
                // The exchange hash follows the negotiated algorithm: SHA256 when it equals
                // AlgorithmNames.b2, SHA1 otherwise. A CryptographicException from CryptoHelper.c
                // is rethrown as code 1034.
                if (KeyExchangeAlgorithm.Equals(AlgorithmNames.b2))
                {
                    ExchangeHashAlgorithm = CryptoHelper.c("SHA256");
                }
                else
                {
                     ExchangeHashAlgorithm = CryptoHelper.c("SHA1");
                }
            }
            catch (CryptographicException ex)
            {
                string message = "Cannot set diffie-hellman group: " + ServerException.GetMessage(ex);
                throw new ServerException(1034, message);
            }

            // The byte count is bits / 8 with integer division. A figure of 2048 requests 256
            // bytes, and 2047 requests 255.
            SetDhPrivateValue(new BigInteger(CryptoHelper.a((bits / 8))));

            LogMessage("Sending Diffie-Hellman group exchange init message. Server selected safe prime with order of " + bits + " bits.");

            // This message carries DhPublicE. After it, HandleKeyExchangeMessage sets kexState to
            // 2 and accepts only message 33 for the reply.
            packet = SshTransport.CreateMessage(32);
            packet.a(DhPublicE.q()); //e
            EncryptAndSendPacket(packet, true);
        }

        protected internal void HandleDhReply(ByteWriter packet)
        {
            // Fields are read in packet order: host key blob, server value f, then signature.
            // Reading them in another order would misparse the packet. The host key blob is also
            // passed to SetSessionId.
            LogMessage("Verifying server's Diffie-Hellman key exchange response.");

            // Extract server's host key.
            byte[] hostKey = packet.m();

            SetSessionId(hostKey);

            // First exchange of the session. accepted[0] starts as the accept-any flag. A
            // configured trusted key whose blob and the received one can both be read replaces it
            // with their equality. A matching accepted fingerprint then ORs in true. Finally the
            // listener may change it.
            if (serverHostKey == null)
            {
                serverHostKey = new Certificate(10, hostKey, "", "");

                // One-element array, so PromptHostKeyFingerprint can change the answer in place
                // and this method sees the result.
                bool[] accepted = { acceptAnyServerHostKey };

                if (trustedHostKey != null)
                {
                    KeyBlob trustedKey = trustedHostKey.ap();
                    KeyBlob receivedKey = serverHostKey.ap();
                    if ((trustedKey != null) && (receivedKey != null))
                    {
                        // This is an assignment, not an OR. With a trusted key set, a mismatch
                        // yields false even when accept-any is on, although the fingerprint and
                        // the listener can still turn it back to true.
                        accepted[0] = trustedKey.Equals(receivedKey);
                    }
                }

                // else - the flag will be set appropriately by user response.

                byte[] fingerprintBytes = ByteUtilities.a(8, ByteUtilities.a(6, hostKey));

                // Characters are taken two at a time and joined with ":". For example, the
                // characters "ab12cd" become "ab:12:cd", with no separator after the last pair.
                string fingerprintString = "";
                int n2 = 0;

                while (n2 < fingerprintBytes.Length)
                {
                    fingerprintString += (char)fingerprintBytes[n2++];
                    fingerprintString += (char)fingerprintBytes[n2++];

                    if (n2 < fingerprintBytes.Length)
                    {
                        fingerprintString += ":";
                    }
                }

                // A matching accepted fingerprint can only turn acceptance on, never off. A null
                // or empty setting skips the check.
                if ((acceptedFingerprint != null) && (acceptedFingerprint.Length > 0))
                {
                    accepted[0] |= ByteUtilities.d(fingerprintString, acceptedFingerprint);
                }

                PromptHostKeyFingerprint(hostKey, fingerprintString, HostKeyAlgorithm, accepted);

                // Without a listener the prompt leaves the answer unchanged, so rejection then
                // follows from the settings alone. A rejection aborts the exchange with code 1030.
                if (!accepted[0])
                {
                    throw new ServerException(1030, "Server's host key has been rejected by user.");
                }
            }
            else
            {
                // Renegotiation: the new key must equal the one from the first exchange. When
                // either blob cannot be read, matches stays false and the exchange fails with 1030
                // as well.
                LogMessage("Verifying that server's host key matches original.");

                Certificate renewedHostKey = new Certificate(10, hostKey, "", "");

                KeyBlob returnedKey = renewedHostKey.ap();
                KeyBlob serverKey = serverHostKey.ap();
                bool matches = false;

                if ((returnedKey != null) && (serverKey != null))
                {
                    matches = returnedKey.Equals(serverKey);
                }

                if (!matches)
                {
                    throw new ServerException(1030, "Server's host key was different during key renegotiation.");
                }

                LogMessage("Verified server's host key matched original.");
            }

            // f is stored before ComputeExchangeHash runs below.
            SendKeyExchangeReply(new BigInteger(1, packet.m())); //f

            // signature
            byte[] signature = packet.m();

            ComputeExchangeHash();

            // The signature is checked with serverHostKey. On both paths that key equals the one
            // just received, so the exchange hash is tied to the accepted key. A failed check
            // throws 1031.
            bool da = VerifySignatureWithKey(this.serverHostKey, HostKeyAlgorithm, signature, GetExchangeHash());

            if (!da)
            {
                throw new ServerException(1031, "Cannot verify server host key.");
            }

            LogMessage("Diffie-Hellman key exchange complete. Calculating key sets.");

            DeriveKeys();

            // When encryption is not yet active, the client's new-keys message is sent from here.
            // Otherwise this method sends nothing more.
            if (!EncryptionActive)
            {
                OnKeysReady();
            }
        }

        protected internal override void OnKeysReady()
        {
            LogMessage("Sending new key packet to server. Setting client keys.");

            // The message is sent before SetupEncryption, so it goes out under the settings in
            // force before the switch. Only after that do the client-side keys apply to outgoing
            // packets.
            EncryptAndSendPacket(SshTransport.CreateMessage(21), true);
            SetupEncryption(ClientEncryptionAlgorithm, InitialIvClient, EncryptionKeyClient, ClientMacAlgorithm, IntegrityKeyClient, CompressionClient);
        }

        protected internal override void OnNewKeysReceived()
        {
            LogMessage("Received new key packet from server. Setting server keys.");

            // Applies the server-side keys to incoming packets. This is the inbound counterpart of
            // OnKeysReady.
            SetupDecryption(EncryptionServer, InitialIvServer, EncryptionKeyServer, MacServer, IntegrityKeyServer, CompressionServer);
        }

        /// <summary>
        /// Authenticates the user credentials that were set on this object
        /// for the requested service.
        /// </summary>
        protected internal void StringToText(string service)
        {
            // The ssh-userauth service is requested before any authentication message is built.
            RequestService("ssh-userauth");

            LogMessage("Authenticating user for service \"" + service + "\".");

            ByteWriter request = SshTransport.CreateMessage(50);
            request.a(userName, ByteUtilities.awm);
            request.a(service, ByteUtilities.awo);

            ByteWriter reply;

            string availableMethods = "";

            // attempted holds one flag per method: index 3 public key, 5 gssapi-with-mic, 2
            // password, 4 keyboard-interactive. A flag is set only when doNotRepeatAuthMethods is
            // true. Otherwise the same method stays eligible after a partial success.
            bool[] attempted = { true, false, false, false, false, false, false };
            bool successful = false;
            string method;

            // With not recommended "none" method, the server will simply
            // return a list of supported methods.
            if (useNoneAuth)
            {
                request.a("none", ByteUtilities.awo);
            }
            else
            {
                // Without "none", an empty method name and a false flag are sent. The reply is
                // read the same way in both cases.
                request.b("");
                request.a(false);
            }

            LogMessage("Requesting user's authentication mechanism list from SSH host.");

            // Only success (52) or failure (51) ends the wait. On failure, the first field read is
            // the comma-separated list of offered methods. On success, the loop below never runs.
            reply = SendAndWaitForReply(request, new byte[] { 52, 51 });

            if (SshTransport.ReadMessageType(reply) != 52)
            {
                availableMethods = reply.a();
            }

            // Continue until we get success.
            while (SshTransport.ReadMessageType(reply) != 52)
            {
                // Offered names are matched exactly, with Array.IndexOf, against the entries
                // ByteUtilities.e returns for the list.
                string[] methods = ByteUtilities.e(availableMethods, ",");

                // Label used in log and error text. The custom branch leaves it as "Anonymous".
                method = "Anonymous";

                request = SshTransport.CreateMessage(50);
                request.a(userName, ByteUtilities.awm);
                request.a(service, ByteUtilities.awo);

                // Each reply's bytes are turned into text by EncodeToString and handed to
                // ShowAlgorithms, whose listener may replace results[0]. That answer is decoded
                // and sent in a new packet, and the exchange repeats until a success or failure
                // reply arrives.
                if (GetAuthMode() == 6)
                {
                    LogMessage("Attempting custom authentication.");

                    do
                    {
                        string[] results = { EncodeToString(reply.e()) };

                        ShowAlgorithms(results);

                        request = new ByteWriter();
                        request.h(0);
                        request.n(0);
                        request.b(DecodeString(results[0]));

                        reply = SendAndWaitForReply(request, ConnectionBase.EmptyBytes);
                    }
                    while ((SshTransport.ReadMessageType(reply) != 52) && (SshTransport.ReadMessageType(reply) != 51));
                }
                else if ((System.Array.IndexOf(methods, "publickey") >= 0) && (GetKeySize() != 0) && !attempted[3])
                {
                    method = "Public key";
                    LogMessage("Attempting public key authentication.");

                    // The blob comes from GetHostKeyBlob, and GetKeySize picks the type name: 1
                    // selects AlgorithmNames.cj, any other non-zero value AlgorithmNames.ck.
                    byte[] publicKeyBlob = GetHostKeyBlob();

                    string keyTypeString = ConnectionBase.EmptyText;

                    if (GetKeySize() == 1)
                    {
                        keyTypeString = AlgorithmNames.cj;
                    }
                    else
                    {
                        keyTypeString = AlgorithmNames.ck;
                    }

                    request.a("publickey", ByteUtilities.awo);
                    // The false flag marks this first request as unsigned. The signed request is
                    // built only when the reply is 60.
                    request.a(false);

                    request.b(keyTypeString);
                    request.a(publicKeyBlob);

                    reply = SendAndWaitForReply(request, new byte[] { 60, 51 });

                    // If the key was accepted by the server then it is okay to send the
                    // request with signature.
                    if (SshTransport.ReadMessageType(reply) == 60)
                    {
                        request = SshTransport.CreateMessage(50);

                        request.a(userName, ByteUtilities.awm);
                        request.a(service, ByteUtilities.awo);
                        request.a("publickey", ByteUtilities.awo);
                        request.a(true);

                        request.b(keyTypeString);
                        request.a(publicKeyBlob);

                        // Generates the signature.
                        ByteWriter signedData = new ByteWriter();

                        // The signed data is the initial exchange hash followed by request.l(5)
                        // taken from the request built so far, so every field must already be
                        // written. SignData then adds the signature to the request itself.
                        signedData.a(GetInitialExchangeHash());
                        signedData.b(request.l(5));

                        SignData(request, signedData.e());

                        reply = SendAndWaitForReply(request, new byte[] { 52, 51 });
                    }

                    // Some servers are known to allow a single attempt for this.
                    if (doNotRepeatAuthMethods)
                    {
                        attempted[3] = true;
                    }
                }
                else if ((System.Array.IndexOf(methods, "gssapi-with-mic") >= 0) && (GetAuthMode() == 5) && !attempted[5])
                {
                    method = "GSS-API with MIC";
                    LogMessage("Attempting GSS-API with MIC authentication.");

                    request.a("gssapi-with-mic", ByteUtilities.awo);

                    // Authenticate with the GSS-API mechanism in order of preference.
                    GssapiContext myGSSAPI = new GssapiContext();

                    try
                    {
                        // The stored mechanism value is turned into names by AlgorithmNames.b. The
                        // count is written first, then each name as a BER-encoded OID in list
                        // order.
                        string[] mechs = AlgorithmNames.b(GetGssapiMechanisms());

                        request.h(mechs.Length);

                        for (int i = 0; i < mechs.Length; i++)
                        {
                            BerStream mechanismOid = new BerStream();
                            mechanismOid.WriteOid(mechs[i]);
                            request.a(mechanismOid.GetEncodedBytes());
                        }

                        reply = SendAndWaitForReply(request, new byte[] { 60, 51 });

                        if (SshTransport.ReadMessageType(reply) == 60)
                        {
                            // The server retains the right to choose any mechanism in the
                            // response regardless of the user's preference order.
                            myGSSAPI.b(AlgorithmNames.a(reply.m()));

                            // usingKerberos decides whether the realm lookup, the user@realm name
                            // and the default service principal apply.
                            bool usingKerberos = myGSSAPI.f();

                            string kerberosRealm = this.kerberosRealm;

                            // A non-empty password switches to explicit credentials for the user
                            // name. When Kerberos is used, "@" and the realm are appended.
                            bool useUPN = ((GetPassword() != null) && (GetPassword().Length > 0));

                            // See if we need to lookup the kerberos realm. It is only needed for kerberos mechanisms.
                            if (usingKerberos && ((kerberosRealm == null) || (kerberosRealm.Length == 0)) && ((GetKerberosSpn() == null) || (GetKerberosSpn().Length == 0) || useUPN))
                            {
                                LogMessage("Looking up default Kerberos Realm.");
                                kerberosRealm = myGSSAPI.a((string)null);
                            }

                            if ((kerberosRealm != null) && (kerberosRealm.Length > 0))
                            {
                                LogMessage("Using Kerberos Realm '" + kerberosRealm + "'.");
                            }

                            if (useUPN)
                            {
                                myGSSAPI.a((GetUserName() + (usingKerberos ? "@" + kerberosRealm : "")), null, GetPassword());
                            }

                            string servicePrincipalName = GetKerberosSpn();

                            if ((usingKerberos) && ((servicePrincipalName == null) || (servicePrincipalName.Length == 0)))
                            {
                                // Default Kerberos service principal: "host/", the session id
                                // text, "@", then the realm. For example, id text "srv" and realm
                                // "EXAMPLE" give "host/srv@EXAMPLE".
                                servicePrincipalName = "host/" + GetSessionIdText() + "@" + kerberosRealm;
                            }

                            if (usingKerberos)
                            {
                                LogMessage("Acquiring client Kerberos credentials with service principal '" + servicePrincipalName + "'.");
                            }

                            myGSSAPI.a(servicePrincipalName, false);

                            byte[] serverToken = null;
                            byte[] clientToken = null;

                            bool keepProcessing = true;

                            // Each round passes the last server token (null at first) and receives
                            // a client token. While the context asks to continue, the token is
                            // sent and the reply must be another token (61). Any other reply is
                            // logged and ends the loop.
                            while (keepProcessing)
                            {
                                LogMessage("Calling InitializeSecurityContext." + (serverToken != null ? " Server Token has " + serverToken.Length + " bytes." : ""));
                                keepProcessing = myGSSAPI.a(servicePrincipalName, kerberosDelegation, false, serverToken, out clientToken);

                                if (keepProcessing)
                                {
                                    request = SshTransport.CreateMessage(61);
                                    request.a(clientToken);

                                    reply = SendAndWaitForReply(request, new byte[] { 61, 51 });

                                    if (SshTransport.ReadMessageType(reply) != 61)
                                    {
                                        LogMessage("GSSAPI-WITH-MIC authentication failed - invalid server response");
                                        break;
                                    }

                                    serverToken = reply.m();

                                }
                            }

                            // A token left by the last round is still sent, without waiting for a
                            // reply.
                            if ((clientToken != null) && clientToken.Length > 0)
                            {
                                // Send it to the server.
                                request = SshTransport.CreateMessage(61);
                                request.a(clientToken);
                                SendPacket(request);
                            }

                            LogMessage("Authenticating with username '" + myGSSAPI.d() + "'.");

                            // The MIC covers, in this order, the initial exchange hash, the byte
                            // 50, the user name, the service and the method name.
                            ByteWriter resultPacket = new ByteWriter();
                            resultPacket.a(GetInitialExchangeHash());
                            resultPacket.a((byte)50);
                            resultPacket.a(userName, ByteUtilities.awm);
                            resultPacket.a(service, ByteUtilities.awo);
                            resultPacket.b("gssapi-with-mic");

                            LogMessage("Signing GSSAPI MIC packet.");

                            byte[] mic = myGSSAPI.a(resultPacket.e());

                            request = SshTransport.CreateMessage(66);
                            request.a(mic);

                            // Besides success and failure, the wait also accepts 64, which
                            // DispatchMessage reports through Report.
                            reply = SendAndWaitForReply(request, new byte[] { 52, 51, 64 });
                        }
                    }
                    finally
                    {
                        // myGSSAPI.g() runs whether the exchange completes or throws.
                        myGSSAPI.g();
                    }

                    // Some servers are known to allow a single attempt for this.
                    if (doNotRepeatAuthMethods)
                    {
                        attempted[5] = true;
                    }
                }
                else if ((System.Array.IndexOf(methods, "password") >= 0) && (password != null) && (password.Length > 0) && !attempted[2])
                {
                    method = "Password";
                    LogMessage("Attempting password authentication.");

                    request.a("password", ByteUtilities.awo);
                    request.a(false);
                    request.a(password, ByteUtilities.awm);

                    // A 60 reply is handled as a request to change the password.
                    reply = SendAndWaitForReply(request, new byte[] { 52, 51, 60 });

                    if (SshTransport.ReadMessageType(reply) == 60)
                    {
                        LogMessage("SSHHost has requested that the user change their password.");

                        string[] results = { "" };
                        // The listener supplies the new password in results[0]. A null answer is
                        // sent as an empty string.
                        PromptKeyboardInteractive("", "Please enter a new password.", "New password: ", results, true);

                        if (results[0] == null)
                        {
                            results[0] = "";
                        }

                        LogMessage("Requesting new user password.");

                        request = SshTransport.CreateMessage(50);
                        request.a(userName, ByteUtilities.awm);
                        request.a(service, ByteUtilities.awo);
                        request.a("password", ByteUtilities.awo);
                        request.a(true);
                        request.a(password, ByteUtilities.awm);
                        // The flag is true here, and both the current and the new password follow.
                        request.a(results[0], ByteUtilities.awm);

                        reply = SendAndWaitForReply(request, new byte[] { 52, 51 });

                        // Unless the server replies with failure, the new password replaces the
                        // stored one, so later authentications on this object use it.
                        if (SshTransport.ReadMessageType(reply) != 51)
                        {
                            password = results[0];
                        }
                    }

                    // Some servers are known to allow a single attempt for this.
                    if (doNotRepeatAuthMethods)
                    {
                        attempted[2] = true;
                    }
                }
                else if ((System.Array.IndexOf(methods, "keyboard-interactive") >= 0) && !attempted[4])
                {
                    method = "Keyboard-Interactive";
                    LogMessage("Attempting keyboard-interactive authentication.");

                    // Two empty strings follow the method name. Prompt rounds below continue while
                    // the reply is 60.
                    request.a("keyboard-interactive", ByteUtilities.awo);
                    request.b("");
                    request.b("");

                    reply = SendAndWaitForReply(request, new byte[] { 52, 60, 51 });

                    while ((SshTransport.ReadMessageType(reply) == 60))
                    {
                        // Each round reads the name, the instruction, one skipped string and the
                        // prompt count n. The response starts with n, followed by one answer per
                        // prompt in the same order.
                        string name = reply.a();
                        string instruction = reply.a();
                        reply.a();
                        int n = reply.b();

                        string[] results = { "" };

                        request = SshTransport.CreateMessage(61);
                        request.h(n);

                        // With n equal to 0 the listener is still called, but its answer is not
                        // written, so the response holds only the count.
                        if (n == 0)
                        {
                            // Prompt once even when the server sends no prompts.
                            PromptKeyboardInteractive(name, instruction, "", results, false);
                        }
                        else
                        {
                            for (int i = 0; i < n; i++)
                            {
                                string prompt = reply.a();
                                // echo is handed to the listener, which decides how the prompt's
                                // input is shown.
                                bool echo = reply.g();

                                PromptKeyboardInteractive(name, instruction, prompt, results, echo);

                                if (results[0] == null)
                                {
                                    results[0] = "";
                                }

                                request.b(results[0]);
                            }
                        }

                        reply = SendAndWaitForReply(request, new byte[] { 52, 60, 51 });
                    }

                    // Some servers are known to allow a single attempt for this.
                    if (doNotRepeatAuthMethods)
                    {
                        attempted[4] = true;
                    }
                }
                else
                {
                    string buffer1 = "Cannot authenticate with provided credentials. The following authentication methods are available for this user: " + availableMethods + ".";
                    throw new ServerException(1032, buffer1);
                }

                // A failure reply refreshes the offered list and reads the partial-success flag.
                // False ends authentication with code 1032, naming the method just tried. True
                // continues the loop with the new list.
                if (SshTransport.ReadMessageType(reply) == 51)
                {
                    availableMethods = reply.a();
                    successful = reply.g();

                    if (!successful)
                    {
                        string buffer1 = method + " authentication failed. The following authentication methods are available for this user: " + availableMethods + ".";
                        throw new ServerException(1032, buffer1);
                    }
                }

                LogMessage(method + " authentication succeeded.");
            }

            LogMessage("Successfully authenticated user for service \"" + service + "\".");
        }

        protected internal void OpenTerminal(SshChannel channel, string termtype, int widthCols, int heightRows, bool usePixelSize, string terminalModes)
        {
            int n = channel.GetLocalId();

            LogMessage("Attempting to open " + termtype + " terminal for channel [" + n + "].");

            // Sends a "pty-req" request with want-reply set, the terminal type, four size fields
            // and the modes string. With usePixelSize the sizes go into the pixel fields and the
            // character fields are 0. For example, 800 by 600 sends 0, 0, 800, 600, while false
            // with 80 by 24 sends 80, 24, 0, 0.
            ByteWriter buffer = SshTransport.CreateMessage(98);
            buffer.h(channel.GetRemoteId());
            buffer.b("pty-req");
            buffer.a(true);
            buffer.b(termtype);
            buffer.h(usePixelSize ? 0 : widthCols);
            buffer.h(usePixelSize ? 0 : heightRows);
            buffer.h(usePixelSize ? widthCols : 0);
            buffer.h(usePixelSize ? heightRows : 0);
            buffer.b(terminalModes);

            ByteWriter response = SendAndWaitForReply(buffer, new byte[] { 99, 100 });

            // A 100 reply is handled as refusal and becomes code 1033. A 99 reply continues to the
            // success log.
            if (SshTransport.ReadMessageType(response) == 100)
            {
                string message = "Could not open " + termtype + " terminal for channel [" + n + "].";
                throw new ServerException(1033, message);
            }

            LogMessage("Successfully opened " + termtype + " terminal for channel [" + n + "].");
        }

        protected internal void StartSubsystem(SshChannel channel, string serviceType, string subSystem)
        {
            string ext = "";
            // ext is only the text used in logs and errors. serviceType "subsystem" with subSystem
            // "x" gives "x subsystem", while a type such as "shell" stays as it is.
            if ((ByteUtilities.d(serviceType, "subsystem") && (subSystem != null)) && (subSystem.Length > 0))
            {
                ext = ext + subSystem + " ";
            }

            ext = ext + serviceType;

            int n = channel.GetLocalId();

            LogMessage("Attempting to start service \"" + ext + "\" on channel [" + n + "].");

            ByteWriter buffer = SshTransport.CreateMessage(98);
            buffer.h(channel.GetRemoteId());
            buffer.b(serviceType);
            buffer.a(true);
            // subSystem is appended for any serviceType when it is non-empty, not only for
            // "subsystem".
            if ((subSystem != null) && (subSystem.Length > 0))
            {
                buffer.b(subSystem);
            }

            ByteWriter response = SendAndWaitForReply(buffer, new byte[] { 99, 100 });

            if (SshTransport.ReadMessageType(response) == 100)
            {
                string message = "Channel request failed: could not start \"" + ext + "\".";
                throw new ServerException(1033, message);
            }

            LogMessage("Successfully started service \"" + ext + "\" on channel [" + n + "].");
        }

        protected internal override bool DispatchMessage(ByteWriter packet)
        {
            // While kexState is not 4, every packet goes to HandleKeyExchangeMessage, which passes
            // types it does not handle back to base.DispatchMessage.
            if (kexState != 4)
            {
                return HandleKeyExchangeMessage(packet);
            }

            switch (SshTransport.ReadMessageType(packet))
            {
                // Banner text is only logged.
                case 53:
                    LogMessage("Userauth banner: " + packet.a(ByteUtilities.awm));
                    break;
                case 64:
                    {
                        // Two values read with packet.b() and a text field are formatted as "(x.y)
                        // text" and reported with code 1032.
                        string message = "(" + packet.b() + "." + packet.b() + ") " + packet.a(ByteUtilities.awm);
                        Report(1032, message);
                    }
                    break;
                default:
                    return base.DispatchMessage(packet);
            }

            return true;
        }

        private bool HandleKeyExchangeMessage(ByteWriter packet)
        {
            // This test must match the one in ProcessKexInit. Group exchange takes two steps, 31
            // at kexState 1 then 33 at kexState 2, each advancing the state. Plain Diffie-Hellman
            // takes 31 at kexState 1 straight to 3. A message arriving in the wrong state throws
            // code 13003.
            if (AlgorithmNames.f(KeyExchangeAlgorithm))
            {
                switch (SshTransport.ReadMessageType(packet))
                {
                    case 31:
                        if (kexState != 1)
                        {
                            string message2 = "Received unexpected message SSH_MSG_KEX_DH_GEX_GROUP from server.";
                            throw new ServerException(13003, message2);
                        }
                        HandleDhGroupReply(packet);
                        kexState = 2;
                        break;
                    case 33:
                        if (kexState != 2)
                        {
                            string message2 = "Received unexpected message SSH_MSG_KEX_DH_GEX_REPLY from server.";
                            throw new ServerException(13003, message2);
                        }
                        HandleDhReply(packet);
                        kexState = 3;
                        break;
                    default:
                        return base.DispatchMessage(packet);
                }
            }
            else
            {
                switch (SshTransport.ReadMessageType(packet))
                {
                    case 31:
                        if (kexState != 1)
                        {
                            string message = "Received unexpected message SSH_MSG_KEXDH_REPLY from server.";
                            throw new ServerException(13003, message);
                        }
                        HandleDhReply(packet);
                        kexState = 3;
                        break;
                    default:
                        return base.DispatchMessage(packet);
                }
            }
            return true;
        }

        public override void FireStatus(int code, string description)
        {
            // These notifications are forwarded only when an IClientEvents listener is attached.
            // Otherwise they are dropped.
            if (clientEvents != null)
            {
                clientEvents.a(code, description);
            }
        }

        public override void FireLog(string message, int level, string logType, string extra)
        {
            if (clientEvents != null)
            {
                clientEvents.a(message, level, logType);
            }
        }

        public override void FireDisconnect(int code, string description)
        {
            if (clientEvents != null)
            {
                clientEvents.b(code, description);
            }

            // After the listener is notified, the entries are removed from the table returned by
            // GetChannelTable.
            Hashtable channels = GetChannelTable();

            IEnumerator enumerator = PlatformUtil.GetDictionaryEnumerator(channels);

            while (enumerator.MoveNext())
            {
                string channelId = (string)enumerator.Current;
                channels.Remove(channelId);
            }
        }

        public override void Report(int code, string description)
        {
            if (clientEvents != null)
            {
                // DispatchMessage also uses this to pass on server error text with code 1032.
                clientEvents.c(code, description);
            }
        }

        protected internal override void OnChannelOpened(SshChannel channel)
        {
            if (clientEvents != null)
            {
                // Open, close and end-of-data events name the channel by its local id text, the
                // same form RunCommand returns. Data and request events use GetDescription
                // instead.
                clientEvents.b("" + channel.GetLocalId());
            }
        }

        protected internal override void OnChannelClosed(SshChannel channel)
        {
            if (clientEvents != null)
            {
                clientEvents.a("" + channel.GetLocalId());
            }
        }

        protected internal override void OnChannelEndOfData(SshChannel channel)
        {
            if (clientEvents != null)
            {
                clientEvents.c("" + channel.GetLocalId());
            }
        }

        protected internal override void OnChannelData(SshChannel channel, ByteWriter data)
        {
            if (clientEvents != null)
            {
                clientEvents.a(channel.GetDescription(), data.m());
            }
        }

        protected internal override void OnChannelRequest(SshChannel channel, string requestType, ByteWriter data, bool[] accepted)
        {
            if (clientEvents != null)
            {
                // The accepted array is passed through, so the listener can set the answer to the
                // server's request.
                clientEvents.a(channel.GetDescription(), requestType, data.e(), accepted);
            }
        }

        protected internal override void OnChannelRequestReply(SshChannel channel, string requestType, ByteWriter data)
        {
            if (clientEvents != null)
            {
                clientEvents.a(channel.GetDescription(), requestType, data.e());
            }
        }

        protected internal virtual void ShowAlgorithms(string[] values)
        {
            // Used by the custom authentication loop. Without a sink, results[0] keeps the encoded
            // reply, which is then decoded and sent back.
            if (logSink != null)
            {
                logSink.a(values);
            }
        }

        protected internal virtual void PromptHostKeyFingerprint(byte[] hostKey, string fingerprint, string hostKeyAlgorithm, bool[] accepted)
        {
            // Without a sink, accepted[0] stays as HandleDhReply computed it from the settings.
            if (logSink != null)
            {
                logSink.a(hostKey, fingerprint, hostKeyAlgorithm, accepted);
            }
        }

        protected internal override void LogMessage(string message)
        {
            if (logSink != null)
            {
                // All progress messages in this class pass through here. Without a sink they are
                // dropped.
                logSink.d(message);
            }
        }

        protected internal virtual void PromptKeyboardInteractive(string name, string instruction, string prompt, string[] results, bool echo)
        {
            // Without a sink, results[0] is left as the caller set it before the call.
            if (logSink != null)
            {
                logSink.a(name, instruction, prompt, results, echo);
            }
        }
    }
}

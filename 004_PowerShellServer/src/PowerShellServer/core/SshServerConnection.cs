/*
 * Runs the server side of an SSH connection on top of SshTransport. It answers the client's
 * Diffie-Hellman key exchange in either the fixed-group or the group-exchange form, authenticates
 * the user, and then serves service requests, channel opens, global requests and channel data.
 * DispatchMessage sends every packet to HandleKeyExchangeMessage until kexState reaches 4, and
 * that handler moves the state from 1 to 2 to 3. ResetSession drives the handshake and runs
 * AuthenticateUser under SyncRoot before PopMasterThread. Decisions and log lines go to the owning
 * SshServerSession, tagged with connectionId; its answers come back through one-element bool
 * arrays.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using PowerShellServer.core;

namespace PowerShellServer.core {
    /// <summary>
    /// Connection object used for an SSH connection.
    /// </summary>
    internal class SshServerConnection : SshTransport, ICloneable {

        public const int StateIdle = 0;
        public const int StateGroupRequested = 1;
        public const int StateKeyInitDone = 2;

        /// <summary>
        /// Stays null unless the owner passed to the constructor is an SshServerSession. Every
        /// member that forwards to the session depends on it being set.
        /// </summary>
        private SshServerSession session = null;
        /// <summary>
        /// Identifies this connection in every session callback. It is also the prefix of channel
        /// descriptions built in HandleChannelOpen.
        /// </summary>
        protected internal string connectionId = null;
        /// <summary>
        /// Number of failed authentication rounds before AuthenticateUser disconnects. A value of
        /// zero or less removes the limit.
        /// </summary>
        private int maxAuthAttempts = 3;
        /// <summary>
        /// Passed to AlgorithmNames.a when AuthenticateGssapi picks a mechanism. It is set through
        /// IntToText.
        /// </summary>
        private int authMode = 0;
        /// <summary>
        /// Service principal name used by AuthenticateGssapi only when context.f() is true. It is
        /// set through StringToText.
        /// </summary>
        private string kerberosSpn = ConnectionBase.EmptyText;

        internal SshServerConnection(object owner, Socket socket, string id) : base(owner, socket, (object)id) {
            if (owner is SshServerSession) {
                session = (SshServerSession)owner;
            }
            connectionId = id;
        }

        public string GetConnectionId() {
            return connectionId;
        }

        public string GetSessionIdentifier() {
            return GetLocalHost();
        }

        public int GetAuthMode() {
            return authMode;
        }

        /// <summary>
        /// Despite its name, this only stores value into authMode.
        /// </summary>
        public void IntToText(int value) {
            authMode = value;
        }

        public string GetKerberosSpn() {
            return kerberosSpn;
        }

        /// <summary>
        /// Despite its name, this only stores value into kerberosSpn.
        /// </summary>
        public void StringToText(string value) {
            kerberosSpn = value;
        }

        public override void SetElapsed(int value) {
            // Rejects zero and negative values with error 202 before the base class stores them.
            if (value <= 0) {
                throw new ServerException(202, "Timeout must be a positive value.");
            }
            base.SetElapsed(value);
        }

        /// <summary>
        /// Performs the handshake and authentication for a new connection. On any failure it logs
        /// the message and calls ConnectInternal(false, false), swallowing a ServerException from
        /// that cleanup, so the method itself does not throw.
        /// </summary>
        protected internal override void ResetSession() {
            try {
                SetOpen(true);
                base.ResetSession();
                // AuthenticateUser runs under SyncRoot, the same lock SendChannelData takes for
                // each packet.
                lock (SyncRoot) {
                    AuthenticateUser();
                }
                PopMasterThread();
            } catch (Exception ex) {
                LogMessage("SSH handshake failed: " + ServerException.GetMessage(ex));
                try {
                    ConnectInternal(false, false);
                } catch (ServerException) {
                }
            }
        }

        public override void SendKeyExchangeValue(BigInteger value) {
            DhPublicF = value;
        }

        public override void SendKeyExchangeReply(BigInteger value) {
            DhPublicE = value;
        }

        public override void ResetExchangeHash() {
            // Derives the shared secret from the client value DhPublicE, the private value and the
            // group prime. It needs HandleDhInit to have stored DhPublicE first.
            DhSharedSecret = DhPublicE.b(DhPrivateValue, DhGroupPrime);
        }

        public override void SendVersionString(string value) {
            ServerIdentity = value;
        }

        public override void ReceiveVersionString(string value) {
            ClientIdentity = value;
        }

        public override void SendKexInit(byte[] value) {
            ServerKexInit = value;
        }

        public override void ReceiveKexInit(byte[] value) {
            ClientKexInit = value;
        }

        public string GetUserName() {
            return session.GetSessionLabel();
        }

        public ObjectList GetKeyboardPrompts() {
            return session.GetStateStore();
        }

        /// <summary>
        /// The server list is passed first to FindCommonAlgorithm, the reverse of this method's
        /// parameter order.
        /// </summary>
        protected internal override string SelectAlgorithm(string[] clientList, string[] serverList) {
            return FindCommonAlgorithm(serverList, clientList);
        }

        /// <summary>
        /// After the base class negotiates algorithms, a group is set up here only when
        /// AlgorithmNames.f rejects the chosen key exchange. Otherwise the group waits for
        /// HandleDhGroupRequest.
        /// </summary>
        protected internal override void ProcessKexInit(ByteWriter packet) {
            base.ProcessKexInit(packet);
            if (!AlgorithmNames.f(KeyExchangeAlgorithm)) {
                InitializeDhGroup();
            }
        }

        /// <summary>
        /// The first field read goes to PreferredGroupBits, the second to MinGroupBits and the
        /// third to MaxGroupBits. In the old form only one field is read, into MinGroupBits, and
        /// the preferred and maximum are fixed at 1024 and 8192.
        /// </summary>
        protected internal void HandleDhGroupRequest(ByteWriter packet, bool oldRequest) {
            FixedGroup = oldRequest;
            PreferredGroupBits = oldRequest ? 1024 : packet.b();
            MinGroupBits = packet.b();
            MaxGroupBits = oldRequest ? 8192 : packet.b();
            LogMessage("Received Diffie-Hellman group exchange request (" + PreferredGroupBits + "<" + MinGroupBits + "<" + MaxGroupBits + ").");

            // The index is the first cv entry at or above MinGroupBits. If no entry qualifies, a
            // minimum of 1024 or more picks the last entry and anything smaller picks the first.
            int index = -1;
            for (int i = 0; i < AlgorithmNames.cv.Length; i++) {
                if (AlgorithmNames.cv[i] >= MinGroupBits) {
                    index = i;
                    break;
                }
            }
            if (index < 0) {
                index = MinGroupBits >= 1024 ? AlgorithmNames.cv.Length - 1 : 0;
            }

            // The prime is parsed from hexadecimal text and the generator is fixed at 2. The
            // reply, message type 31, carries both values and is sent encrypted.
            DhGroupPrime = new BigInteger(AlgorithmNames.cw[index], 16);
            DhGenerator = new BigInteger("2", 10);
            int bits = DhGroupPrime.k();
            SetDhGroup(DhGroupPrime.k());
            LogMessage("Sending Diffie-Hellman group exchange init message. Server selected safe prime with order of " + bits + " bits.");
            ByteWriter reply = CreateMessage(31);
            reply.a(DhGroupPrime.q());
            reply.a(DhGenerator.q());
            EncryptAndSendPacket(reply, true);
        }

        /// <summary>
        /// Uses SHA-256 for the exchange hash when the algorithm equals AlgorithmNames.b2 and SHA-1
        /// otherwise. The private value is built from bits / 8 bytes, so a 2048-bit prime gives
        /// 256. Crypto failures are rethrown as ServerException 1006.
        /// </summary>
        protected internal void SetDhGroup(int bits) {
            try {
                if (KeyExchangeAlgorithm.Equals(AlgorithmNames.b2)) {
                    ExchangeHashAlgorithm = CryptoHelper.c("SHA256");
                } else {
                    ExchangeHashAlgorithm = CryptoHelper.c("SHA1");
                }
                SetDhPrivateValue(new BigInteger(CryptoHelper.a(bits / 8)));
            } catch (CryptographicException ex) {
                throw new ServerException(1006, "Cannot set diffie-hellman group: " + ServerException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Completes the exchange from the client's init packet. It stores the client value as a
        /// positive integer, computes the exchange hash, and replies with the host key, the server
        /// value and a signature over that hash. It then derives keys and, if encryption is not yet
        /// active, sends NEWKEYS through OnKeysReady.
        /// </summary>
        protected internal void HandleDhInit(ByteWriter packet) {
            byte[] hostKey = GetHostKeyBlob();
            byte replyType = 31;
            SetSessionId(hostKey);
            SendKeyExchangeReply(new BigInteger(1, packet.m()));
            ComputeExchangeHash();
            try {
                // When AlgorithmNames.f accepts the algorithm, the reply is type 33 instead of 31.
                if (AlgorithmNames.f(KeyExchangeAlgorithm)) {
                    replyType = 33;
                }
                ByteWriter reply = CreateMessage(replyType);
                reply.a(hostKey);
                reply.a(GetExchangeValue2().q());
                SignData(reply, GetExchangeHash());
                LogMessage("Sending Diffie-Hellman key exchange reply.");
                EncryptAndSendPacket(reply, true);
                LogMessage("Diffie-Hellman key exchange complete.");
                DeriveKeys();
                if (!EncryptionActive) {
                    OnKeysReady();
                }
            } catch (Exception ex) {
                throw new ServerException(1000, "Diffie-Hellman key exchange failed: " + ServerException.GetMessage(ex));
            }
        }

        protected internal override void OnNewKeysReceived() {
            LogMessage("Received new key packet from client. Setting client keys.");
            // Switches incoming packets to the client-to-server algorithms and keys once the
            // client's NEWKEYS arrives.
            SetupDecryption(ClientEncryptionAlgorithm, InitialIvClient, EncryptionKeyClient, ClientMacAlgorithm, IntegrityKeyClient, CompressionClient);
        }

        protected internal override void OnKeysReady() {
            LogMessage("Sending new key packet to client. Setting server keys.");
            // NEWKEYS is sent before SetupEncryption. Swapping the two would encrypt that message
            // with keys the client does not yet use.
            EncryptAndSendPacket(CreateMessage(21), true);
            SetupEncryption(EncryptionServer, InitialIvServer, EncryptionKeyServer, MacServer, IntegrityKeyServer, CompressionServer);
        }

        /// <summary>
        /// Allocates a server-side channel. The search starts at LastChannelId and steps through
        /// ids modulo 100, so with 99 taken the next try is 0. If every id 0 to 99 is taken, the
        /// search returns to its start and throws error 1020. The stored description is the bare
        /// id, without the connectionId prefix.
        /// </summary>
        public override SshChannel CreateChannel(string type) {
            int id = LastChannelId;
            while (PlatformUtil.GetDictionaryValue(Channels, "" + id) != null) {
                id = (id + 1) % 100;
                if (id == LastChannelId) {
                    throw new ServerException(1020, "No channels available.");
                }
            }
            LastChannelId = id;
            LogMessage("Attempting to open \"" + type + "\" channel [" + id + "].");
            SshChannel channel = new SshChannel(this, type, "" + id);
            channel.SetLocalLimits(id, GetMaxWindowSize(), GetMaxPacketSize());
            PlatformUtil.SetDictionaryValue(Channels, "" + id, channel);
            return channel;
        }

        /// <summary>
        /// Handles a client channel open with the same id search as CreateChannel. LastChannelId
        /// advances even when the open is refused. The channel is stored under the bare id, but its
        /// description is connectionId plus "." plus id.
        /// </summary>
        private void HandleChannelOpen(ByteWriter packet) {
            int id = LastChannelId;
            while (PlatformUtil.GetDictionaryValue(Channels, "" + id) != null) {
                id = (id + 1) % 100;
                if (id == LastChannelId) {
                    throw new ServerException(1020, "No channels available.");
                }
            }
            LastChannelId = id;
            string localId = "" + LastChannelId;
            string fullId = connectionId + "." + localId;
            string type = packet.a();
            int senderId = packet.b();
            long windowSize = packet.b();
            int maxPacket = packet.b();
            byte[] extra = packet.a(packet.i(), packet.c() - packet.i());
            bool[] accepted = new bool[1];
            // The session decides acceptance by setting accepted[0]. It receives the channel type
            // and the bytes that follow the fixed fields.
            session.NotifyChannelData(fullId, type, extra, accepted);

            ByteWriter reply;
            if (!accepted[0]) {
                // On refusal, sends open-failure message 92 with reason 2 and the text shown.
                reply = CreateMessage(92);
                reply.h(senderId);
                reply.h(2);
                reply.b("Connection denied by software.");
                reply.b("");
            } else {
                SshChannel channel = new SshChannel(this, type, fullId);
                // Local window and packet limits here are fixed at 1048576 and 16384, unlike
                // CreateChannel, which asks GetMaxWindowSize and GetMaxPacketSize.
                channel.SetLocalLimits(LastChannelId, 1048576, 16384);
                channel.SetRemoteLimits(senderId, windowSize, maxPacket);
                PlatformUtil.SetDictionaryValue(Channels, localId, channel);
                reply = CreateMessage(91);
                reply.h(channel.GetRemoteId());
                reply.h(channel.GetLocalId());
                reply.h(channel.GetLocalWindow());
                reply.h(channel.GetLocalMaxPacket());
                OnChannelOpened(channel);
            }
            SendPacket(reply);
        }

        private void HandleServiceRequest(ByteWriter packet) {
            string service = packet.a();
            bool[] accepted = new bool[1];
            // An accepted service gets message 6. A refused one ends the connection with
            // disconnect reason 7.
            session.NotifyRequestReply(connectionId, service, accepted);
            if (accepted[0]) {
                SendPacket(CreateMessage(6));
            } else {
                Disconnect(7, "Service \"" + service + "\" is not available.");
            }
        }

        /// <summary>
        /// Loops over userauth requests (type 50) until one is accepted, which sends message 52 and
        /// returns. Each rejected round sends a failure packet and counts toward maxAuthAttempts.
        /// With the default of 3, the third failed round disconnects and throws 1300.
        /// </summary>
        private void AuthenticateUser() {
            int attempts = 0;
            while (true) {
                ByteWriter request = WaitForMessageType(50);
                string user = request.a();
                string service = request.a();
                string method = request.a().ToLower();
                // The advertised method list is a single comma-joined string in methods[0]. The
                // array is handed to every notification, so the list split at the allowed check is
                // whatever methods[0] holds then.
                string[] methods = new string[] { "password,publickey" };
                bool[] accepted = new bool[1];

                // A "none" request is offered to the session with empty data. If it is refused, a
                // failure is sent and the next request replaces user, service and method before
                // any other method is checked.
                if (ByteUtilities.d(method, "none")) {
                    RequestAuthentication(user, service, method, "", accepted, methods);
                    if (!accepted[0]) {
                        SendAuthFailure(methods, false);
                        request = WaitForMessageType(50);
                        user = request.a();
                        service = request.a();
                        method = request.a();
                    }
                }

                if (!ByteUtilities.d(method, "none")) {
                    string[] allowed = ByteUtilities.e(methods[0], ",");
                    bool hasSignature = false;
                    if (Array.IndexOf(allowed, method) < 0) {
                        SendAuthFailure(methods, false);
                    } else if (ByteUtilities.d(method, "password")) {
                        hasSignature = request.g();
                        // Password attempts call session.NotifyPtyRequest directly, so an override
                        // of RequestAuthentication does not see them.
                        session.NotifyPtyRequest(connectionId, user, service, method, request.a(), accepted, methods);
                    } else if (ByteUtilities.d(method, "publickey")) {
                        hasSignature = request.g();
                        string algorithm = request.a();
                        byte[] keyBlob = request.m();
                        string keyText = ByteUtilities.f(ByteUtilities.a(keyBlob, "SSH2 PUBLIC KEY", 4));
                        RequestAuthentication(user, service, method, keyText, accepted, methods);
                        // The client is probing whether the key is acceptable. Message 60 echoes
                        // the algorithm and key, and the follow-up request counts only if user,
                        // service, method and key text match the probe.
                        if (accepted[0] && !hasSignature) {
                            string authorizedUser = user;
                            string authorizedService = service;
                            ByteWriter keyOk = CreateMessage(60);
                            keyOk.b(algorithm);
                            keyOk.a(keyBlob);
                            request = SendAndWaitForType(keyOk, 50);
                            user = request.a();
                            service = request.a();
                            method = request.a().ToLower();
                            hasSignature = request.g();
                            algorithm = request.a();
                            keyBlob = request.m();
                            accepted[0] = string.Equals(user, authorizedUser) && string.Equals(service, authorizedService) && ByteUtilities.d(method, "publickey")
                                && string.Equals(keyText, ByteUtilities.f(ByteUtilities.a(keyBlob, "SSH2 PUBLIC KEY", 4)));
                        }
                        // An accepted key still needs a signature. It is checked over the initial
                        // exchange hash followed by the request bytes taken before the signature
                        // field is read. A request without a signature fails.
                        if (accepted[0]) {
                            if (hasSignature) {
                                Certificate key = new Certificate(10, keyBlob, "", "*");
                                ByteWriter signed = new ByteWriter();
                                signed.a(GetInitialExchangeHash());
                                signed.b(request.a(0, request.i()));
                                byte[] signedData = signed.e();
                                byte[] signature = request.m();
                                accepted[0] = VerifySignatureWithKey(key, algorithm, signature, signedData);
                            } else {
                                accepted[0] = false;
                            }
                        }
                    } else if (ByteUtilities.d(method, "keyboard-interactive")) {
                        // Builds the info request: the GetUserName text goes in the second string,
                        // then a count and, for each prompt, its name and the IsEnabled flag.
                        ByteWriter info = CreateMessage(60);
                        info.a(ConnectionBase.EmptyText, ByteUtilities.awm);
                        info.a(GetUserName(), ByteUtilities.awm);
                        info.b(ConnectionBase.EmptyText);
                        ObjectList prompts = GetKeyboardPrompts();
                        info.h(prompts.CountItems());
                        for (int i = 0; i < prompts.CountItems(); i++) {
                            ClientInfo prompt = (ClientInfo)prompts.ItemAt(i);
                            info.a(prompt.GetName(), ByteUtilities.awm);
                            info.a(prompt.IsEnabled());
                        }
                        request = SendAndWaitForType(info, 61);
                        int responseCount = request.b();
                        // Each response is offered as "keyboard-interactive-1", "-2" and so on,
                        // stopping at the first refusal. With two responses both accepted, a final
                        // call with the plain method name and empty data decides.
                        for (int i = 0; i < responseCount; i++) {
                            string response = request.a(ByteUtilities.awm);
                            RequestAuthentication(user, service, "keyboard-interactive-" + (i + 1), response, accepted, methods);
                            if (!accepted[0]) {
                                break;
                            }
                        }
                        if (accepted[0]) {
                            RequestAuthentication(user, service, "keyboard-interactive", ConnectionBase.EmptyText, accepted, methods);
                        }
                    } else if (ByteUtilities.d(method, "gssapi-with-mic")) {
                        AuthenticateGssapi(user, service, request, accepted, methods);
                    }
                }

                if (accepted[0]) {
                    SendPacket(CreateMessage(52));
                    return;
                }

                SendAuthFailure(methods, false);
                if (maxAuthAttempts > 0 && ++attempts >= maxAuthAttempts) {
                    Disconnect(11, "The maximum number of authentication attempts has been reached.");
                    throw new ServerException(1300, "Could not authenticate client.");
                }
            }
        }

        /// <summary>
        /// Runs the GSSAPI exchange for one request and writes its verdict into accepted[0]. The
        /// mechanism comes from AlgorithmNames.a with authMode. The first reply names the mechanism
        /// OID, picked by context.f(), and kerberosSpn is used only on that same branch.
        /// </summary>
        private void AuthenticateGssapi(string user, string service, ByteWriter request, bool[] accepted, string[] methods) {
            string mechanism = AlgorithmNames.a(request, GetAuthMode());
            GssapiContext context = new GssapiContext();
            context.b(mechanism);
            LogMessage("Starting GSSAPI authentication for user " + user + " using " + mechanism + ".");

            ByteWriter reply = CreateMessage(60);
            string oid = context.f() ? AlgorithmNames.bx : AlgorithmNames.by;
            BerStream ber = new BerStream();
            ber.WriteOid(oid);
            reply.a(ber.GetEncodedBytes());
            string spn = context.f() ? GetKerberosSpn() : ConnectionBase.EmptyText;

            bool continueNeeded = true;
            // While context.a asks to continue, each server token is sent as the next
            // SendAndWaitForType. Once it stops, a non-empty final token is sent on its own.
            while (continueNeeded) {
                request = SendAndWaitForType(reply, 61);
                byte[] clientToken = request.m();
                byte[] serverToken = null;
                LogMessage("Calling AcceptSecurityContext. Client token has " + clientToken.Length + " bytes.");
                continueNeeded = context.a(spn, false, true, clientToken, out serverToken);
                if (serverToken != null && serverToken.Length != 0) {
                    reply = CreateMessage(61);
                    reply.a(serverToken);
                    if (!continueNeeded) {
                        SendPacket(reply);
                    }
                }
            }

            // The MIC covers the initial exchange hash, byte 50, the user, the service and the
            // method name. It is given to context.a with the client's MIC token before the user
            // name is replaced by context.d().
            request = WaitForMessageType(66);
            ByteWriter mic = new ByteWriter();
            mic.a(GetInitialExchangeHash());
            mic.a((byte)50);
            mic.a(user, ByteUtilities.awm);
            mic.a(service, ByteUtilities.awo);
            mic.b("gssapi-with-mic");
            LogMessage("Processing GSSAPI MIC packet.");
            context.a(mic.e(), request.m());
            user = context.d();
            LogMessage("GSSAPI authentication for user " + user + " was successful.");
            // The handle from context.e() is passed as hexadecimal text to RequestAuthentication.
            // It is handed back to context.a in finally, even if the notification throws.
            IntPtr userToken = context.e();
            try {
                string tokenText = userToken.ToInt64().ToString("X");
                RequestAuthentication(user, service, "gssapi-with-mic", tokenText, accepted, methods);
            } finally {
                context.a(userToken);
            }
        }

        /// <summary>
        /// Sends failure message 51 with methods[0] as the list and the partial-success flag.
        /// </summary>
        private void SendAuthFailure(string[] methods, bool partialSuccess) {
            ByteWriter packet = CreateMessage(51);
            packet.b(methods[0]);
            packet.a(partialSuccess);
            SendPacket(packet);
        }

        /// <summary>
        /// After the base class applies the window increase, data queued by SendChannelData is
        /// taken and sent under the channel lock.
        /// </summary>
        protected internal override void OnWindowAdjust(SshChannel channel, int bytes) {
            base.OnWindowAdjust(channel, bytes);
            lock (channel) {
                byte[] pending = channel.TakePendingData();
                SendChannelBytes(channel, pending);
            }
        }

        protected internal override bool DispatchMessage(ByteWriter packet) {
            // Until kexState is 4, every packet, including non-key-exchange ones, goes through
            // HandleKeyExchangeMessage.
            if (kexState != 4) {
                return HandleKeyExchangeMessage(packet);
            }
            switch (ReadMessageType(packet)) {
            case 5:
                HandleServiceRequest(packet);
                break;
            case 90:
                HandleChannelOpen(packet);
                break;
            case 80:
                HandleGlobalRequest(packet);
                break;
            default:
                return base.DispatchMessage(packet);
            }
            return true;
        }

        private bool HandleKeyExchangeMessage(ByteWriter packet) {
            // Group exchange: a request (type 30 old or 34) is valid only in state 1 and moves to
            // 2, and init (type 32) only in state 2 moves to 3. Otherwise type 30 is the init and
            // is valid only in state 1. Out-of-order messages throw 13003.
            if (AlgorithmNames.f(KeyExchangeAlgorithm)) {
                switch (ReadMessageType(packet)) {
                case 30:
                    if (kexState != 1) {
                        throw new ServerException(13003, "Received unexpected message SSH_MSG_KEX_DH_GEX_REQUEST_OLD from client.");
                    }
                    HandleDhGroupRequest(packet, true);
                    kexState = 2;
                    break;
                case 34:
                    if (kexState != 1) {
                        throw new ServerException(13003, "Received unexpected message SSH_MSG_KEX_DH_GEX_REQUEST from client.");
                    }
                    HandleDhGroupRequest(packet, false);
                    kexState = 2;
                    break;
                case 32:
                    if (kexState != 2) {
                        throw new ServerException(13003, "Received unexpected message SSH_MSG_KEX_DH_GEX_INIT from client.");
                    }
                    HandleDhInit(packet);
                    kexState = 3;
                    break;
                default:
                    return base.DispatchMessage(packet);
                }
            } else {
                if (ReadMessageType(packet) != 30) {
                    return base.DispatchMessage(packet);
                }
                if (kexState != 1) {
                    throw new ServerException(13003, "Received unexpected message SSH_MSG_KEXDH_INIT from client.");
                }
                LogMessage("Received Diffie-Hellman key exchange initialization request from client.");
                HandleDhInit(packet);
                kexState = 3;
            }
            return true;
        }

        /// <summary>
        /// A tcpip-forward port is passed in a one-element array so the session can replace it. The
        /// success reply (81) carries port[0]. A refused forward and any unknown request name fall
        /// through to failure (82), sent only when a reply is wanted. A cancel always gets success.
        /// </summary>
        protected internal void HandleGlobalRequest(ByteWriter packet) {
            string requestName = packet.a();
            bool wantReply = packet.g();
            if (requestName.Equals("tcpip-forward")) {
                string address = packet.a();
                int[] port = new int[] { packet.b() };
                bool[] accepted = new bool[1];
                RequestTcpipForward(address, port, accepted);
                if (accepted[0]) {
                    if (wantReply) {
                        ByteWriter reply = CreateMessage(81);
                        reply.h(port[0]);
                        SendPacket(reply);
                    }
                    return;
                }
            } else if (requestName.Equals("cancel-tcpip-forward")) {
                string address = packet.a();
                int port = packet.b();
                CancelTcpipForward(address, port);
                if (wantReply) {
                    SendPacket(CreateMessage(81));
                }
                return;
            }
            if (wantReply) {
                SendPacket(CreateMessage(82));
            }
        }

        /// <summary>
        /// Sends data in type-94 packets. Once the remote window is zero or data is already queued,
        /// the remainder is queued, so later writes never overtake earlier ones. Each chunk is at
        /// most 48 less than the remote max packet and no more than the window. With count 40000,
        /// max packet 32768 and window 100000, the chunks are 32720 and 7280.
        /// </summary>
        protected internal override void SendChannelData(SshChannel channel, byte[] data, int offset, int count) {
            int sent = 0;
            int chunk = 0;
            while (sent < count) {
                if (channel.GetRemoteWindow() == 0L || channel.HasPendingData()) {
                    lock (channel) {
                        channel.AppendPendingData(data, offset + sent, count - sent);
                    }
                    return;
                }
                lock (SyncRoot) {
                    chunk = Math.Min(count - sent, channel.GetRemoteMaxPacket() - 48);
                    chunk = (int)Math.Min(chunk, channel.GetRemoteWindow());
                    ByteWriter packet = CreateMessage(94);
                    packet.h(channel.GetRemoteId());
                    packet.a(data, offset + sent, chunk);
                    SendPacket(packet);
                    channel.ConsumeRemoteWindow(chunk);
                    sent += chunk;
                }
            }
        }

        public override void FireStatus(int code, string description) {
            ((SshSessionBase)session).a((object)connectionId, code, description);
        }

        public override void FireDisconnect(int code, string description) {
            session.b((object)connectionId, code, description);
        }

        /// <summary>
        /// Virtual hook through which most authentication attempts reach the session. The session
        /// decides by setting accepted[0] and may change methods[0].
        /// </summary>
        protected internal virtual void RequestAuthentication(string user, string service, string method, string data, bool[] accepted, string[] methods) {
            session.NotifyPtyRequest(connectionId, user, service, method, data, accepted, methods);
        }

        protected internal override void OnChannelOpened(SshChannel channel) {
            session.OnChannelAdded(connectionId, channel);
        }

        protected internal override void OnChannelClosed(SshChannel channel) {
            session.OnChannelRemoved(channel);
        }

        protected internal override void OnChannelData(SshChannel channel, ByteWriter data) {
            session.NotifyChannelMessage(channel.GetDescription(), data.m());
        }

        protected internal override void OnChannelRequest(SshChannel channel, string requestType, ByteWriter data, bool[] handled) {
            session.NotifyExtendedData(channel.GetDescription(), requestType, data.e(), handled);
        }

        protected internal override void OnChannelRequestReply(SshChannel channel, string requestType, ByteWriter data) {
            session.NotifySignal(channel.GetDescription(), requestType, data.e());
        }

        protected internal override void LogMessage(string message) {
            session.NotifyChannelEvent(connectionId, message);
        }

        protected internal override void OnChannelEndOfData(SshChannel channel) {
            session.OnChannelClosed(channel.GetDescription());
        }

        public virtual void RequestTcpipForward(string address, int[] port, bool[] accepted) {
            session.OnPortRequest(connectionId, address, port, accepted);
        }

        public virtual void CancelTcpipForward(string address, int port) {
            session.OnPortEvent(connectionId, address, port);
        }

        /// <summary>
        /// Cloning always throws with ErrorCode702.
        /// </summary>
        public object Clone() {
            throw new ServerException(ConnectionBase.ErrorCode702, "Clone is not supported by SSHConnection.");
        }
    }
}

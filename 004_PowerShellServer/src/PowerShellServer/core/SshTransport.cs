using System;

namespace PowerShellServer.core {
    /// <summary>
    /// Base class for the SSH transport layer: version exchange, algorithm
    /// negotiation, key exchange, packet encryption and compression, and
    /// channel handling. Derived classes supply the key exchange messages
    /// and the channel callbacks.
    /// </summary>
    internal abstract class SshTransport : ProxiedSocket2 {

        /// <summary>
        /// Error codes.
        /// </summary>
        public const int ErrorSendPacket = 0x3E8;

        /// <summary>
        /// The error constants equal the decimal literals used at the throw sites below. 0x3E8 is
        /// 1000, the code for a failed socket write in EncryptAndSendPacket. 0x3E9 is 1001, raised
        /// when ReceivePacket, SendChannelData or PerformKeyExchange find the connection gone while
        /// waiting.
        /// </summary>
        public const int ErrorRemoteDisconnected = 0x3E9;

        /// <summary>
        /// 0x3EA is 1002, thrown by SetLocalVersionString, and by SendVersionExchange when a
        /// received line does not match the version pattern.
        /// </summary>
        public const int ErrorVersionFormat = 0x3EA;

        /// <summary>
        /// 0x3EB is 1003, thrown by NegotiateAlgorithm when SelectAlgorithm returns null.
        /// </summary>
        public const int ErrorAlgorithmNegotiation = 0x3EB;

        /// <summary>
        /// 0x3EC is 1004, thrown by ProcessKexInit when the remote KEXINIT says that a guessed
        /// packet follows.
        /// </summary>
        public const int ErrorGuessedPackets = 0x3EC;

        public const int ErrorInvalidState = 0x3ED;

        /// <summary>
        /// 0x3EE is 1006. InitializeDhGroup, SetupEncryption and SetupDecryption wrap a
        /// CryptographicException in this code.
        /// </summary>
        public const int ErrorCryptoSetup = 0x3EE;

        /// <summary>
        /// 0x3F2 is 1010, thrown by VerifySignatureWithKey when the algorithm name read from the
        /// signature blob differs from a non-empty expected name.
        /// </summary>
        public const int ErrorSignatureAlgorithm = 0x3F2;

        /// <summary>
        /// 0x3F3 is 1011, used when ComputeExchangeHash cannot hash its assembled input.
        /// </summary>
        public const int ErrorExchangeHash = 0x3F3;

        /// <summary>
        /// 0x3F4 is 1012, used when DeriveKey fails. Its message includes the key letter that was
        /// being derived.
        /// </summary>
        public const int ErrorKeyDerivation = 0x3F4;

        /// <summary>
        /// 0x3F5 is 1013, used when SignData catches a CryptographicException.
        /// </summary>
        public const int ErrorSigning = 0x3F5;

        /// <summary>
        /// 0x3F6 is 1014, thrown by EncryptAndSendPacket when compression, padding, MAC or
        /// encryption fails. It is thrown after ConnectInternal has been called and the send flag
        /// has been released.
        /// </summary>
        public const int ErrorEncryption = 0x3F6;

        /// <summary>
        /// 0x3F7 is 1015. FireData and AppendReceivedBytes use it for a bad packet length, a MAC
        /// mismatch, a bad padding length, or a failed copy or decryption.
        /// </summary>
        public const int ErrorPacketProcessing = 0x3F7;

        /// <summary>
        /// 0x3F8 is 1016, thrown by FireData when the first inbound zlib header fails one of its
        /// checks.
        /// </summary>
        public const int ErrorCompression = 0x3F8;

        /// <summary>
        /// 0x3FC is 1020. SendChannelOpen throws it when the remote side refuses a channel, and
        /// CreateChannel throws it when every channel id below MaxChannelCount is taken.
        /// </summary>
        public const int ErrorChannelOpen = 0x3FC;

        /// <summary>
        /// 0x3FD is 1021, thrown by GetChannel for an id that is not a key of Channels.
        /// </summary>
        public const int ErrorInvalidChannelId = 0x3FD;

        public const int ErrorChannelLimit = 0x3FE;

        /// <summary>
        /// 0x3FF is 1023, thrown by ReceiveChannelMessage when an inbound message names a channel
        /// id that is not open.
        /// </summary>
        public const int ErrorChannelMessage = 0x3FF;

        public const int ErrorChannelClosed = 0x400;

        public const int ErrorWindowAdjust = 0x401;

        public const int ErrorChannelRequest = 0x402;

        public const int ErrorChannelData = 0x403;

        public const int ErrorProtocolUnsupported = 0x44A;

        /// <summary>
        /// Key exchange states.
        /// </summary>
        public const int StateInitial = 0;

        /// <summary>
        /// Methods in this class compare kexState against literals rather than these names.
        /// StartKeyExchange sets 0, a processed KEXINIT sets 1, NEWKEYS is accepted only at 3 and
        /// then sets 4, and ordinary sends wait for 4.
        /// </summary>
        public const int StateVersionSent = 1;

        public const int StateKexStarted = 2;

        public const int StateKeysSent = 3;

        public const int StateKeysActive = 4;

        /// <summary>
        /// Same value as StateKeysActive. In this state EncryptAndSendPacket lets ordinary packets
        /// through and counts bytes toward re-keying.
        /// </summary>
        private const int KexStateComplete = 4;

        private const int KexStateClosed = 5;

        /// <summary>
        /// Minimum length of a binary packet.
        /// </summary>
        private const int MinPacketLength = 16;

        /// <summary>
        /// Matches the block size that ResetSession gives both directions. FireData reads a first
        /// chunk of that size to find the packet length before any cipher is active.
        /// </summary>
        private const int MinBlockSize = 8;

        /// <summary>
        /// Counted in FireData's upper bound on an inbound packet length.
        /// </summary>
        private const int LengthFieldSize = 4;

        /// <summary>
        /// SSH connection roles.
        /// </summary>
        private const int RoleNone = 0;

        private const int RoleClient = 1;

        private const int RoleServer = 2;

        private const int RoleClosed = 3;

        /// <summary>
        /// The number of channels this object will allow to be open at once.
        /// </summary>
        protected internal const int MaxChannelCount = 100;

        /// <summary>
        /// Called by SetDhPrivateValue with the value computed from DhGenerator, DhPrivateValue and
        /// DhGroupPrime, so the derived class can send it to the peer.
        /// </summary>
        public abstract void SendKeyExchangeValue(BigInteger value);

        public abstract void SendKeyExchangeReply(BigInteger value);

        /// <summary>
        /// Called at the start of SendVersionExchange with LocalVersion, before the line is written
        /// to the socket.
        /// </summary>
        public abstract void SendVersionString(string version);

        /// <summary>
        /// Receives the first remote line that matched the version pattern. Lines rejected before
        /// it are not passed here.
        /// </summary>
        public abstract void ReceiveVersionString(string version);

        /// <summary>
        /// Receives the local KEXINIT bytes from StartKeyExchange just before that message is sent,
        /// so the derived class can keep them for the exchange hash.
        /// </summary>
        public abstract void SendKexInit(byte[] payload);

        /// <summary>
        /// Receives the remote KEXINIT bytes from ProcessKexInit before any of its fields is
        /// parsed.
        /// </summary>
        public abstract void ReceiveKexInit(byte[] payload);

        /// <summary>
        /// First step of ComputeExchangeHash, run before any hash input is assembled.
        /// </summary>
        public abstract void ResetExchangeHash();

        /// <summary>
        /// Called from the NEWKEYS case of DispatchMessage after OnNewKeysReceived, and only when
        /// EncryptionActive is true.
        /// </summary>
        protected internal abstract void OnKeysReady();

        /// <summary>
        /// Called for every NEWKEYS message that arrives while kexState is 3, before kexState
        /// becomes 4.
        /// </summary>
        protected internal abstract void OnNewKeysReceived();

        /// <summary>
        /// Must return one entry from the offered lists, or null; NegotiateAlgorithm turns null
        /// into error 1003. FindCommonAlgorithm is a static helper that fits this contract.
        /// </summary>
        protected internal abstract string SelectAlgorithm(string[] localAlgorithms, string[] remoteAlgorithms);

        protected internal abstract void OnChannelClosed(SshChannel channel);

        /// <summary>
        /// Called for channel data after ReceiveChannelMessage has read the channel id and charged
        /// the local window, which may already have sent a window adjust.
        /// </summary>
        protected internal abstract void OnChannelData(SshChannel channel, ByteWriter packet);

        protected internal abstract void OnChannelOpened(SshChannel channel);

        /// <summary>
        /// accepted is a one-element array that starts false. Setting accepted[0] to true makes
        /// DispatchMessage answer a reply-wanted request with message 99 instead of 100, and then
        /// call OnChannelRequestReply.
        /// </summary>
        protected internal abstract void OnChannelRequest(SshChannel channel, string requestType, ByteWriter packet, bool[] accepted);

        /// <summary>
        /// Called only for requests the handler accepted, after any reply has been sent.
        /// </summary>
        protected internal abstract void OnChannelRequestReply(SshChannel channel, string requestType, ByteWriter packet);

        protected internal abstract void LogMessage(string message);

        /// <summary>
        /// Queue of inbound messages that DispatchMessage returned false for. FireData appends to
        /// it and ReceivePacket removes from the front under SyncRoot, so messages come out in
        /// arrival order.
        /// </summary>
        private ObjectList receivedPackets = new ObjectList();

        /// <summary>
        /// When false, an unrecognized remote version string is reported
        /// instead of failing the connection.
        /// </summary>
        protected internal bool FailOnBadVersion = true;

        /// <summary>
        /// Local secure shell version. Format "SSH-ProtocolVersion-SoftwareVersion comments",
        /// eg "SSH-2.0".
        /// </summary>
        protected internal string LocalVersion = null;

        /// <summary>
        /// Negotiated key exchange algorithm.
        /// </summary>
        protected internal string KeyExchangeAlgorithm = "";

        /// <summary>
        /// Negotiated public key algorithm (host key).
        /// </summary>
        protected internal string HostKeyAlgorithm = "";

        /// <summary>
        /// Table of open channels indexed by local channel ID's.
        /// </summary>
        protected internal System.Collections.Hashtable Channels = new System.Collections.Hashtable();

        /// <summary>
        /// Tracks the ID of the last channel opened.
        /// </summary>
        protected internal int LastChannelId = 0;
        /// <summary>
        /// 0x100000 is 1,048,576 bytes. Each new channel gets this as its local window, and
        /// SendWindowAdjust tops the window back up to it.
        /// </summary>
        private int maxWindowSize = 0x100000;
        /// <summary>
        /// 0x8000 is 32,768 bytes. It is advertised for each new channel and also enters FireData's
        /// upper bound on an inbound packet length.
        /// </summary>
        private int maxPacketSize = 0x8000;
        /// <summary>
        /// Key exchange state, read under SyncRoot by senders that wait for 4. DispatchMessage and
        /// StartKeyExchange change it.
        /// </summary>
        protected internal int kexState = 0;
        /// <summary>
        /// When true, the NEWKEYS handler also calls OnKeysReady. It is exposed through the
        /// SendLocalKeysAfterRemoteKeys option.
        /// </summary>
        protected internal bool EncryptionActive = false;
        /// <summary>
        /// 0x40 is 64, so the default is 64 × 1024 × 1024 × 16 = 1,073,741,824 bytes. The long cast
        /// keeps the product from overflowing int.
        /// </summary>
        private long rekeyThreshold = (((long)0x40) * 1024 * 1024) * 16;
        /// <summary>
        /// Sum of packet lengths sent and received while kexState is 4. Reaching rekeyThreshold
        /// starts a new key exchange, and accepting NEWKEYS resets the sum to zero.
        /// </summary>
        private long bytesSinceRekey = 0L;
        /// <summary>
        /// Enables the hex dumps written by LogPacket for every packet in both directions.
        /// </summary>
        private bool logPackets = false;
        /// <summary>
        /// Preference-ordered lists offered in every KEXINIT and matched by ProcessKexInit. Each
        /// one starts from an AlgorithmNames table and is replaced through its setter.
        /// </summary>
        private string[] keyExchangeAlgorithms = AlgorithmNames.cl;

        private string[] hostKeyAlgorithms = AlgorithmNames.cp;

        private string[] encryptionAlgorithms = AlgorithmNames.cm;

        private string[] macAlgorithms = AlgorithmNames.co;

        private string[] compressionAlgorithms = AlgorithmNames.cn;

        /// <summary>
        /// Host key source for SignData, GetHostKeyBlob and GetKeySize. SetCertificate only accepts
        /// a certificate for which i() is true, or null.
        /// </summary>
        private Certificate certificate = null;
        /// <summary>
        /// Diffie-Hellman state. InitializeDhGroup fills the prime and generator, and
        /// ComputeExchangeHash and DeriveKey read the public values and the shared secret.
        /// ResetSession clears them all.
        /// </summary>
        protected internal BigInteger DhGroupPrime = null;

        protected internal BigInteger DhGenerator = null;

        protected internal BigInteger DhPrivateValue = null;

        protected internal BigInteger DhSharedSecret = null;

        protected internal BigInteger DhPublicE = null;

        protected internal BigInteger DhPublicF = null;

        protected internal BigInteger DhPublicLocal = null;

        /// <summary>
        /// Group-exchange size values that ComputeExchangeHash writes into the hash input when
        /// AlgorithmNames.f accepts the key exchange name.
        /// </summary>
        protected internal int MinGroupBits = 0;

        protected internal int PreferredGroupBits = 1024;

        protected internal int MaxGroupBits = 1024 * 8;

        /// <summary>
        /// When true, ComputeExchangeHash leaves out PreferredGroupBits and MaxGroupBits and hashes
        /// only MinGroupBits.
        /// </summary>
        protected internal bool FixedGroup = false;

        protected internal System.Security.Cryptography.HashAlgorithm ExchangeHashAlgorithm = null;

        /// <summary>
        /// Cached result of ComputeExchangeHash. GetExchangeHash computes it only while this is
        /// null.
        /// </summary>
        protected internal byte[] ExchangeHash = null;

        /// <summary>
        /// First exchange hash of the session. It is set once, kept through later re-keys and used
        /// by DeriveKey, and only ResetSession clears it.
        /// </summary>
        protected internal byte[] InitialExchangeHash = null;

        /// <summary>
        /// Version lines and KEXINIT payloads that ComputeExchangeHash writes first, in the order
        /// client identity, server identity, client KEXINIT, server KEXINIT.
        /// </summary>
        protected internal string ClientIdentity = "";

        protected internal string ServerIdentity = "";

        protected internal byte[] ClientKexInit = null;

        protected internal byte[] ServerKexInit = null;

        /// <summary>
        /// Written into the exchange hash input right after the two KEXINIT payloads. SetSessionId
        /// is the setter.
        /// </summary>
        protected internal byte[] SessionId = null;

        /// <summary>
        /// True while one thread is building and writing a packet. Other senders and InterruptCore
        /// wait on SyncRoot until it is cleared.
        /// </summary>
        private bool sendInProgress = false;

        /// <summary>
        /// True while WaitForPacket is pulling messages from the queue. InterruptCore waits for it
        /// to clear.
        /// </summary>
        private bool waitingForPacket = false;

        /// <summary>
        /// Set by InterruptCore around its base call.
        /// </summary>
        protected internal bool ReceiveInProgress = false;

        /// <summary>
        /// Negotiated names for the client-to-server direction, set by ProcessKexInit. Their key
        /// material comes from DeriveKeys.
        /// </summary>
        protected internal string ClientEncryptionAlgorithm = null;

        protected internal byte[] EncryptionKeyClient = null;

        protected internal byte[] InitialIvClient = null;

        protected internal string ClientMacAlgorithm = null;

        protected internal byte[] IntegrityKeyClient = null;

        /// <summary>
        /// Counter for the inbound direction when a -ctr cipher is set up by SetupDecryption.
        /// AppendReceivedBytes passes it to TransformBlocks; null selects the plain block
        /// transform.
        /// </summary>
        protected internal byte[] EncryptionIvCopy = null;

        /// <summary>
        /// Counter for the outbound direction when a -ctr cipher is set up by SetupEncryption.
        /// EncryptAndSendPacket passes it to TransformBlocks.
        /// </summary>
        protected internal byte[] DecryptionIvCopy = null;

        public string CompressionClient = null;

        protected internal string EncryptionServer = null;

        protected internal byte[] EncryptionKeyServer = null;

        protected internal byte[] InitialIvServer = null;

        protected internal string MacServer = null;

        protected internal byte[] IntegrityKeyServer = null;

        public string CompressionServer = null;
        /// <summary>
        /// Outbound cipher. While it is null, packets go out unencrypted.
        /// </summary>
        private System.Security.Cryptography.ICryptoTransform encryptor = null;

        /// <summary>
        /// Block size for outbound padding. It is 0 until ResetSession sets 8, and it comes from
        /// the cipher after SetupEncryption.
        /// </summary>
        private int encryptBlockSize = 0;

        /// <summary>
        /// Inbound cipher. While it is null, AppendReceivedBytes copies bytes without decrypting
        /// them.
        /// </summary>
        private System.Security.Cryptography.ICryptoTransform decryptor = null;

        private int decryptBlockSize = 0;

        /// <summary>
        /// Holds one inbound packet, from its length field to its last padding byte. FireData
        /// replaces it with a larger array when a packet needs more than its length.
        /// </summary>
        private byte[] receiveBuffer = new byte[65536];

        /// <summary>
        /// Inbound parse state: 0 reset counters, 1 read the first block, 2 read the rest of the
        /// packet, 3 packet body complete and MAC bytes pending.
        /// </summary>
        private int receiveState = 0;

        /// <summary>
        /// Total bytes of the current inbound packet, length field included, as the length field
        /// value plus 4.
        /// </summary>
        private int packetLength = 0;

        private int bytesReceived = 0;

        /// <summary>
        /// Prefix of receiveBuffer already decrypted. It stays a multiple of decryptBlockSize.
        /// </summary>
        private int bytesDecrypted = 0;

        private System.Security.Cryptography.KeyedHashAlgorithm sendMac = null;

        private System.Security.Cryptography.KeyedHashAlgorithm receiveMac = null;

        /// <summary>
        /// MAC sizes in bytes. Zero means no MAC is computed or expected.
        /// </summary>
        private int sendMacLength = 0;

        private int receiveMacLength = 0;

        /// <summary>
        /// MAC bytes read from the wire for the current packet, sized to receiveMacLength by
        /// SetupDecryption.
        /// </summary>
        private byte[] receivedMac = ConnectionBase.EmptyBytes;

        private int macBytesReceived = 0;

        /// <summary>
        /// Per-direction packet counters that are mixed into every MAC. The send counter advances
        /// after each successful write, and the receive counter after each verified packet.
        /// </summary>
        private int sendSequence = 0;

        private int receiveSequence = 0;

        /// <summary>
        /// Outbound zlib state. Non-null only after SetupEncryption is given "zlib".
        /// </summary>
        private ZlibDeflater deflater = null;

        private byte[] compressBuffer = ConnectionBase.EmptyBytes;

        /// <summary>
        /// Tracks whether ZlibHeader has been put in front of the current outbound compressed
        /// stream.
        /// </summary>
        private bool compressHeaderSent = false;

        private ZlibInflater inflater = null;

        private byte[] decompressBuffer = ConnectionBase.EmptyBytes;

        /// <summary>
        /// Tracks whether the first inbound compressed payload's header has been validated.
        /// </summary>
        private bool compressHeaderChecked = false;

        /// <summary>
        /// When true, signature blobs are used whole as the signature, with no algorithm name to
        /// parse.
        /// </summary>
        private bool expectRawSignature = false;

        /// <summary>
        /// Passed to CipherKeySizes.GetMacKeyLength for both directions when DeriveKeys sizes the
        /// integrity keys.
        /// </summary>
        private bool useBugCompatibleHmac = false;

        /// <summary>
        /// Initializes a new instance of the SshTransport class.
        /// </summary>
        public SshTransport(object owner, object context) : this(owner, (System.Net.Sockets.Socket)null, context) { }

        /// <summary>
        /// Initializes a new instance of the SshTransport class.
        /// </summary>
        public SshTransport(object owner, System.Net.Sockets.Socket socket, object context) : base(owner, socket, context) 
        {
            // Socket settings applied before any derived code runs. OnInitialize is called last.
            this.SetSyncEvents(false);
            this.SetBufferSize(ConnectionBase.MaxBufferSize);
            this.SetKeepOpen(false);
            this.SetTcpNoDelay(true);
            this.SetElapsed(60);
            // Virtual call from the base constructor: an override runs before the derived
            // constructor body, so fields set only in that body are still at their defaults.
            this.OnInitialize();
        }

        /// <summary>
        /// Returns true if the text is a recognized secure shell version string.
        /// </summary>
        public static bool StringToText( string version )
        {
            // Shared check for local and remote version lines, using versionPattern.
            return versionPattern.a(version);
        }

        /// <summary>
        /// Returns the remote host.
        /// </summary>
        public string GetSessionIdText() 
        {
            // Despite its name, this returns the remote host of the socket.
            return this.GetRemoteHost();
        }

        /// <summary>
        /// Returns the remote port.
        /// </summary>
        public int GetBufferCapacity() 
        {
            // Despite its name, this returns the remote port.
            return this.GetRemotePort();
        }

        /// <summary>
        /// Returns the list of enabled compression algorithms, in order of
        /// preference, separated by commas.
        /// </summary>
        public string GetCompressionAlgorithms() 
        {
            // Joins the current list with commas, in the form StartKeyExchange sends and the
            // SSHCompressionAlgorithms option reports.
            return ByteUtilities.a(",", this.compressionAlgorithms);
        }

        /// <summary>
        /// Returns the list of enabled encryption algorithms, in order of
        /// preference, separated by commas.
        /// </summary>
        public string GetEncryptionAlgorithms() 
        {
            return ByteUtilities.a(",", this.encryptionAlgorithms);
        }

        /// <summary>
        /// Returns the list of enabled key exchange algorithms, in order of
        /// preference, separated by commas.
        /// </summary>
        public string GetKeyExchangeAlgorithms() 
        {
            return ByteUtilities.a(",", this.keyExchangeAlgorithms);
        }

        /// <summary>
        /// Returns the list of enabled MAC algorithms, in order of preference,
        /// separated by commas.
        /// </summary>
        public string GetMacAlgorithms() 
        {
            return ByteUtilities.a(",", this.macAlgorithms);
        }

        /// <summary>
        /// Returns the list of enabled public key algorithms, in order of preference,
        /// separated by commas.
        /// </summary>
        public string GetHostKeyAlgorithms() 
        {
            return ByteUtilities.a(",", this.hostKeyAlgorithms);
        }

        /// <summary>
        /// Returns the list of enabled compression algorithms, in order of
        /// preference.
        /// </summary>
        public string[] GetCompressionAlgorithmList() 
        {
            // Returns the stored array itself, so changing an element changes what the next
            // KEXINIT offers.
            return this.compressionAlgorithms;
        }

        /// <summary>
        /// Returns the list of enabled encryption algorithms, in order of preference.
        /// </summary>
        public string[] GetEncryptionAlgorithmList() 
        {
            return this.encryptionAlgorithms;
        }

        /// <summary>
        /// Returns the list of enabled key exchange algorithms, in order of preference.
        /// </summary>
        public string[] GetKeyExchangeAlgorithmList() 
        {
            return this.keyExchangeAlgorithms;
        }

        /// <summary>
        /// Returns the list of enabled MAC algorithms, in order of preference.
        /// </summary>
        public string[] GetMacAlgorithmList() 
        {
            return this.macAlgorithms;
        }

        /// <summary>
        /// Returns the list of enabled public key algorithms, in order of preference.
        /// </summary>
        public string[] GetHostKeyAlgorithmList() 
        {
            return this.hostKeyAlgorithms;
        }

        /// <summary>
        /// Returns the certificate holding the host key.
        /// </summary>
        public Certificate GetCertificate() 
        {
            return this.certificate;
        }

        /// <summary>
        /// Returns local secure shell version. Format is as follows:
        /// ["SSH-" protoversion "-" softwareversion [SP comments]]
        /// </summary>
        public string GetLocalVersionString() 
        {
            return LocalVersion;
        }

        /// <summary>
        /// Returns the table of open channels.
        /// </summary>
        public System.Collections.Hashtable GetChannelTable() 
        {
            return Channels;
        }

        /// <summary>
        /// Returns the packet size used for secure shell channels.
        /// </summary>
        public int GetMaxPacketSize() 
        {
            return maxPacketSize;
        }

        /// <summary>
        /// Returns the window size used for secure shell channels.
        /// </summary>
        public int GetMaxWindowSize() 
        {
            return maxWindowSize;
        }

        /// <summary>
        /// Sets the remote host.
        /// </summary>
        /// <param name="value">The remote host.</param>
        public void ApplyConfigString(string value) 
        {
            // Sets the remote host of the socket.
            this.SetRemoteHost(value);
        }

        /// <summary>
        /// Sets the remote port.
        /// </summary>
        /// <param name="value">The remote port.</param>
        public void SetCompressionLevel(int value) 
        {
            // Sets the remote port of the socket.
            this.SetRemotePort(value);
        }

        /// <summary>
        /// Sets the preferred compression algorithms to use for secure shell.
        /// </summary>
        /// <param name="value">The ',' separated list of compression algorithms.</param>
        public void SetCompressionAlgorithmsFromText(string value) 
        {
            // Splits the text on commas and stores the result through the matching list setter.
            this.SetCompressionAlgorithmList(ByteUtilities.a(value, ",", true));
        }

        /// <summary>
        /// Sets the preferred encryption algorithms to use for secure shell.
        /// </summary>
        /// <param name="value">The ',' separated list of encryption algorithms.</param>
        public void SetEncryptionAlgorithmsFromText(string value) 
        {
            this.SetEncryptionAlgorithmList(ByteUtilities.a(value, ",", true));
        }

        /// <summary>
        /// Sets the preferred key exchange algorithms to use for secure shell.
        /// </summary>
        /// <param name="value">The ',' separated list of key exchange algorithms.</param>
        public void SetKeyExchangeAlgorithmsFromText(string value) 
        {
            this.SetKeyExchangeAlgorithmList(ByteUtilities.a(value, ",", true));
        }

        /// <summary>
        /// Sets the preferred MAC algorithms to use for secure shell.
        /// </summary>
        /// <param name="value">The ',' separated list of MAC algorithms.</param>
        public void SetMacAlgorithmsFromText(string value) 
        {
            this.SetMacAlgorithmList(ByteUtilities.a(value, ",", true));
        }

        /// <summary>
        /// Sets the preferred public key algorithms to use for secure shell.
        /// </summary>
        /// <param name="value">The ',' separated list of public key algorithms.</param>
        public void SetHostKeyAlgorithmsFromText(string value) 
        {
            this.SetHostKeyAlgorithmList(ByteUtilities.a(value, ",", true));
        }

        /// <summary>
        /// Sets the preferred compression algorithms to use for secure shell.
        /// </summary>
        /// <param name="algorithms">The list of compression algorithms.</param>
        public void SetCompressionAlgorithmList(string[] algorithms) 
        {
            // Each list setter stores the result of an AlgorithmNames call rather than the
            // argument itself. ResetSession runs each stored list through the same call again.
            this.compressionAlgorithms = AlgorithmNames.e(algorithms);
        }

        /// <summary>
        /// Sets the preferred encryption algorithms to use for secure shell.
        /// </summary>
        /// <param name="algorithms">The list of encryption algorithms.</param>
        public void SetEncryptionAlgorithmList(string[] algorithms) 
        {
            this.encryptionAlgorithms = AlgorithmNames.d(algorithms);
        }

        /// <summary>
        /// Sets the preferred key exchange algorithms to use for secure shell.
        /// </summary>
        /// <param name="algorithms">The list of key exchange algorithms.</param>
        public void SetKeyExchangeAlgorithmList(string[] algorithms) 
        {
            this.keyExchangeAlgorithms = AlgorithmNames.c(algorithms);
        }

        /// <summary>
        /// Sets the preferred MAC algorithms to use for secure shell.
        /// </summary>
        /// <param name="algorithms">The list of MAC algorithms.</param>
        public void SetMacAlgorithmList(string[] algorithms) 
        {
            this.macAlgorithms = AlgorithmNames.b(algorithms);
        }

        /// <summary>
        /// Sets the preferred public key algorithms to use for secure shell.
        /// </summary>
        /// <param name="algorithms">The list of public key algorithms.</param>
        public void SetHostKeyAlgorithmList(string[] algorithms) 
        {
            this.hostKeyAlgorithms = AlgorithmNames.a(algorithms);
        }

        /// <summary>
        /// Sets the certificate holding the host key.
        /// </summary>
        /// <param name="value">The certificate; it must have a private key.</param>
        public void SetCertificate(Certificate value) 
        {
            // Null is accepted and clears the certificate. A non-null value must pass i(),
            // otherwise error 223 is raised.
            if (!(value == null ? true : value.i())) {
                throw new ServerException(223, "SSLCert must have a private key.");
            }

            this.certificate = value;
        }

        /// <summary>
        /// Sets the local secure shell version. Format "SSH-ProtocolVersion-SoftwareVersion comments",
        /// eg "SSH-2.0".
        /// </summary>
        /// <param name="version">The new local version string.</param>
        public void SetLocalVersionString(string version) 
        {
            // The local line must pass the same pattern check that is applied to remote lines.
            if (!StringToText(version)) {
                string message = "Unrecognized remote SSH version string format: " + version;
                throw new ServerException(1002, message);
            }

            LocalVersion = version;
        }

        /// <summary>
        /// Reads or writes the specified configuration option.
        /// </summary>
        /// <param name="option">The configuration option.</param>
        /// <returns>The configuration value when it is queried; otherwise an empty string.</returns>
        protected internal override string GetConfigProperty( AuthOptions option )
        {
            // In each branch, option.b() decides between returning the current value and storing a
            // new one. After a store the method returns EmptyText. Boolean values are formatted by
            // string concatenation, giving "True" or "False". The option "X" reads or writes
            // DhPrivateValue through the hex helpers.
            if (option.a("X")) {
                if (option.b()) {
                    return this.GetSharedSecretHex();
                }

                this.SetSharedSecretHex(option.c());
            }
            else if (option.a("SendLocalKeysAfterRemoteKeys")) {
                if (option.b()) {
                    return "" + this.IsEncryptionActive();
                }

                // Storing this option changes whether OnKeysReady runs at the next NEWKEYS.
                this.SetEncryptionActive(option.h());
            }
            else if (option.a("FailOnBadSSHVersion")) {
                if (option.b()) {
                    return "" + FailOnBadVersion;
                }

                FailOnBadVersion = option.h();
            }
            else if (option.a("SSHVersion")) {
                if (option.b()) {
                    return this.GetLocalVersionString();
                }

                this.SetLocalVersionString(option.c());
            }
            else if (option.a("KeyRenegotiationThreshold")) {
                if (option.b()) {
                    return "" + this.GetRekeyThreshold();
                }

                // This option is read with e() because the threshold is a long, while the window
                // and packet sizes below use g().
                this.SetRekeyThreshold(option.e());
            }
            else if (option.a("MaxWindowSize")) {
                if (option.b()) {
                    return "" + maxWindowSize;
                }

                maxWindowSize = option.g();
            }
            else if (option.a("MaxPacketSize")) {
                if (option.b()) {
                    return "" + maxPacketSize;
                }

                maxPacketSize = option.g();
            }
            else if (option.a("SSHKeyRenegotiate") && option.b()) {
                this.PerformKeyExchange();
            }
            else if (option.a("SSHEncryptionAlgorithms")) {
                if (option.b()) {
                    return this.GetEncryptionAlgorithms();
                }

                this.SetEncryptionAlgorithmsFromText(option.c());
            }
            else if (option.a("SSHMacAlgorithms")) {
                if (option.b()) {
                    return this.GetMacAlgorithms();
                }

                this.SetMacAlgorithmsFromText(option.c());
            }
            else if (option.a("SSHCompressionAlgorithms")) {
                if (option.b()) {
                    return this.GetCompressionAlgorithms();
                }

                this.SetCompressionAlgorithmsFromText(option.c());
            }
            else if (option.a("SSHKeyExchangeAlgorithms")) {
                if (option.b()) {
                    return this.GetKeyExchangeAlgorithms();
                }

                this.SetKeyExchangeAlgorithmsFromText(option.c());
            }
            else if (option.a("SSHPublicKeyAlgorithms")) {
                if (option.b()) {
                    return this.GetHostKeyAlgorithms();
                }

                this.SetHostKeyAlgorithmsFromText(option.c());
            }
            else if (option.a("LogSSHPackets")) {
                if (option.b()) {
                    return ConnectionBase.EmptyText + this.logPackets;
                }

                this.logPackets = option.h();
            }
            else if (option.a("ExpectRawSignature")) {
                if (option.b()) {
                    return "" + this.expectRawSignature;
                }

                this.expectRawSignature = option.h();
            }
            else if (option.a("UseBugCompatibleHMAC")) {
                if (option.b()) {
                    return "" + this.useBugCompatibleHmac;
                }

                this.useBugCompatibleHmac = option.h();
            }
            else {
                // Options not named above are handled by the base class.
                return base.GetConfigProperty(option);
            }

            return ConnectionBase.EmptyText;
        }

        /// <summary>
        /// Sends data on the channel with the specified id.
        /// </summary>
        public void SendChannelBytesById( string channelId, byte[] data ) {
            // Looks up the channel by its local id; an unknown id raises 1021 before anything is
            // sent.
            this.SendChannelBytes(this.GetChannel(channelId), data);
        }

        /// <summary>
        /// Closes the channel with the specified id.
        /// </summary>
        public void CloseChannelById( string channelId )
        {
            this.CloseChannel(this.GetChannel(channelId));
        }

        /// <summary>
        /// Passing an empty algorithm to VerifySignatureBlob skips the algorithm-name check.
        /// </summary>
        public bool VerifySignature( byte[] keyBlob, byte[] signatureBlob, byte[] data ) {
            return this.VerifySignatureBlob(keyBlob, "", signatureBlob, data);
        }

        /// <summary>
        /// These helpers forward to RequestParameterCodec unchanged.
        /// </summary>
        public byte[] DecodeBytes( byte[] data, string encoding ) {
            return RequestParameterCodec.DecodeRequestParameter(data, encoding);
        }

        public string EncodeBytes( byte[] data, string encoding ) {
            return RequestParameterCodec.DecodeRequestParameterText(data, encoding);
        }

        public byte[] EncodeBytesWithEncoding( byte[] data, string encoding, string charset ) {
            return RequestParameterCodec.EncodeRequestParameter(data, encoding, charset);
        }

        public string EncodeToString( byte[] data ) {
            return RequestParameterCodec.FormatBytesAsText(data);
        }

        public byte[] DecodeString( string text ) {
            return RequestParameterCodec.ParseBytesFromText(text);
        }

        /// <summary>
        /// Sends a transport layer message, addressed to a channel when a channel id is given.
        /// </summary>
        /// <param name="channelId">The local channel id, or an empty string.</param>
        /// <param name="messageType">The message type code.</param>
        /// <param name="payload">The message payload.</param>
        public void SendMessageToChannel( string channelId, int messageType, byte[] payload ) 
        {
            // Builds a message of the given type. For a channel message, the peer's channel id
            // follows the type, then the payload.
            ByteWriter message = CreateMessage(((byte)(messageType)));
            if (!channelId.Equals("")) {
                SshChannel channel = this.GetChannel(channelId);
                // The peer's id is written, not the local one, because the remote side looks
                // channels up by its own numbering.
                message.h(channel.GetRemoteId());
            }

            message.b(payload);
            this.SendPacket(message);
        }

        /// <summary>
        /// Returns a new transport layer message with the specified type code.
        /// </summary>
        /// <param name="messageType">The message type code.</param>
        /// <returns>A new transport layer message with the specified type code.</returns>
        public static ByteWriter CreateMessage( byte messageType )
        {
            // EncryptAndSendPacket copies message bytes from offset 5, so these two leading writes
            // reserve the five bytes that the packet length and padding length later fill, and the
            // type code is the first payload byte.
            ByteWriter message = new ByteWriter();
            message.h(0);
            message.n(0);

            message.a(messageType);
            return message;
        }

        /// <summary>
        /// Performs object initialization after construction.
        /// </summary>
        protected internal virtual void OnInitialize() {
        }

        /// <summary>
        /// Transport layer packet encrypt and send utility method.
        /// </summary>
        /// <param name="packet">Plaintext payload to send.</param>
        protected internal void SendPacket( ByteWriter packet )
        {
            // Ordinary sends pass false, so they block until a key exchange has completed.
            this.EncryptAndSendPacket(packet, false);
        }

        /// <summary>
        /// Transport layer packet encrypt and send utility method.
        /// </summary>
        /// <param name="packet">Plaintext payload to send.</param>
        /// <param name="sendNow">If true, send now, do not wait for key exchange to complete.</param>
        protected internal void EncryptAndSendPacket( ByteWriter packet, bool sendNow ) {
            byte[] packetBytes;
            int payloadLength, totalLength, paddingLength, compressedLength;
            byte[] rawData, sequenceBytes;
            System.Exception error;
            string message;
            object syncRoot;

            // First phase under SyncRoot: wait for any other send to finish and, for ordinary
            // packets, for kexState 4, then claim sendInProgress.
            System.Threading.Monitor.Enter(syncRoot = ((ConnectionBase)(this)).SyncRoot);
            try {
                while (this.sendInProgress) {
                    this.WaitForTimeout();
                }

                if (!sendNow) {
                    while (!(kexState == 4)) {
                        this.WaitForTimeout();
                    }
                }

                // Claimed before the lock is released, so compression and encryption below run
                // outside the lock without another sender interleaving.
                this.sendInProgress = true;
            }
            finally {
                System.Threading.Monitor.Exit(syncRoot);
            }

            // Logged before compression and encryption, so the dump shows the plaintext message.
            this.LogPacket(packet, true);
            packetBytes = null;
            payloadLength = packet.c();
            totalLength = 0;
            paddingLength = 0;

            try {
                // With compression on, the message bytes after the five-byte header are deflated
                // into compressBuffer. ZlibHeader is put in front only for the first packet of the
                // stream.
                if (!(this.deflater == (null))) {
                    compressedLength = 0;
                    if (!this.compressHeaderSent) {
                        ArrayCopier.a(ZlibHeader, 0, this.compressBuffer, 0, ZlibHeader.Length);
                        compressedLength += ZlibHeader.Length;
                        this.compressHeaderSent = true;
                    }

                    rawData = packet.h();
                    // Only bytes from offset 5 onward are compressed; the header bytes are rebuilt
                    // below.
                    this.deflater.a(rawData, 5, (payloadLength - 5));

                    do {
                        this.deflater.c();
                        compressedLength += this.deflater.f(this.compressBuffer, compressedLength, (this.compressBuffer.Length - compressedLength));
                    }
                    while (!this.deflater.i());

                    compressedLength += this.deflater.b(this.compressBuffer, compressedLength, (this.compressBuffer.Length - compressedLength));
                    // Adds 5 back so the padding arithmetic below treats compressed and plain
                    // messages alike.
                    payloadLength = (5 + compressedLength);
                }

                // totalLength comes from ByteUtilities.a, called with the larger of payloadLength
                // + 4 and MinPacketLength, and with the cipher block size.
                totalLength = ByteUtilities.a(System.Math.Max((payloadLength + 4), MinPacketLength), this.encryptBlockSize);
                // payloadLength includes the five header bytes, so this leaves exactly the
                // padding. For example, totalLength 32 and payloadLength 21 give 11 padding bytes,
                // and the receiver then keeps 32 − 5 − 11 = 16 payload bytes, which is
                // payloadLength − 5.
                paddingLength = (totalLength - payloadLength);
                packetBytes = new byte[totalLength + this.sendMacLength];
                // The length field excludes itself, so 32 total bytes are sent with 28 here.
                // FireData adds the 4 back.
                ByteUtilities.b((long)(totalLength - 4), packetBytes, 0, 4);
                // Stored in one byte, so the padding length must stay within 0–255.
                packetBytes[4] = ((byte)(paddingLength));

                if (!(this.deflater == (null))) {
                    ArrayCopier.a(this.compressBuffer, 0, packetBytes, 5, (payloadLength - 5));
                }
                else {
                    packet.a(5, (payloadLength - 5), packetBytes, 5);
                }

                // Called on the padding region that follows the payload.
                CryptoHelper.a(packetBytes, totalLength - paddingLength, paddingLength);
                // The MAC covers the sequence number and then the whole unencrypted packet. It is
                // written after totalLength, which is why packetBytes was sized with sendMacLength
                // extra bytes.
                if (!(this.sendMac == (null))) {
                    this.sendMac.Initialize();
                    sequenceBytes = ByteUtilities.a(this.sendSequence);
                    this.sendMac.TransformBlock(sequenceBytes, 0, sequenceBytes.Length, sequenceBytes, 0);
                    this.sendMac.TransformBlock(packetBytes, 0, totalLength, packetBytes, 0);
                    this.sendMac.TransformFinalBlock(new byte[0], 0, 0);
                    // Only the first sendMacLength bytes of the hash are copied, which truncates
                    // MACs whose names contain -96.
                    ArrayCopier.a(CryptoHelper.a(((System.Security.Cryptography.HashAlgorithm)(this.sendMac))), 0, packetBytes, totalLength, this.sendMacLength);
                }

                if (!(encryptor == (null))) {
                    // Only the first totalLength bytes are encrypted, so the MAC is sent in the
                    // clear. DecryptionIvCopy holds the outbound counter for -ctr ciphers.
                    this.TransformBlocks(encryptor, this.DecryptionIvCopy, packetBytes, 0, totalLength, packetBytes, 0);
                }
            }
            catch (System.Exception ex) {
                error = ex;
                message = "Error encrypting packet: " + ServerException.GetMessage(error);

                try {
                    // On any failure the connection is dropped through ConnectInternal, and the
                    // finally block frees sendInProgress and wakes waiters so other threads do not
                    // block forever.
                    base.ConnectInternal((false), (false));
                }
                finally {
                    System.Threading.Monitor.Enter(syncRoot = ((ConnectionBase)(this)).SyncRoot);
                    try {
                        this.sendInProgress = false;
                        PlatformUtil.NotifyAllWaiters(((ConnectionBase)(this)).SyncRoot);
                    }
                    finally {
                        System.Threading.Monitor.Exit(syncRoot);
                    }
                }

                throw new ServerException(error, 1014, message);
            }

            System.Threading.Monitor.Enter(syncRoot = ((ConnectionBase)(this)).SyncRoot);
            try {
                try {
                    // Second phase, again under SyncRoot: the write, the sequence increment and
                    // the re-key check happen together.
                    this.WriteRawCount(packetBytes, 0, totalLength + this.sendMacLength, 1);
                }
                catch (System.Exception ex) {
                    error = ex;

                    try {
                        base.ConnectInternal((false), (false));
                    }
                    finally {
                        // Cleared so later senders are not blocked by the failed write.
                        this.sendInProgress = false;
                    }

                    message = "Error sending packet: " + ServerException.GetMessage(error);
                    throw new ServerException(error, 1000, message);
                }

                // The sequence advances only after a successful write, matching the value the MAC
                // used.
                this.sendSequence++;
                this.sendInProgress = false;
                // Only traffic sent while keys are active counts toward re-keying.
                if (kexState == 4) {
                    this.bytesSinceRekey += totalLength;

                    if (this.bytesSinceRekey >= this.rekeyThreshold) {
                        this.LogMessage("Key renegotiation threshold passed. Beginning key renegotiation.");
                        // sendInProgress is already false and the monitor is re-entrant, so the
                        // KEXINIT that StartKeyExchange sends here does not wait on this send.
                        // StartKeyExchange sets kexState to 0, so this triggers once per exchange.
                        this.StartKeyExchange();
                    }
                }

                // Wakes threads waiting for the send flag or for kexState.
                PlatformUtil.NotifyAllWaiters(((ConnectionBase)(this)).SyncRoot);
            }
            finally {
                System.Threading.Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Polls the underlying socket once no packet is being sent or awaited.
        /// </summary>
        internal override void InterruptCore() {
            // Nothing to do on a closed connection.
            if (!this.IsConnected()) {
                return;
            }

            object syncRoot;
            System.Threading.Monitor.Enter(syncRoot = ((ConnectionBase)(this)).SyncRoot);
            try {
                // The first caller marks a receive in progress and waits until no packet is being
                // sent or awaited before touching the socket.
                if (!this.ReceiveInProgress) {
                    this.ReceiveInProgress = true;

                    while (this.sendInProgress || this.waitingForPacket) {
                        this.WaitForTimeout();
                    }
                }

                // Runs whether or not this call set ReceiveInProgress, and the flag is cleared
                // afterwards in both cases.
                base.InterruptCore();
                this.ReceiveInProgress = false;
                PlatformUtil.NotifyAllWaiters(((ConnectionBase)(this)).SyncRoot);
            }
            finally {
                System.Threading.Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Reads and returns the next queued transport layer message. Blocks
        /// the calling thread until such a message has been read.
        /// </summary>
        /// <returns>The next transport layer message received from the remote end.</returns>
        protected internal ByteWriter ReceivePacket() {
            string message;
            object syncRoot;

            System.Threading.Monitor.Enter(syncRoot = ((ConnectionBase)(this)).SyncRoot);
            try {
                // Loops because a wake-up may come from an unrelated notification. After each
                // wait, a lost connection ends the wait with error 1001.
                while (receivedPackets.CountItems() == 0) {
                    this.WaitForTimeout();

                    if (!this.IsConnected()) {
                        message = "Encountered error while waiting for packet: remote end disconnected.";
                        throw new ServerException(1001, message);
                    }
                }

                try {
                    // The finally block removes the entry after the return value has been read, so
                    // the caller gets the oldest queued message.
                    return ((ByteWriter)(receivedPackets.GetAt(0)));
                }
                finally {
                    receivedPackets.RemoveAtIndex(0);
                }
            }
            finally {
                System.Threading.Monitor.Exit(syncRoot);
            }
        }

        /// <summary>
        /// Sends a DISCONNECT message (type 1) with the reason code, the description and an empty
        /// third string, then calls ConnectInternal(false, false). The send waits for kexState 4
        /// like any ordinary packet.
        /// </summary>
        protected internal void Disconnect( int reasonCode, string description ) {
            this.LogMessage("Disconnecting: [" + reasonCode + "] " + description);
            ByteWriter message = CreateMessage(((byte)(1)));

            message.h(reasonCode);
            message.b(description);
            message.b("");
            this.SendPacket(message);
            base.ConnectInternal((false), (false));
        }

        /// <summary>
        /// Wraps the raw key blob in a Certificate so the RSA/DSA parameter extraction in
        /// GetKeyParameters can be reused.
        /// </summary>
        protected internal bool VerifySignatureBlob( byte[] keyBlob, string algorithm, byte[] signatureBlob, byte[] data ) {
            return this.VerifySignatureWithKey(new Certificate(10, keyBlob, "", ""), algorithm, signatureBlob, data);
        }

        protected internal bool VerifySignatureWithKey( Certificate key, string algorithm, byte[] signatureBlob, byte[] data ) 
        {
            ByteWriter reader = new ByteWriter(signatureBlob);
            byte[] signature = null;
            string foundAlgorithm, message;
            object keyParameters;

            // In raw mode the whole blob is the signature. Otherwise the blob is parsed as an
            // algorithm name followed by the signature bytes.
            if (this.expectRawSignature == (true)) {
                signature = signatureBlob;
            }
            else {
                foundAlgorithm = reader.a();
                // An empty expected algorithm accepts whatever name the blob carries.
                if (!(algorithm.Length == 0 || algorithm.Equals(foundAlgorithm))) {
                    message = "Cannot verify signature: found public key algorithm \"" + foundAlgorithm + "\" while parsing signature blob; expected \"" + algorithm + "\".";
                    throw new ServerException(1010, message);
                }

                signature = reader.m();
            }

            keyParameters = GetKeyParameters(key);
            // Verification uses the parameters extracted from the key with SHA1 as the hash name.
            return CryptoHelper.b(keyParameters, signature, data, "SHA1");
        }

        /// <summary>
        /// Returns the bytes of a number without the leading zero sign byte.
        /// </summary>
        private static byte[] ToUnsignedBytes( BigInteger value )
        {
            byte[] bytes;

            // Null passes through, so optional key parts stay unset in the parameter structs.
            if (value == null) {
                return null;
            }

            bytes = value.q();
            // Only one leading zero byte is dropped. For example, q() bytes 00 80 become 80, and
            // 01 00 stay unchanged.
            if (bytes[0] == 0) {
                bytes = ByteUtilities.k(bytes, 1, (bytes.Length - 1));
            }

            return bytes;
        }

        private static void WriteSignedMpint( ByteWriter writer, byte[] value ) {
            // The reverse of ToUnsignedBytes. For example, 80 becomes 00 80 so the top bit is not
            // taken as a sign, while 7F is written unchanged.
            if (value[0] > 127) {
                byte[] padded = new byte[value.Length + 1];
                ArrayCopier.a(value, 0, padded, 1, value.Length);
                padded[0] = 0;
                value = padded;
            }

            writer.a(value);
        }

        protected internal static object GetKeyParameters( Certificate key ) 
        {
            IRemoteSession privateKey;
            IOutputSession publicKey;
            System.Security.Cryptography.RSAParameters rsaParameters;
            RsaCrtPrivateKey rsaKey;
            DsaPrivateKey dsaPrivateKey;
            IConsoleSession dsaPublicKey;
            System.Security.Cryptography.DSAParameters dsaParameters;
            DsaParameters domain;

            // When ab() is 1, the key is treated as RSA; any other value takes the DSA branch. The
            // result is a boxed RSAParameters or DSAParameters, and callers tell them apart with
            // the is operator.
            if (key.ab() == (1)) {
                privateKey = ((IRemoteSession)(key.j()));
                publicKey = ((IOutputSession)(key.ap()));

                // Null is returned when the certificate holds neither key part.
                if (privateKey == null && publicKey == null) {
                    return null;
                }

                rsaParameters = default(System.Security.Cryptography.RSAParameters);
                // Public values are filled first, so when both parts exist the private key's
                // modulus overwrites the public one.
                if (!(publicKey == null)) {
                    rsaParameters.Modulus = ToUnsignedBytes(publicKey.b0());
                    rsaParameters.Exponent = ToUnsignedBytes(publicKey.GetOutputSession());
                }

                if (!(privateKey == null)) {
                    rsaParameters.Modulus = ToUnsignedBytes(privateKey.b0());
                    rsaParameters.D = ToUnsignedBytes(privateKey.GetRemoteSession());
                    // Only a CRT private key supplies the public exponent and the CRT factors. A
                    // plain private key leaves Exponent as set from the public part, if there is
                    // one.
                    if (privateKey is RsaCrtPrivateKey) {
                        rsaKey = ((RsaCrtPrivateKey)(privateKey));
                        rsaParameters.Exponent = ToUnsignedBytes(rsaKey.bs());
                        rsaParameters.P = ToUnsignedBytes(rsaKey.bt());
                        rsaParameters.Q = ToUnsignedBytes(rsaKey.bu());
                        rsaParameters.DP = ToUnsignedBytes(rsaKey.bv());
                        rsaParameters.DQ = ToUnsignedBytes(rsaKey.bw());
                        rsaParameters.InverseQ = ToUnsignedBytes(rsaKey.bx());
                    }
                }

                return rsaParameters;
            }
            else {
                dsaPrivateKey = ((DsaPrivateKey)(key.j()));
                dsaPublicKey = ((IConsoleSession)(key.ap()));
                if (dsaPrivateKey == null && dsaPublicKey == null) {
                    return null;
                }

                dsaParameters = default(System.Security.Cryptography.DSAParameters);
                domain = null;

                // The domain parameters come from the public key when present, otherwise from the
                // private key.
                if (!(dsaPublicKey == null)) {
                    dsaParameters.Y = ToUnsignedBytes(dsaPublicKey.GetSession());
                    domain = dsaPublicKey.cc();
                }

                if (!(dsaPrivateKey == null)) {
                    dsaParameters.X = ToUnsignedBytes(dsaPrivateKey.b7());
                    if (dsaPublicKey == null) {
                        domain = dsaPrivateKey.cc();
                    }
                }

                if (!(domain == null)) {
                    dsaParameters.P = ToUnsignedBytes(domain.at());
                    dsaParameters.G = ToUnsignedBytes(domain.av());
                    dsaParameters.Q = ToUnsignedBytes(domain.au());
                }

                return dsaParameters;
            }
        }

        protected internal void SignData( ByteWriter writer, byte[] data ) {
            try {
                object keyParameters = GetKeyParameters(this.certificate);
                string algorithm = "";
                // The algorithm name follows the parameter type: the RSA name for RSAParameters,
                // the DSA name for anything else.
                if (keyParameters is System.Security.Cryptography.RSAParameters) {
                    algorithm = AlgorithmNames.cj;
                }
                else {
                    algorithm = AlgorithmNames.ck;
                }

                // Signs with SHA1 as the hash name.
                byte[] signature = CryptoHelper.b(keyParameters, data, "SHA1");
                // The first value written is the name length plus the signature length plus 8. For
                // example, a 7-character name and a 40-byte signature give 55.
                writer.h(algorithm.Length + signature.Length + 8);
                writer.b(algorithm);
                writer.a(signature);
            }
            catch (System.Security.Cryptography.CryptographicException ex) {
                string message = "Cannot sign data: " + ServerException.GetMessage(ex);
                throw new ServerException(1013, message);
            }
        }

        /// <summary>
        /// Builds and sends transport layer channel data messages.
        /// </summary>
        /// <param name="channel">The channel to send the data on.</param>
        /// <param name="data">The byte array to read from.</param>
        /// <param name="offset">The offset in the array to start sending bytes from.</param>
        /// <param name="length">The number of bytes to be sent from the byte array.</param>
        protected internal virtual void SendChannelData( SshChannel channel, byte[] data, int offset, int length )
        {
            int sent = 0;
            int chunk = 0;
            object syncRoot;
            // Splits data into CHANNEL_DATA messages (type 94). Each chunk is limited by the
            // peer's maximum packet size minus 48 bytes and by the remaining remote window.
            while (sent < length) {
                // Blocks while the peer's window is empty; a WINDOW_ADJUST handled through
                // OnWindowAdjust refills it. A dropped connection ends the wait with 1001.
                while (channel.GetRemoteWindow() == (0L)) {
                    this.WaitForTimeout();

                    if (!this.IsConnected()) {
                        string message = "Cannot send channel data: remote end disconnected before adjusting window.";
                        throw new ServerException(1001, message);
                    }
                }

                System.Threading.Monitor.Enter(syncRoot = ((ConnectionBase)(this)).SyncRoot);
                try {
                    // For example, 100,000 bytes with a remote maximum packet of 32,768 and a
                    // large window go out as 32,720 + 32,720 + 32,720 + 1,840.
                    chunk = System.Math.Min((length - sent), channel.GetRemoteMaxPacket() - 48);
                    chunk = ((int)(System.Math.Min((long)chunk, channel.GetRemoteWindow())));

                    ByteWriter message = CreateMessage(((byte)(94)));
                    message.h(channel.GetRemoteId());
                    message.a(data, offset + sent, chunk);
                    this.SendPacket(message);
                    // The window is charged after the send, still under the lock, so a concurrent
                    // sender sees the reduced window.
                    channel.ConsumeRemoteWindow(chunk);

                    sent += chunk;
                }
                finally {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Sends transport layer channel data messages.
        /// </summary>
        /// <param name="channel">The channel to send the data on.</param>
        /// <param name="data">The data to send.</param>
        protected internal void SendChannelBytes( SshChannel channel, byte[] data ) {
            // Sends the whole array from offset 0.
            this.SendChannelData(channel, data, 0, data.Length);
        }

        /// <summary>
        /// Processes queued packets until one of the expected type arrives.
        /// Blocks the calling thread until at least one message has been read.
        /// </summary>
        /// <param name="messageTypes">The message types to wait for, or an
        /// empty byte array to return the first message.</param>
        /// <returns>The last message read.</returns>
        protected internal ByteWriter WaitForPacket(byte[] messageTypes) {
            // Pulls queued messages until one has a type in messageTypes. Non-matching messages
            // are handed to DispatchMessage and the return value is ignored.
            this.waitingForPacket = true;
            ByteWriter packet = null;
            int i;
            object syncRoot;

            System.Threading.Monitor.Enter(syncRoot = ((ConnectionBase)(this)).SyncRoot);
            try {
                while (this.waitingForPacket) {
                    packet = this.ReceivePacket();
                    if (!(packet == null)) {
                        // Stops at the first matching type. For example, with types {91, 92} and a
                        // message of type 92, the first pass leaves the flag set and the second
                        // clears it.
                        for (i = 0; i < messageTypes.Length && this.waitingForPacket; i++) {
                            this.waitingForPacket = !(ReadMessageType(packet) == messageTypes[i]);
                        }

                        // An empty list accepts the first message of any type.
                        if (messageTypes.Length == 0) {
                            this.waitingForPacket = false;
                        }

                        // A message that ends the wait is returned to the caller instead of being
                        // dispatched.
                        if (!(this.waitingForPacket == (false))) {
                            this.DispatchMessage(packet);
                        }
                    }
                }
            }
            finally {
                // Cleared in finally so InterruptCore, which waits on this flag, is woken even
                // when ReceivePacket throws.
                this.waitingForPacket = false;
                PlatformUtil.NotifyAllWaiters(((ConnectionBase)(this)).SyncRoot);
                System.Threading.Monitor.Exit(syncRoot);
            }

            return packet;
        }

        protected internal ByteWriter WaitForMessageType( byte messageType ) {
            byte[] messageTypes = new byte[1];
            messageTypes[0] = messageType;
            return this.WaitForPacket(messageTypes);
        }

        protected internal ByteWriter SendAndWaitForType( ByteWriter packet, byte messageType ) {
            ByteWriter request = packet;
            byte[] messageTypes = new byte[1];
            messageTypes[0] = messageType;
            return this.SendAndWaitForReply(request, messageTypes);
        }

        protected internal ByteWriter SendAndWaitForReply( ByteWriter packet, byte[] messageTypes ) {
            object syncRoot;
            // The send and the wait both run inside the same monitor. The inner methods re-enter
            // it.
            System.Threading.Monitor.Enter(syncRoot = ((ConnectionBase)(this)).SyncRoot);

            try {
                this.SendPacket(packet);
                return this.WaitForPacket(messageTypes);
            }
            finally {
                System.Threading.Monitor.Exit(syncRoot);
            }
        }

        protected internal virtual void ResetSession() {
            // The algorithm lists go through the same AlgorithmNames calls as their setters.
            this.keyExchangeAlgorithms = AlgorithmNames.c(this.keyExchangeAlgorithms);
            this.hostKeyAlgorithms = AlgorithmNames.a(this.hostKeyAlgorithms);
            this.encryptionAlgorithms = AlgorithmNames.d(this.encryptionAlgorithms);
            this.macAlgorithms = AlgorithmNames.b(this.macAlgorithms);
            this.compressionAlgorithms = AlgorithmNames.e(this.compressionAlgorithms);
            // Sequence numbers restart at zero and ciphers, MACs and compression are dropped, so
            // the next packets are plain until new keys are set up.
            this.sendSequence = 0;
            this.receiveSequence = 0;
            this.encryptor = null;
            this.decryptor = null;
            this.sendMac = null;
            this.receiveMac = null;
            this.sendMacLength = 0;
            this.receiveMacLength = 0;
            this.macBytesReceived = 0;
            this.compressBuffer = ConnectionBase.EmptyBytes;
            this.decompressBuffer = ConnectionBase.EmptyBytes;
            this.receivedMac = ConnectionBase.EmptyBytes;
            this.deflater = null;
            this.inflater = null;
            this.compressHeaderSent = false;
            this.compressHeaderChecked = false;

            this.receiveState = 0;
            this.packetLength = 0;
            this.bytesReceived = 0;
            this.bytesDecrypted = 0;
            // Before any cipher exists, both directions use 8-byte blocks. This gives the first
            // read size in FireData and the padding size for outgoing packets.
            this.encryptBlockSize = 8;
            this.decryptBlockSize = 8;

            this.DhGroupPrime = null;
            this.DhGenerator = null;
            this.DhPrivateValue = null;
            this.DhPublicE = null;
            this.DhPublicF = null;
            this.DhSharedSecret = null;
            this.ExchangeHashAlgorithm = null;
            this.ExchangeHash = null;
            this.InitialExchangeHash = null;

            this.ClientIdentity = "";
            this.ServerIdentity = "";
            this.ClientKexInit = null;
            this.ServerKexInit = null;
            this.SessionId = null;

            // Existing channels and queued messages are discarded, and channel ids are allocated
            // from 0 again.
            this.LastChannelId = 0;
            this.Channels.Clear();
            this.receivedPackets.Clear();

            // The version exchange must finish before PerformKeyExchange sends KEXINIT.
            this.ResetTimeout();
            this.SendVersionExchange();
            this.PerformKeyExchange();
        }

        protected internal void SendVersionExchange() {
            // The hook runs before the line is written, with the same LocalVersion.
            this.SendVersionString(this.LocalVersion);
            this.LogMessage("Sending local version: \"" + this.LocalVersion + "\".");
            this.SendTextLine(LocalVersion);
            // While single-line mode is on, FireData returns at once, so incoming bytes are read
            // as lines through ReadResponseLine instead of as packets.
            this.SetSendBuffer(ConnectionBase.CrLfBytes);
            this.SetSingleLineMode(true);

            string remoteVersion = null;
            // Lines that do not match are either fatal or, when FailOnBadVersion is false,
            // reported through RaiseError before the next line is read.
            while (true) {
                remoteVersion = this.ReadResponseLine();
                if (StringToText(remoteVersion)) {
                    break;
                }

                string message = "Unrecognized remote SSH version string format: " + remoteVersion;
                ServerException error = new ServerException(1002, message);
                if (this.FailOnBadVersion == (true)) {
                    throw error;
                }

                ((ConnectionBase)this).RaiseError(error);
            }

            this.LogMessage("Read remote version string: \"" + remoteVersion + "\".");
            this.ReceiveVersionString(remoteVersion);
            // Switching single-line mode off lets FireData parse binary packets from here on.
            this.SetSingleLineMode(false);
            this.SetSendBuffer(ConnectionBase.EmptyBytes);
        }

        protected internal void StartKeyExchange() {
            this.LogMessage("Preparing algorithm negotiation.");
            // KEXINIT is message type 20. Its fields follow the SSH transport standard: j(16),
            // then ten comma-joined name-lists, a boolean and a final value.
            ByteWriter message = CreateMessage(((byte)(20)));

            message.j(16);
            message.b(ByteUtilities.a(this.keyExchangeAlgorithms, ","));
            message.b(ByteUtilities.a(this.hostKeyAlgorithms, ","));
            // The same local list is offered for both directions of encryption, MAC and
            // compression.
            message.b(ByteUtilities.a(this.encryptionAlgorithms, ","));
            message.b(ByteUtilities.a(this.encryptionAlgorithms, ","));
            message.b(ByteUtilities.a(this.macAlgorithms, ","));
            message.b(ByteUtilities.a(this.macAlgorithms, ","));
            message.b(ByteUtilities.a(this.compressionAlgorithms, ","));
            message.b(ByteUtilities.a(this.compressionAlgorithms, ","));
            // The two language lists are sent empty.
            message.b("");
            message.b("");
            // False says no guessed key exchange packet follows, which matches ProcessKexInit
            // rejecting one from the peer.
            message.a(false);
            message.a(ConnectionBase.EmptyBytes);

            // The hook receives the bytes from l(5) before the message is sent.
            this.SendKexInit(message.l(5));
            // Set before the send so the NEWKEYS check and ordinary senders see an exchange in
            // progress.
            this.kexState = 0;
            this.LogMessage("Sending local enabled algorithm list.");
            // Sent with sendNow true because kexState is now 0 and an ordinary send would wait
            // forever.
            this.EncryptAndSendPacket(message, true);
        }

        public void SetSessionId( byte[] sessionId ) {
            this.SessionId = sessionId;
        }

        public BigInteger GetExchangeValue1() {
            return this.DhPublicE;
        }

        public BigInteger GetExchangeValue2() {
            return this.DhPublicF;
        }

        public BigInteger GetSharedSecret() {
            return this.DhSharedSecret;
        }

        public void SetSharedSecretHex( string hex ) {
            // Despite the names, these two methods read and write DhPrivateValue, using radix 16.
            // Setting a value also sends the derived exchange value through SetDhPrivateValue.
            this.SetDhPrivateValue(new BigInteger(hex, 16));
        }

        public string GetSharedSecretHex() {
            // Returns an empty string when no private value is set.
            return ((this.DhPrivateValue == null ? "" : this.DhPrivateValue.k(16)));
        }

        public void InitializeDhGroup() {
            int bits = 0;
            string message;

            try {
                // Only two key exchange names are handled here. Each sets a built-in prime,
                // generator 2, a bit size of 1024 or 2048, and a hash created for "SHA1". Any
                // other name leaves bits at 0.
                if (this.KeyExchangeAlgorithm.Equals(AlgorithmNames.bz)) {
                    this.DhGroupPrime = new BigInteger(AlgorithmNames.bq, 16);
                    this.DhGenerator = new BigInteger("2", 10);
                    bits = 1024;
                    this.ExchangeHashAlgorithm = CryptoHelper.c("SHA1");
                }
                else if (this.KeyExchangeAlgorithm.Equals(AlgorithmNames.b0)) {
                    this.DhGroupPrime = new BigInteger(AlgorithmNames.bs, 16);
                    this.DhGenerator = new BigInteger("2", 10);
                    bits = 2048;
                    this.ExchangeHashAlgorithm = CryptoHelper.c("SHA1");
                }
            }
            catch (System.Security.Cryptography.CryptographicException ex) {
                message = "Cannot generate X: " + ServerException.GetMessage(ex);
                throw new ServerException(1006, message);
            }

            // The private value is built from bits / 8 bytes from CryptoHelper.a: 128 bytes for
            // 1024 and 256 for 2048.
            this.SetDhPrivateValue(new BigInteger(CryptoHelper.a(bits / 8)));
        }

        public void SetDhPrivateValue( BigInteger value ) {
            this.DhPrivateValue = value;
            // DhGenerator and DhGroupPrime must already be set, as InitializeDhGroup does, before
            // the value sent to the peer is computed.
            this.SendKeyExchangeValue(this.DhGenerator.b(this.DhPrivateValue, this.DhGroupPrime));
        }

        protected internal virtual void ProcessKexInit( ByteWriter packet ) 
        {
            this.LogMessage("Reading remote enabled algorithm list.");
            // The whole payload goes to the hook before parsing starts.
            this.ReceiveKexInit(packet.e());
            // o(16) is called before the name-lists are read, matching the j(16) written by
            // StartKeyExchange.
            packet.o(16);
            // The eight lists are read in the order StartKeyExchange writes them, and each is
            // matched against the corresponding local list through NegotiateAlgorithm.
            this.KeyExchangeAlgorithm = this.NegotiateAlgorithm(this.keyExchangeAlgorithms, ByteUtilities.e(packet.a(), ","), "key exchange");
            this.HostKeyAlgorithm = this.NegotiateAlgorithm(this.hostKeyAlgorithms, ByteUtilities.e(packet.a(), ","), "server host key");
            // Both directions of encryption are chosen from the same local encryptionAlgorithms
            // list but from separate remote lists.
            this.ClientEncryptionAlgorithm = this.NegotiateAlgorithm(this.encryptionAlgorithms, ByteUtilities.e(packet.a(), ","), "client encryption");
            this.EncryptionServer = this.NegotiateAlgorithm(this.encryptionAlgorithms, ByteUtilities.e(packet.a(), ","), "server encryption");
            this.ClientMacAlgorithm = this.NegotiateAlgorithm(this.macAlgorithms, ByteUtilities.e(packet.a(), ","), "client MAC");
            this.MacServer = this.NegotiateAlgorithm(this.macAlgorithms, ByteUtilities.e(packet.a(), ","), "server MAC");
            this.CompressionClient = this.NegotiateAlgorithm(this.compressionAlgorithms, ByteUtilities.e(packet.a(), ","), "client compression");
            this.CompressionServer = this.NegotiateAlgorithm(this.compressionAlgorithms, ByteUtilities.e(packet.a(), ","), "server compression");
            // The two language lists are read and discarded.
            packet.a();
            packet.a();
            bool guessedPacketFollows = packet.g();
            // A peer that announces a guessed packet is refused with 1004 instead of having that
            // packet skipped.
            if (guessedPacketFollows) {
                string message = "Guessed packets are unsupported.";
                throw new ServerException(1004, message);
            }

            this.LogMessage("Algorithm negotiation complete.");
        }

        /// <summary>
        /// Sets whether the local keys are activated after the remote keys,
        /// when the remote SSH_MSG_NEWKEYS message arrives.
        /// </summary>
        public void SetEncryptionActive( bool value ) 
        {
            this.EncryptionActive = value;
        }

        /// <summary>
        /// Returns true if the local keys are activated after the remote keys.
        /// </summary>
        public bool IsEncryptionActive() {
            return this.EncryptionActive;
        }

        /// <summary>
        /// Compared against bytesSinceRekey after each packet sent or received while keys are
        /// active. A value of 0 or below triggers at the first counted packet.
        /// </summary>
        public void SetRekeyThreshold( long value ) {
            this.rekeyThreshold = value;
        }

        public long GetRekeyThreshold() {
            return this.rekeyThreshold;
        }

        /// <summary>
        /// Starts the key exchange and waits until the new keys are in use.
        /// </summary>
        protected internal void PerformKeyExchange() {
            string message;
            object syncRoot;
            System.Threading.Monitor.Enter(syncRoot = ((ConnectionBase)(this)).SyncRoot);

            try {
                this.LogMessage("Beginning key exchange.");
                // StartKeyExchange sets kexState to 0, and the loop then waits until inbound
                // handling brings it to 4.
                this.StartKeyExchange();
                // SetKeepOpen(true) is called once the key exchange has started. The constructor
                // set it to false.
                this.SetKeepOpen(true);

                // The connection is checked before every wait, so a dropped peer ends the loop
                // with 1001.
                while (!(kexState == 4)) {
                    if (!this.IsConnected()) {
                        message = "Other end disconnected during key negotiation.";
                        throw new ServerException(1001, message);
                    }

                    this.WaitForTimeout();
                }
            }
            finally {
                System.Threading.Monitor.Exit(syncRoot);
            }
        }

        protected internal void ComputeExchangeHash() {
            ByteWriter writer;
            bool isGroupExchange;
            string message;

            // The derived class resets its hash state before the input is built.
            this.ResetExchangeHash();
            writer = new ByteWriter();
            // The input order is client identity, server identity, client KEXINIT, server KEXINIT,
            // then SessionId, followed by the key exchange values.
            writer.b(this.ClientIdentity);
            writer.b(this.ServerIdentity);
            writer.a(this.ClientKexInit);
            writer.a(this.ServerKexInit);
            writer.a(this.SessionId);
            // Group-exchange names add the size request and the group itself before the public
            // values.
            isGroupExchange = AlgorithmNames.f(this.KeyExchangeAlgorithm);
            if (isGroupExchange) {
                // With FixedGroup, only MinGroupBits is hashed. Otherwise the preferred, minimum
                // and maximum sizes are hashed in that order.
                if (this.FixedGroup == (false)) {
                    writer.h(this.PreferredGroupBits);
                }

                writer.h(this.MinGroupBits);

                if (this.FixedGroup == (false)) {
                    writer.h(this.MaxGroupBits);
                }

                // The prime, the generator, both public values and the shared secret are all
                // written using the byte form from q().
                writer.a(this.DhGroupPrime.q());
                writer.a(this.DhGenerator.q());
                writer.a(this.DhPublicE.q());
                writer.a(this.DhPublicF.q());
                writer.a(this.DhSharedSecret.q());
            }
            else {
                // For fixed-group names, the prime and generator are not hashed, only the two
                // public values and the shared secret.
                writer.a(this.DhPublicE.q());
                writer.a(this.DhPublicF.q());
                writer.a(this.DhSharedSecret.q());
            }

            try {
                this.ExchangeHash = (this.ExchangeHashAlgorithm.ComputeHash(writer.e()));
            }
            catch (System.Security.Cryptography.CryptographicException ex) {
                message = "Failed to generate exchange hash: " + ServerException.GetMessage(ex);
                throw new ServerException(1011, message);
            }

            // The first hash of the session is kept separately and reused by DeriveKey after later
            // re-keys, while ExchangeHash tracks the latest one.
            if (this.InitialExchangeHash == (null)) {
                this.InitialExchangeHash = (this.ExchangeHash);
            }
        }

        /// <summary>
        /// Calculates and returns the current exchange hash value.
        /// </summary>
        public byte[] GetExchangeHash() 
        {
            // Computed lazily, so the Diffie-Hellman values must be set before the first call.
            if (this.ExchangeHash == null) {
                this.ComputeExchangeHash();
            }

            return this.ExchangeHash;
        }

        public byte[] GetInitialExchangeHash() {
            if (this.InitialExchangeHash == null) {
                this.ComputeExchangeHash();
            }

            return this.InitialExchangeHash;
        }

        public byte[] GetSessionId() {
            return this.SessionId;
        }

        protected internal void DeriveKeys() {
            // Letters A to F select the six values: A and B for the two initial IVs, C and D for
            // the two encryption keys, E and F for the two integrity keys, client direction first.
            this.InitialIvClient = this.DeriveKey('A', CipherKeySizes.GetCipherKeyBits(this.ClientEncryptionAlgorithm));
            this.EncryptionKeyClient = this.DeriveKey('C', CipherKeySizes.GetCipherKeyBytes(this.ClientEncryptionAlgorithm));
            this.IntegrityKeyClient = this.DeriveKey('E', CipherKeySizes.GetMacKeyLength(this.ClientMacAlgorithm, this.useBugCompatibleHmac));
            this.InitialIvServer = this.DeriveKey('B', CipherKeySizes.GetCipherKeyBits(this.EncryptionServer));
            this.EncryptionKeyServer = this.DeriveKey('D', CipherKeySizes.GetCipherKeyBytes(this.EncryptionServer));
            this.IntegrityKeyServer = this.DeriveKey('F', CipherKeySizes.GetMacKeyLength(this.MacServer, this.useBugCompatibleHmac));
        }

        public byte[] DeriveKey( char letter, int length ) 
        {
            try {
                // The first block hashes the shared secret, the current exchange hash, the letter
                // and the first exchange hash of the session.
                byte[] key = new byte[length];
                byte[] exchangeHash = this.GetExchangeHash();
                byte[] sharedSecret = this.DhSharedSecret.q();
                ByteWriter writer = new ByteWriter();
                writer.a(sharedSecret);
                writer.b(exchangeHash);
                writer.a(((byte)(letter)));
                writer.b(this.InitialExchangeHash);
                byte[] digest = this.ExchangeHashAlgorithm.ComputeHash(writer.e());
                // The first digest may be longer than needed, so only length bytes are copied.
                int filled = System.Math.Min(digest.Length, length);
                ArrayCopier.a(digest, 0, key, 0, filled);

                // Longer keys are extended by hashing the shared secret, the exchange hash and all
                // key bytes so far. For example, a 32-byte key with a 20-byte digest takes 20
                // bytes, then 12 from the second digest.
                while (filled < key.Length) {
                    writer = new ByteWriter();
                    writer.a(sharedSecret);
                    writer.b(exchangeHash);
                    writer.b(key, 0, filled);
                    digest = this.ExchangeHashAlgorithm.ComputeHash(writer.e());
                    ArrayCopier.a(digest, 0, key, filled, System.Math.Min(length - filled, digest.Length));
                    // filled may pass length, which ends the loop; the copy above never writes
                    // past the key.
                    filled += digest.Length;
                }

                return key;
            }
            catch (System.Security.Cryptography.CryptographicException ex) {
                string message;
                var parts = new[] {
                    "Failed to calculate key \'", letter.ToString(), "\': ", ServerException.GetMessage(ex)
                };

                message = string.Concat(parts);
                throw new ServerException(1012, message);
            }
        }

        protected internal void SetupEncryption( string cipherName, byte[] iv, byte[] key, string macName, byte[] macKey, string compression ) 
        {
            int truncatedIndex;
            string message;
            try {
                // Cleared first so that, for a non-counter cipher, the outbound counter stays
                // null. CreateCipher sets it again for -ctr names.
                this.DecryptionIvCopy = null;
                this.encryptor = this.CreateCipher(cipherName, 1, key, iv);
                this.encryptBlockSize = CryptoHelper.b(this.encryptor);

                // "none" disables the outbound MAC. Otherwise a keyed hash is built from the first
                // two hyphen-separated parts of the name.
                if (macName.Equals("none") == (true)) {
                    this.sendMac = null;
                    this.sendMacLength = 0;
                }
                else {
                    this.sendMac = CryptoHelper.b(ByteUtilities.a("", ByteUtilities.e(macName, "-"), 0, 2));
                    CryptoHelper.a(this.sendMac, macKey);
                    this.sendMacLength = CryptoHelper.b(((System.Security.Cryptography.HashAlgorithm)(this.sendMac)));
                    // A name containing -96 fixes the MAC at 96 bits, and the division below gives
                    // 96 / 8 = 12 bytes.
                    truncatedIndex = macName.IndexOf("-96");
                    if (truncatedIndex > -1) {
                        this.sendMacLength = 96;
                    }

                    // The size above is in bits, so it is converted to bytes here.
                    this.sendMacLength /= 8;
                }

                // Only "zlib" enables compression. A new deflater and a cleared compressHeaderSent
                // start a fresh stream, so ZlibHeader goes out again with the next packet.
                if (compression.Equals("zlib") == (true)) {
                    this.deflater = new ZlibDeflater();
                    this.compressBuffer = new byte[ConnectionBase.MaxBufferSize];
                }
                else {
                    this.deflater = null;
                    this.compressBuffer = null;
                }

                this.compressHeaderSent = false;
            }
            catch (System.Security.Cryptography.CryptographicException ex) {
                message = "Error calculating encryption keyset: " + ServerException.GetMessage(ex);
                throw new ServerException(1006, message);
            }
        }

        protected internal System.Security.Cryptography.ICryptoTransform CreateCipher( string cipherName, int direction, byte[] key, byte[] iv ) 
        {
            System.Security.Cryptography.SymmetricAlgorithm algorithm = null;
            bool counterMode = false;
            byte[] cipherIv = iv;

            // A -ctr suffix selects counter mode: the name without its last four characters picks
            // the block cipher, which then runs in ECB with no IV. The IV is copied to serve as
            // the counter.
            if (cipherName.EndsWith("-ctr") == true) {
                // Counter mode is refused when FIPS mode is on.
                if (ConnectionBase.UseFipsCompliant == (true)) {
                    throw new ServerException(ConnectionBase.ErrorCode702, "Could not create symmetric algorithm: " + cipherName + ". Not supported in FIPS mode.");
                }

                // For example, a name ending in -ctr with 10 characters leaves its first 6.
                cipherName = ByteUtilities.a(cipherName, 0, (cipherName.Length - 4));

                algorithm = CryptoHelper.f(cipherName);
                CryptoHelper.a(algorithm, System.Security.Cryptography.CipherMode.ECB);
                cipherIv = null;
                counterMode = true;
            }
            else {
                algorithm = CryptoHelper.f(cipherName);
                CryptoHelper.a(algorithm, System.Security.Cryptography.CipherMode.CBC);
            }

            // Padding is turned off because the SSH packet is already padded to the block size.
            CryptoHelper.a(algorithm, System.Security.Cryptography.PaddingMode.None);

            // Direction 0 comes from SetupDecryption. In counter mode it still creates an
            // encryptor, because the counter is encrypted to make the keystream in both
            // directions. In CBC mode it creates a decryptor.
            if (direction == (0)) {
                if (counterMode == (true)) {
                    this.EncryptionIvCopy = (byte[])iv.Clone();
                    return algorithm.CreateEncryptor(key, cipherIv);
                }
                else {
                    this.EncryptionIvCopy = null;
                    return algorithm.CreateDecryptor(key, cipherIv);
                }
            }
            else {
                // Direction 1 comes from SetupEncryption. Its counter goes to DecryptionIvCopy,
                // the field that EncryptAndSendPacket passes to TransformBlocks.
                if (counterMode == (true)) {
                    this.DecryptionIvCopy = (byte[])iv.Clone();
                }
                else {
                    this.DecryptionIvCopy = null;
                }

                return algorithm.CreateEncryptor(key, cipherIv);
            }
        }

        protected internal void SetupDecryption( string cipherName, byte[] iv, byte[] key, string macName, byte[] macKey, string compression ) 
        {
            int truncatedIndex;
            string message;
            try {
                // Cleared so a non-counter inbound cipher leaves the inbound counter null.
                // CreateCipher refills it for -ctr names.
                this.EncryptionIvCopy = null;
                this.decryptor = this.CreateCipher(cipherName, 0, key, iv);
                this.decryptBlockSize = CryptoHelper.b(this.decryptor);

                if (macName.Equals("none") == (true)) {
                    this.receiveMac = null;
                    this.receiveMacLength = 0;
                }
                else {
                    this.receiveMac = CryptoHelper.b(ByteUtilities.a("", ByteUtilities.e(macName, "-"), 0, 2));
                    CryptoHelper.a(this.receiveMac, macKey);
                    this.receiveMacLength = CryptoHelper.b(((System.Security.Cryptography.HashAlgorithm)(this.receiveMac)));
                    truncatedIndex = macName.IndexOf("-96");
                    if (truncatedIndex > -1) {
                        this.receiveMacLength = 96;
                    }

                    this.receiveMacLength /= 8;
                }

                // Resized to the new MAC length so FireData can collect exactly that many bytes
                // after each packet.
                this.receivedMac = new byte[this.receiveMacLength];

                if (compression.Equals("zlib") == (true)) {
                    this.inflater = new ZlibInflater();
                    this.decompressBuffer = new byte[ConnectionBase.MaxBufferSize];
                }
                else {
                    this.inflater = null;
                    this.decompressBuffer = null;
                }

                this.compressHeaderChecked = false;
            }
            catch (System.Security.Cryptography.CryptographicException ex) {
                message = "Error calculating decryption keyset: " + ServerException.GetMessage(ex);
                throw new ServerException(1006, message);
            }
        }

        protected internal int TransformBlocks( System.Security.Cryptography.ICryptoTransform transform, byte[] counter, byte[] input, int inputOffset, int count, byte[] output, int outputOffset ) {
            int remaining;
            byte[] keyStream;
            int i;

            // A non-null counter means counter mode. The counter block is encrypted into a
            // keystream block, which is XORed with one input block and written to output. The
            // count must be a multiple of the counter length, as both callers ensure.
            if (counter != null) {
                // Counter mode: encrypt the counter block and XOR it with the input,
                // one block at a time.
                remaining = count;
                keyStream = new byte[counter.Length];
                while (remaining > 0) {
                    // Input and output may be the same array; each block is read before it is
                    // overwritten.
                    transform.TransformBlock(counter, 0, counter.Length, keyStream, 0);

                    for (i = 0; i < counter.Length; i++) {
                        output[outputOffset + i] = (byte)(keyStream[i] ^ input[inputOffset + i]);
                    }

                    outputOffset += counter.Length;
                    inputOffset += counter.Length;
                    remaining -= counter.Length;

                    // The counter advances after every block, and it persists in the shared array
                    // between calls, so the next packet continues from it.
                    this.IncrementCounter(counter);
                }

                return count;
            }
            else {
                // Without a counter, this is a plain block transform whose return value is the
                // number of bytes written.
                return transform.TransformBlock(input, inputOffset, count, output, outputOffset);
            }
        }

        private void IncrementCounter( byte[] counter ) {
            // The counter starts at its last four bytes, and a carry moves toward the front four
            // bytes at a time. For example, with a 16-byte counter whose bytes 12–15 are at
            // uint.MaxValue, those bytes become 0 and bytes 8–11 are incremented.
            int index = counter.Length - 4;

            while (index > 0) {
                long word = ByteUtilities.b(counter, index, 4);
                word++;
                if (word > uint.MaxValue) {
                    word = 0;
                    ByteUtilities.b(word, counter, index, 4);
                }
                else {
                    ByteUtilities.b(word, counter, index, 4);
                    break;
                }

                index -= 4;
            }
        }

        protected internal int GetKeySize() {
            // Returns 0 when there is no certificate or when i() is false. Otherwise it returns
            // ab(), the same value GetKeyParameters uses to choose RSA.
            if (!(this.certificate == null ? false : this.certificate.i())) {
                return 0;
            }

            return this.certificate.ab();
        }

        protected internal byte[] GetHostKeyBlob() 
        {
            ByteWriter writer = new ByteWriter();
            object keyParameters = GetKeyParameters(this.certificate);

            // RSA blobs hold the algorithm name, the exponent and the modulus. DSA blobs hold the
            // name, P, Q, G and Y. Each number is rebuilt as a positive BigInteger so its byte
            // form from q() is used.
            if (keyParameters is System.Security.Cryptography.RSAParameters) {
                System.Security.Cryptography.RSAParameters rsaParameters = ((System.Security.Cryptography.RSAParameters)(keyParameters));
                writer.b(AlgorithmNames.cj);
                writer.a(new BigInteger(1, rsaParameters.Exponent).q());
                writer.a(new BigInteger(1, rsaParameters.Modulus).q());
            }
            else {
                System.Security.Cryptography.DSAParameters dsaParameters = ((System.Security.Cryptography.DSAParameters)(keyParameters));
                writer.b(AlgorithmNames.ck);
                writer.a(new BigInteger(1, dsaParameters.P).q());
                writer.a(new BigInteger(1, dsaParameters.Q).q());
                writer.a(new BigInteger(1, dsaParameters.G).q());
                writer.a(new BigInteger(1, dsaParameters.Y).q());
            }

            return writer.e();
        }

        public SshChannel OpenDirectChannel( string host, int port, string originatorHost, int originatorPort ) {
            // Allocates a direct-tcpip channel id and then sends the open request for it.
            SshChannel channel = this.OpenDirectTcpChannel();
            this.ConfigureDirectChannel(channel, host, port, originatorHost, originatorPort);
            return channel;
        }

        public void ConfigureDirectChannel( SshChannel channel, string host, int port, string originatorHost, int originatorPort ) {
            // The argument order must match SendChannelOpen, which reads a host string, a port
            // int, an originator host string and an originator port int.
            object[] args = new object[4];
            args[0] = host;
            args[1] = port;
            args[2] = originatorHost;
            args[3] = originatorPort;

            this.SendChannelOpen(channel, args);
        }

        protected internal SshChannel OpenChannelOfType( string channelType ) 
        {
            return this.OpenChannelWithArgs(channelType, (object[])(null));
        }

        protected internal SshChannel OpenChannelWithArgs( string channelType, object[] args ) 
        {
            // The channel is registered in Channels before the open is sent, so the confirmation
            // can find it by local id.
            SshChannel channel = this.CreateChannel(channelType);
            this.SendChannelOpen(channel, args);
            return channel;
        }

        public void SendChannelOpen( SshChannel channel, object[] args ) 
        {
            string channelType = channel.GetChannelType();
            ByteWriter message = CreateMessage(((byte)(90)));
            message.b(channelType);
            message.h(channel.GetLocalId());
            message.h(channel.GetLocalWindow());
            message.h(channel.GetLocalMaxPacket());

            // Only the two TCP forwarding types carry the four extra fields. For them, args must
            // be non-null and typed as expected, or the casts fail.
            if (ByteUtilities.d(channelType, "direct-tcpip") || ByteUtilities.d(channelType, "forwarded-tcpip")) {
                message.b(((string)(args[0])));
                message.h(((int)(args[1])));
                message.b(((string)(args[2])));
                message.h(((int)(args[3])));
            }

            ByteWriter reply;
            var replyTypes = new byte[] {
                91,
                92
            };
            // Waits for CHANNEL_OPEN_CONFIRMATION (91) or CHANNEL_OPEN_FAILURE (92).
            reply = this.SendAndWaitForReply(message, replyTypes);
            switch (ReadMessageType(reply)) {
                case 91: {
                    // The id that ReceiveChannelMessage reads here is looked up among the local
                    // ids.
                    channel = this.ReceiveChannelMessage(reply, false);
                    // The three values that follow in the confirmation are passed to
                    // SetRemoteLimits.
                    channel.SetRemoteLimits(reply.b(), reply.i(4), reply.b());
                    this.LogMessage("Successfully opened \"" + channel.GetChannelType() + "\" channel [" + channel.GetDescription() + "].");
                    this.OnChannelOpened(channel);
                    break;
                }
                case 92: {
                    channel = this.ReceiveChannelMessage(reply, false);
                    // On refusal, the channel is removed using GetDescription() as the key before
                    // error 1020 is raised.
                    this.Channels.Remove(channel.GetDescription());
                    throw new ServerException(1020, "Could not open channel.");
                }
            }
        }

        public SshChannel OpenDirectTcpChannel() {
            return this.CreateChannel("direct-tcpip");
        }

        public virtual SshChannel CreateChannel( string channelType ) 
        {
            // Probes ids upward from LastChannelId, wrapping modulo MaxChannelCount. For example,
            // with ids 4 and 5 taken and LastChannelId 4, it returns 6; once the probe comes back
            // to LastChannelId, every id is taken.
            int channelId = this.LastChannelId;
            while (PlatformUtil.GetDictionaryValue(this.Channels, "" + channelId) != null) {
                channelId = (channelId + 1) % MaxChannelCount;
                if (channelId == this.LastChannelId) {
                    throw new ServerException(1020, "No channels available.");
                }
            }
            this.LastChannelId = channelId;

            this.LogMessage("Attempting to open \"" + channelType + "\" channel [" + channelId + "].");

            SshChannel channel = new SshChannel(this, channelType, "" + channelId);
            // The new channel gets the transport's current window and packet limits.
            channel.SetLocalLimits(channelId, maxWindowSize, maxPacketSize);
            // Keys in Channels are the decimal text of the local id, which is why lookups
            // elsewhere build strings from numbers.
            PlatformUtil.SetDictionaryValue(this.Channels, ("" + channelId), channel);
            return channel;
        }

        protected internal SshChannel GetChannel( string channelId ) {
            // An unknown id raises 1021 instead of returning null.
            if (!Channels.ContainsKey(channelId)) {
                throw new ServerException(1021, "Invalid channel id.");
            }

            return ((SshChannel)(PlatformUtil.GetDictionaryValue(this.Channels, channelId)));
        }

        protected internal SshChannel ReceiveChannelMessage( ByteWriter packet, bool consumeWindow ) {
            // The id read from the message is turned into text to match the keys of Channels.
            string channelId = "" + packet.b();
            string message;
            SshChannel channel;
            int dataLength;

            if (!this.Channels.ContainsKey(channelId)) {
                message = "Received channel message with an invalid channel id.";
                throw new ServerException(1023, message);
            }

            channel = ((SshChannel)(PlatformUtil.GetDictionaryValue(this.Channels, channelId)));
            // For data messages, the local window is charged by the amount from c(). When it drops
            // to zero or below, a WINDOW_ADJUST is sent at once.
            if (!(consumeWindow == (false))) {
                dataLength = packet.c();
                channel.ConsumeLocalWindow(dataLength);

                if (channel.GetLocalWindow() <= 0) {
                    this.SendWindowAdjust(channel);
                }
            }

            return channel;
        }

        protected internal void SendWindowAdjust( SshChannel channel ) 
        {
            // Tops the window back up to maxWindowSize. For example, a window of 0 gives an adjust
            // of 1,048,576, and a window of −100 gives 1,048,676.
            int amount = maxWindowSize - channel.GetLocalWindow();
            ByteWriter message = CreateMessage(((byte)(93)));
            message.h(channel.GetRemoteId());
            message.h(amount);
            this.SendPacket(message);
            // The local window is raised only after the adjust has been sent.
            channel.AddLocalWindow(amount);
        }

        public void CloseCurrentChannel() {
            // Closes the channel whose id was most recently allocated by CreateChannel.
            this.CloseChannel(this.GetChannel("" + this.LastChannelId));
        }

        public void CloseChannel( SshChannel channel ) {
            // Sends EOF before CLOSE through the channel.
            channel.SendEof();
            channel.SendClose();
        }

        protected internal void RequestService(string serviceName) {
            this.LogMessage("Requesting service: \"" + serviceName + "\".");
            // SERVICE_REQUEST is type 5. The call waits for SERVICE_ACCEPT, type 6.
            ByteWriter message = CreateMessage(((byte)(5)));
            message.b(serviceName);

            this.SendAndWaitForType(message, ((byte)(6)));
            this.LogMessage("Service request \"" + serviceName + "\" accepted.");
        }

        private string NegotiateAlgorithm( string[] localAlgorithms, string[] remoteAlgorithms, string purpose ) 
        {
            // Logs the selected algorithm. A null result becomes error 1003, whose message lists
            // what the remote side offered.
            string selected = this.SelectAlgorithm(localAlgorithms, remoteAlgorithms);
            string message;
            if (selected == null) {
                message = "Could not negotiate " + purpose + " algorithm. Remote host supports the following algorithms: \"" + ByteUtilities.a(remoteAlgorithms, ",") + "\".";
                throw new ServerException(1003, message);
            }

            this.LogMessage("Selected " + purpose + " algorithm \"" + selected + "\".");
            return selected;
        }

        protected internal static string FindCommonAlgorithm( string[] preferred, string[] supported ) 
        {
            int i = 0;
            // The outer loop walks the preferred list, so its order wins. For example, preferred
            // {x, y} against supported {y, x} returns x. Null means there is no common entry.
            while (i < preferred.Length) {
                int j = 0;
                while (j < supported.Length) {
                    if (ByteUtilities.d(preferred[i], supported[j])) {
                        return preferred[i];
                    }

                    j++;
                }

                i++;
            }

            return null;
        }

        /// <summary>
        /// Reads and returns transport layer message type field.
        /// </summary>
        /// <returns>The message type field of the packet.</returns>
        public static int ReadMessageType( ByteWriter packet ) 
        {
            // The message type is the first byte of the payload given to DispatchMessage and
            // WaitForPacket. EncryptAndSendPacket places it there through the five-byte header
            // reserved by CreateMessage.
            return ((int)(packet.b(0)));
        }

        protected internal virtual void OnWindowAdjust( SshChannel channel, int amount) 
        {
            // Raises the remote window, which lets a sender blocked in SendChannelData continue.
            channel.AddRemoteWindow(amount);
        }

        protected internal virtual bool DispatchMessage( ByteWriter packet ) 
        {
            SshChannel channel = null;
            string requestType;
            bool wantReply;
            bool[] accepted;
            ByteWriter reply;
            string message;
            int reasonCode;
            string description;

            // Returns true for the types handled here. Any other type returns false, and FireData
            // then queues the message for ReceivePacket.
            switch (ReadMessageType(packet)) {
                // CHANNEL_DATA: the channel is looked up and its window charged before the data
                // callback.
                case 94: {
                    this.OnChannelData(this.ReceiveChannelMessage(packet, true), packet);
                    break;
                }
                case 93: {
                    // WINDOW_ADJUST: the value read after the channel id is the amount added.
                    channel = this.ReceiveChannelMessage(packet, false);
                    this.OnWindowAdjust(channel, packet.b());
                    break;
                }
                // CHANNEL_REQUEST: the request type and want-reply flag follow the channel id.
                case 98: {
                    channel = this.ReceiveChannelMessage(packet, false);
                    requestType = packet.a();
                    wantReply = packet.g();
                    // Starts false, so a handler that does nothing rejects the request.
                    accepted = new bool[1];
                    this.OnChannelRequest(channel, requestType, packet, accepted);

                    // A reply goes out only when the peer asked for one: 99 for success, 100 for
                    // failure, addressed to the peer's channel id.
                    if (!(wantReply == (false))) {
                        reply = null;
                        if (!(accepted[0] == (false))) {
                            reply = CreateMessage(((byte)(99)));
                        }
                        else {
                            reply = CreateMessage(((byte)(100)));
                        }

                        reply.h(channel.GetRemoteId());
                        channel.SendPacket(reply);
                    }

                    // OnChannelRequestReply runs for accepted requests whether or not a reply was
                    // sent.
                    if (!(accepted[0] == (false))) {
                        this.OnChannelRequestReply(channel, requestType, packet);
                    }

                    break;
                }
                // Type 95 is charged against the local window like data, then handed to
                // OnChannelMessage.
                case 95: {
                    this.OnChannelMessage(this.ReceiveChannelMessage(packet, true), packet);
                    break;
                }
                // CHANNEL_EOF: the channel stays open; only the callback runs.
                case 96: {
                    channel = this.ReceiveChannelMessage(packet, false);
                    this.LogMessage("Reached end of data channel [" + channel.GetDescription() + "].");
                    this.OnChannelEndOfData(channel);
                    break;
                }
                case 20: {
                    // A KEXINIT in state 4 comes from the peer starting a re-key. The local
                    // KEXINIT is sent first, and the message is then processed like the reply to
                    // it.
                    if (kexState == 4) {
                        this.LogMessage("Server requested renegotiation of SSH session keys. Beginning key exchange.");
                        this.StartKeyExchange();
                    }
                    else if (!(kexState == 0)) {
                        message = "Received unexpected message SSH_MSG_KEXINIT during kex exchange.";
                        throw new ServerException(13003, message);
                    }

                    this.ProcessKexInit(packet);
                    // Marks algorithm negotiation as done; moving on from here is left to the
                    // derived class.
                    kexState = 1;
                    break;
                }
                case 21: {
                    // NEWKEYS is accepted only at state 3 and rejected with 13003 otherwise.
                    if (!(kexState == 3)) {
                        message = "Received unexpected message SSH_MSG_NEWKEYS.";
                        throw new ServerException(13003, message);
                    }

                    this.OnNewKeysReceived();
                    // OnKeysReady runs here only when EncryptionActive is set.
                    if (this.EncryptionActive == (true)) {
                        this.OnKeysReady();
                    }

                    this.LogMessage("Key exchange complete.");
                    kexState = 4;
                    // Re-key counting starts again from zero with the new keys.
                    this.bytesSinceRekey = 0;
                    break;
                }
                case 97: {
                    // CHANNEL_CLOSE: EOF and CLOSE are sent back, and the channel leaves the table
                    // before the callback, so the callback cannot look it up by id.
                    channel = this.ReceiveChannelMessage(packet, false);
                    this.CloseChannel(channel);
                    // Removed by the numeric local id turned into text, the key format used by
                    // CreateChannel.
                    this.Channels.Remove("" + channel.GetLocalId());
                    this.LogMessage("SSH channel [" + channel.GetDescription() + "] closed.");
                    this.OnChannelClosed(channel);
                    break;
                }
                // DISCONNECT: the reason code and description are logged, the third string is read
                // and dropped, and ConnectInternal(false, false) is called.
                case 1: {
                    reasonCode = packet.b();
                    description = packet.a();
                    packet.a();

                    this.LogMessage("Disconnected: [" + reasonCode + "] " + description);
                    base.ConnectInternal((false), (false));
                    break;
                }
                // Type 2 is consumed with no action, so it never reaches the queue.
                case 2: {
                    break;
                }
                // Unhandled types make the caller queue the message.
                default: {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Appends received bytes to the packet buffer and decrypts every
        /// complete block.
        /// </summary>
        /// <param name="data">The received bytes.</param>
        /// <param name="offset">The offset within the bytes.</param>
        /// <param name="count">The number of bytes to append.</param>
        private void AppendReceivedBytes( byte[] data, int offset, int count) 
        {
            System.Exception error;
            string message;
            try {
                // The bytes are appended at bytesReceived. A copy past the end of receiveBuffer is
                // wrapped as error 1015.
                ArrayCopier.a(data, offset, this.receiveBuffer, this.bytesReceived, count);
            }
            catch (System.Exception ex) {
                error = ex;
                message = "Packet processing failed: " + ServerException.GetMessage(error);
                throw new ServerException(error, 1015, message);
            }

            // The decrypt step below catches up on whole blocks only.
            this.bytesReceived += count;

            int blockBytes;
            if (!(this.decryptor == (null))) {
                // Rounds the undecrypted span down to whole blocks. For example, with 16-byte
                // blocks, 40 bytes received and 16 decrypted give 24 pending, so 16 more are
                // decrypted and 8 wait for more data.
                blockBytes = ((this.bytesReceived - this.bytesDecrypted) / this.decryptBlockSize) * this.decryptBlockSize;

                if (blockBytes > 0) {
                    try {
                        // Decrypts in place. For -ctr ciphers, EncryptionIvCopy holds the inbound
                        // counter.
                        this.bytesDecrypted += this.TransformBlocks(this.decryptor, this.EncryptionIvCopy, this.receiveBuffer, this.bytesDecrypted, blockBytes, this.receiveBuffer, this.bytesDecrypted);
                    }
                    catch (System.Exception ex) {
                        error = ex;
                        message = "Packet decryption failed: " + ServerException.GetMessage(error);
                        throw new ServerException(1015, message);
                    }
                }
            }
        }

        public override void FireData( byte[] data, bool endOfData ) 
        {
            // Every exception in packet handling, including those from DispatchMessage and its
            // callbacks, is caught at the end and stored with SetError, wrapped in a
            // ServerException if needed, instead of reaching the caller.
            try {
                int remaining, offset, count;
                byte[] grownBuffer, sequenceBytes, computedMac;
                int i;
                string error;
                byte[] payload;
                int position, header, flags, decompressedLength;
                ByteWriter packet;

                // During the version exchange, bytes are left for line reading.
                if (this.GetSingleLineMode() == (true)) {
                    return;
                }

                remaining = data.Length;
                offset = 0;

                while (remaining > 0) {
                    count = 0;

                    // State 0 starts a new packet by clearing the byte, MAC and length counters.
                    if (this.receiveState == 0) {
                        this.macBytesReceived = 0;
                        this.bytesDecrypted = 0;
                        this.bytesReceived = 0;
                        this.packetLength = 0;

                        this.receiveState = 1;
                    }

                    if (this.receiveState == 1) {
                        // Reads up to one block, so the length field can be decrypted on its own
                        // before the packet size is known.
                        count = System.Math.Min(remaining, this.decryptBlockSize - this.bytesReceived);
                        this.AppendReceivedBytes(data, offset, count);
                        offset += count;
                        remaining -= count;

                        // Not enough bytes for a block yet; the loop ends when data is used up,
                        // and the state carries over to the next call.
                        if (!(this.bytesReceived >= this.decryptBlockSize)) {
                            continue;
                        }

                        // The length field does not count itself, so 4 is added to get the whole
                        // packet size.
                        this.packetLength = ByteUtilities.b(this.receiveBuffer, 0) + 4;
                        // The length must be at least the larger of 16 and the block size, and at
                        // most the larger of 65,536 and maxPacketSize + 4 + 1 + 255 + 13. With the
                        // default 32,768 that sum is 33,041, so the upper bound is 65,536.
                        if (this.packetLength < System.Math.Max(MinPacketLength, this.decryptBlockSize) || this.packetLength > System.Math.Max(65536, this.maxPacketSize + LengthFieldSize + 1 + 255 + 13)) {
                            error = "SSH packet verification failed: invalid packet length " + this.packetLength + " (sequence number " + this.receiveSequence + ").";
                            throw new ServerException(1015, error);
                        }

                        // The buffer only grows, keeping the bytes already received and decrypted.
                        if (this.packetLength > this.receiveBuffer.Length) {
                            grownBuffer = new byte[this.packetLength];
                            ArrayCopier.a(this.receiveBuffer, 0, grownBuffer, 0, this.bytesReceived);
                            this.receiveBuffer = grownBuffer;
                        }

                        this.receiveState = 2;
                    }

                    if (this.receiveState == 2) {
                        // Reads the rest of the packet. AppendReceivedBytes decrypts each block as
                        // it completes.
                        count = System.Math.Min(remaining, this.packetLength - this.bytesReceived);
                        this.AppendReceivedBytes(data, offset, count);
                        offset += count;
                        remaining -= count;

                        if (!(this.bytesReceived >= this.packetLength)) {
                            continue;
                        }

                        // State 3 means the body is complete. Later calls skip states 1 and 2 and
                        // go straight to collecting MAC bytes.
                        this.receiveState = 3;
                    }

                    // MAC bytes follow the packet in the clear and can be split across calls.
                    // macBytesReceived keeps the position.
                    if (this.receiveMacLength > 0) {
                        count = System.Math.Min(remaining, this.receiveMacLength - this.macBytesReceived);
                        ArrayCopier.a(data, offset, this.receivedMac, this.macBytesReceived, count);

                        this.macBytesReceived += count;
                        offset += count;
                        remaining -= count;
                    }

                    if (!(this.macBytesReceived >= this.receiveMacLength)) {
                        continue;
                    }

                    // The MAC is checked over the sequence number and the decrypted packet. It is
                    // compared byte by byte over receiveMacLength, and any difference raises 1015.
                    if (!(this.receiveMac == (null))) {
                        this.receiveMac.Initialize();
                        sequenceBytes = ByteUtilities.a(this.receiveSequence);
                        this.receiveMac.TransformBlock(sequenceBytes, 0, sequenceBytes.Length, sequenceBytes, 0);
                        this.receiveMac.TransformBlock(this.receiveBuffer, 0, this.packetLength, this.receiveBuffer, 0);
                        this.receiveMac.TransformFinalBlock(ConnectionBase.EmptyBytes, 0, 0);

                        computedMac = CryptoHelper.a(((System.Security.Cryptography.HashAlgorithm)(this.receiveMac)));
                        for (i = 0; i < this.receiveMacLength; i++) {
                            if (!(computedMac[i] == this.receivedMac[i])) {
                                error = "SSH packet verification failed: HMAC mismatch (sequence number " + this.receiveSequence + ").";
                                throw new ServerException(1015, error);
                            }
                        }
                    }

                    // At least one payload byte, the message type, must remain after the five
                    // header bytes and the padding. For example, a 32-byte packet allows padding
                    // up to 26.
                    if (this.packetLength - 5 - this.receiveBuffer[4] < 1) {
                        error = "SSH packet verification failed: invalid padding length (sequence number " + this.receiveSequence + ").";
                        throw new ServerException(1015, error);
                    }

                    // The receive sequence advances only for packets that passed the checks.
                    this.receiveSequence++;
                    // The payload lies between the five header bytes and the padding.
                    payload = ByteUtilities.k(this.receiveBuffer, 5, (this.packetLength - 5 - this.receiveBuffer[4]));
                    position = 0;

                    if (!(this.inflater == (null))) {
                        // The first compressed payload of each stream must start with a zlib
                        // header. It is checked once, and its two bytes are skipped.
                        if (this.compressHeaderChecked == (false)) {
                            error = null;
                            header = payload[position++] & 255;
                            flags = payload[position++] & 255;
                            // The low four bits of the first byte must be 8, the first byte must
                            // be at most 127, bit 32 of the second byte must be clear, and the two
                            // bytes read as one 16-bit number must divide by 31.
                            if ((header & 15) != 8) {
                                error = "Unsupported compression algorithm, or stream is not in zlib format.";
                            }
                            else if (header > 127) {
                                error = "Unsupported LZ77 window size.";
                            }
                            else if ((flags & 32) == 32) {
                                error = "Dictionaries are not supported.";
                            }
                            else if (((header << 8) + flags) % 31 != 0) {
                                error = "FCHECK value is incorrect.";
                            }

                            if (!(error == null)) {
                                throw new ServerException(1016, error);
                            }

                            this.compressHeaderChecked = true;
                        }

                        // The remaining bytes are inflated into decompressBuffer until h() reports
                        // zero.
                        this.inflater.b(payload, position, (payload.Length - position));
                        decompressedLength = 0;
                        do {
                            decompressedLength += this.inflater.a(this.decompressBuffer, decompressedLength, (this.decompressBuffer.Length - decompressedLength));
                        }
                        while (this.inflater.h() > 0);

                        payload = ByteUtilities.k(this.decompressBuffer, 0, decompressedLength);
                    }

                    // Reset before dispatching, so the next bytes start a new packet even if
                    // handling throws.
                    this.receiveState = 0;
                    packet = new ByteWriter(payload);
                    packet.f();

                    this.LogPacket(packet, false);
                    // Handled messages stop here; the rest join the queue for ReceivePacket and
                    // WaitForPacket.
                    if (!(this.DispatchMessage(packet))) {
                        receivedPackets.Append(packet);
                    }

                    PlatformUtil.NotifyAllWaiters(((ConnectionBase)(this)).SyncRoot);
                    // Received packets count toward re-keying only while keys are active, just as
                    // sends do.
                    if (kexState == 4) {
                        this.bytesSinceRekey += this.packetLength;

                        if (this.bytesSinceRekey >= this.rekeyThreshold) {
                            this.LogMessage("Key renegotiation threshold exceeded. Beginning key renegotiation.");
                            this.StartKeyExchange();
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                ((ConnectionBase)(this)).SetError(((ex is ServerException) ? ((ServerException)(ex)) : new ServerException(ex)));
            }
        }

        /// <summary>
        /// Writes a hex dump of the packet to the log when packet logging is enabled.
        /// </summary>
        private void LogPacket(ByteWriter packet, bool outgoing) 
        {
            TextBuilder line, text;
            int start;
            byte[] bytes;
            int length, paddedLength, index, column;
            char display;

            // Nothing is formatted while packet logging is off.
            if (this.logPackets == (false)) {
                return;
            }

            line = new TextBuilder();
            text = new TextBuilder();

            line.AppendString(outgoing ? "Outgoing" : "Incoming");
            line.AppendString(" packet type ");
            // Outgoing messages skip the five bytes reserved by CreateMessage, so both directions
            // start the dump at the type byte.
            start = outgoing ? 5 : 0;
            bytes = packet.h();
            length = packet.c() - start;
            // Rounds up to whole rows of 16 and always adds padding. For example, 20 bytes give
            // 32, and exactly 32 bytes give 48, with a final blank row.
            paddedLength = length + (MinPacketLength - (length % MinPacketLength));

            line.AppendByte(bytes[start]);
            line.AppendString(".");

            index = 0;
            while (index < paddedLength) {
                line.AppendString(ConnectionBase.NewLine);
                line.AppendString(ByteUtilities.a((long)index, 4, true));
                line.AppendString("  ");

                text.Truncate(0);
                for (column = 0; column < MinPacketLength; column++, index++) {
                    if (index < length) {
                        line.AppendString(ByteUtilities.a((long)bytes[start + index], 1, true));
                        // Bytes 32 to 126 are shown as characters in the side column; all others
                        // are shown as a dot.
                        display = (bytes[start + index] >= 32 && bytes[start + index] <= 126) ? ((char)(bytes[start + index])) : '.';
                    }
                    else {
                        line.AppendString("  ");
                        display = ' ';
                    }

                    line.AppendChar(' ');
                    text.AppendChar(display);
                }

                line.AppendString("  ").AppendString(text.ToText());
            }

            this.LogMessage(line.ToText());
        }

        /// <summary>
        /// Called for CHANNEL_EOF. The default does nothing.
        /// </summary>
        protected internal virtual void OnChannelEndOfData( SshChannel channel ) {
        }

        /// <summary>
        /// Called for type 95 after the window has been charged. The default does nothing.
        /// </summary>
        protected internal virtual void OnChannelMessage( SshChannel channel, ByteWriter packet ) {
        }

        /// <summary>
        /// Put in front of the first deflated output of each outbound compressed stream.
        /// SetupEncryption clears compressHeaderSent, so it is sent again after a new key set.
        /// </summary>
        private static byte[] ZlibHeader = new byte[] {
            0x78,
            0x9c
        };

        /// <summary>
        /// Requires SSH-, a protocol version of 1.99 or 2.0, a hyphen, then any software version
        /// and comment text.
        /// </summary>
        protected internal static string VersionPatternText = "SSH-(1.99|2.0)-(.*)";

        /// <summary>
        /// Compiled once and shared by every instance through StringToText.
        /// </summary>
        private static RegexPattern versionPattern = new RegexPattern(VersionPatternText, 4);
    }
}

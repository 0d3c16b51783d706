using System;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
    internal class TlsConnection : PowerShellServer.core.ServerSession, IRecordLayer, IConnectionListener
    {
        private static string userAgent;

        private static string[] socks5Messages;

        private static string[] socks4Messages;

        private bool active;

        private static byte[] wildcardCertificate;

        private int connectionState = 0;

        private int proxyStep = 0;

        private int closeMode = 0;

        private bool receiving = true;

        private byte[] lineTerminator = ComponentBase.EmptyBytes;

        private int bufferSize = 2048;

        private int remotePort = 0;

        private string remoteHost = ComponentBase.NullMarker;

        protected internal int ErrorCode = 0;

        protected internal string HostName = StringDecryptor.DecryptString2(2062723258);

        private string boundAddress = StringDecryptor.DecodeString4(748154502);

        protected internal SocketConnection Transport = null;

        protected internal string PeerName = ComponentBase.NullMarker;

        private CipherContext authenticator = null;

        protected internal bool SecureMode = false;

        private string optionText = ComponentBase.NullMarker;

        protected internal ServerConfig certificateList = new ServerConfig();

        private byte[] proxyHeaders = ComponentBase.EmptyBytes;

        private ByteBuffer responseBuffer = new ByteBuffer();

        private ByteBuffer authBuffer = new ByteBuffer();

        private int contentLength = 0;

        private int bytesRead = 0;

        private byte[] statusLine = ComponentBase.EmptyBytes;

        private bool bindMode = false;

        private OutgoingDispatcher dispatcher = null;

        private bool queueEvents = false;

        private BufferedStreamBase dataStream = null;

        protected internal bool CompressionEnabled = true;

        private bool pauseReceiveOnActive = true;

        private bool writeBlocked = false;

        private int extraState = 0;

        private CryptoSession peerCertificate = null;

        internal string DefaultCharset = StringDecryptor.DecodeString2(838501865);

        internal int MaxLength = 255;

        internal int Timeout = 40;

        internal int ConnectMode = 0;

        internal int WindowSize = 0;

        private object sessionContext = null;

        private CacheStore sessionCache = null;

        public string Banner = StringDecryptor.DecodeString3(1452862013);

        private CryptoSession trustedCertificate = null;

        protected internal CryptoSession LocalEndpoint = null;

        protected internal int RetryCount = 0;

        private int securityMode = 3;

        protected internal int MaxRetries = 3;

        private bool clientMode = true;

        private bool requireCertificate = false;

        private bool clientAuth = false;

        private bool verifyChain = false;

        private bool acceptAnyCertificate = false;

        private IConnectionListener listener = null;

        protected internal string LastResponse = ComponentBase.NullMarker;

        private ITlsNotifier notifier = null;

        protected internal bool IsServer = false;

        public TlsConnection(Object sink, Socket socket, Object owner) : base(owner)
        {
            this.BindSink(sink);
            if (IsServer)
            {
                securityMode = 0;
            }
            dispatcher = new OutgoingDispatcher(this);
            Transport = new SocketSession(this, socket, owner);
            if (socket != null)
            {
                remoteHost = HashtableAccessor.JC(socket);
                remotePort = HashtableAccessor.JT(socket);
            }
        }

        public virtual void BindSink(Object sink)
        {
            if (sink is ITlsNotifier)
            {
                notifier = (ITlsNotifier)sink;
            }
            if (sink is IConnectionListener)
            {
                listener = (IConnectionListener)sink;
            }
            IsServer = sink is IConnectionListener;
        }

        public override void ReleaseResources(bool disposing)
        {
            if (disposing && !Disposed)
            {
                try
                {
                    this.RunStateMachine(false, false);
                }
                catch (System.Exception)
                {
                }
            }
            base.ReleaseResources(disposing);
        }

        protected internal override string GetConfigProperty(CommandLineParser setting)
        {
            string result = null;
            if (setting.MatchesPath(StringDecryptor.DecryptString3(1537393823)))
            {
                if (setting.HasNoArguments())
                {
                    result = PeerName;
                }
                else
                {
                    PeerName = setting.GetArgumentString();
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.Decode(1153487664)))
            {
                if (setting.HasNoArguments())
                {
                    result = this.GetHostName();
                }
                else
                {
                    this.SendCommand(setting.GetArguments());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.GetText(1768585069)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.GetErrorCode(), 260, 281);
                }
                else
                {
                    this.SetStatus(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString3(1452862014)))
            {
                if (setting.HasNoArguments())
                {
                    result = BinaryCodec.ToText(this.CloseWriter());
                }
                else
                {
                    this.SetOutput(BinaryCodec.EncodeUtf8(setting.GetArgumentString()));
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString3(1537393822)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.GetFlags(), 1015, 1002);
                }
                else
                {
                    this.SetVerbose(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptText(226261272)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(StringDecryptor.DecryptString2(2062723258), (Object)this.PopWorker(), 812, 817);
                }
                else
                {
                    this.SetActive(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString2(838501867)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.IsRetrying(), 741, 760);
                }
                else
                {
                    this.SetStrict(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.GetText(1768585070)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.GetState(), 326, 347);
                }
                else
                {
                    this.SetSequence(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString3(1452862015)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.GetFlags2(), 673, 700);
                }
                else
                {
                    this.SetOptions(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString(1698793431)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.GetBufferSize(), 753, 748);
                }
                else
                {
                    this.SetBufferSize(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString(1421193975)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.IsEncrypted(), 473, 452);
                }
                else
                {
                    this.SetCompression(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.Decode(1153487665)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)queueEvents, 713, 724);
                }
                else
                {
                    queueEvents = setting.CheckExecutable();
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString2(2062723314)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)base.GetUseMasterThread(), 779, 790);
                }
                else
                {
                    base.SetUseMasterThread(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString3(1537393817)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.IsSuspended(), 252, 225);
                }
                else
                {
                    this.SetSuspended(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptText(226261273)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)Transport.ThrowPending(), 346, 327);
                }
                else
                {
                    Transport.JY(setting.ParseLongValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString2(838501868)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)Transport.Jm(), 190, 163);
                }
                else
                {
                    Transport.JL(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.GetText(1768585071)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)Transport.N, 715, 726);
                }
                else
                {
                    Transport.N = setting.CheckExecutable();
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString(1698793430)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)Transport.XY(), 665, 644);
                }
                else
                {
                    Transport.XX(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString(1421193974)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.GetEncodingKind(), 499, 494);
                }
                else
                {
                    this.SetRunning(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.Decode(1153487678)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)WindowSize, 980, 969);
                }
                else
                {
                    WindowSize = setting.ParseIntValue();
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString2(2062723313)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)Transport.XH(), 521, 532);
                }
                else
                {
                    Transport.Xd(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString3(1537393816)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.GetMode(), 744, 757);
                }
                else
                {
                    this.SetMode(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptText(226261270)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)verifyChain, 588, 593);
                }
                else
                {
                    verifyChain = setting.CheckExecutable();
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.GetText(1768585064)))
            {
                if (setting.HasNoArguments())
                {
                    result = this.GetCharset();
                }
                else
                {
                    this.SetText(setting.GetArgumentString());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString2(2062723312)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.ThrowPending(), 423, 442);
                }
                else
                {
                    this.SetQuiet(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString3(1537393819)))
            {
                if (setting.HasNoArguments())
                {
                    result = FramedStage.Concat(ComponentBase.NullMarker, this.GetBanner(), 742, 739);
                }
                else
                {
                    this.SetBanner(setting.GetArguments());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString(1421193969)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.GetTimeout(), 650, 663);
                }
                else
                {
                    this.SetTimeout(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.Decode(1153487679)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.GetLimit(), 431, 434);
                }
                else
                {
                    this.SetLimit(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString4(748154582)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.IsKeepAlive(), 99, 126);
                }
                else
                {
                    this.SetAutoFlush(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString2(2062723319)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.IsAllowed(), 619, 630);
                }
                else
                {
                    this.SetAllowed(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString3(1537393818)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)this.IsBusy(), 193, 220);
                }
                else
                {
                    this.SetBusy(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptText(226261271)))
            {
                if (certificateList == null)
                {
                    certificateList = new ServerConfig();
                }
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)certificateList.IsTlsEnabled(), 436, 425);
                }
                else
                {
                    certificateList.SetTlsEnabled(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.GetText(1768585065)))
            {
                if (certificateList == null)
                {
                    certificateList = new ServerConfig();
                }
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)certificateList.GetTimeout(), 603, 582);
                }
                else
                {
                    certificateList.SetTimeout(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString(1698793433)))
            {
                if (certificateList == null)
                {
                    certificateList = new ServerConfig();
                }
                if (setting.HasNoArguments())
                {
                    result = certificateList.GetHost();
                }
                else
                {
                    certificateList.SetHost(setting.GetArguments());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString2(838501869)))
            {
                if (certificateList == null)
                {
                    certificateList = new ServerConfig();
                }
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)certificateList.GetPort(), 669, 640);
                }
                else
                {
                    certificateList.SetPort(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString3(1452862000)))
            {
                if (certificateList == null)
                {
                    certificateList = new ServerConfig();
                }
                if (setting.HasNoArguments())
                {
                    result = certificateList.GetProtocol();
                }
                else
                {
                    certificateList.SetProtocol(setting.GetArguments());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptText(226261268)))
            {
                if (certificateList == null)
                {
                    certificateList = new ServerConfig();
                }
                if (setting.HasNoArguments())
                {
                    result = certificateList.GetEndpoint();
                }
                else
                {
                    certificateList.SetEndpoint(setting.GetArguments());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString4(748154583)))
            {
                if (certificateList == null)
                {
                    certificateList = new ServerConfig();
                }
                if (setting.HasNoArguments())
                {
                    result = certificateList.GetName();
                }
                else
                {
                    certificateList.SetName(setting.GetArguments());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString(1698793432)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)CompressionEnabled, 719, 722);
                }
                else
                {
                    CompressionEnabled = setting.CheckExecutable();
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.Decode(1153487676)))
            {
                if (setting.HasNoArguments())
                {
                    result = EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (Object)SecureMode, 512, 541);
                }
                else
                {
                    SecureMode = setting.CheckExecutable();
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString2(2062723318)))
            {
                if (setting.HasNoArguments())
                {
                    result = optionText;
                }
                else
                {
                    optionText = setting.GetArguments();
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecryptString(1421193968)))
            {
                if (setting.HasNoArguments())
                {
                    result = string.Concat(ComponentBase.NullMarker, this.GetKeepOpen());
                }
                else
                {
                    this.SetAutoFlush2(setting.CheckExecutable());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.Decode(1153487677)))
            {
                if (setting.HasNoArguments())
                {
                    result = string.Concat(ComponentBase.NullMarker, this.GetBufferCount());
                }
                else
                {
                    this.SetTimeoutMs(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else if (setting.MatchesPath(StringDecryptor.DecodeString3(1452862001)))
            {
                if (setting.HasNoArguments())
                {
                    result = string.Concat(ComponentBase.NullMarker, this.GetRecordCount());
                }
                else
                {
                    this.SetWindowSize(setting.ParseIntValue());
                    result = ComponentBase.NullMarker;
                }
            }
            else
            {
                result = base.GetConfigProperty(setting);
            }
            return result;
        }

        internal bool GetEncodingKind()
        {
            return Transport.XL();
        }

        internal void SetRunning(bool enabled)
        {
            Transport.XF(enabled);
        }

        public void SetSuspended(bool enabled)
        {
            Transport.SetPreferIPv6(enabled);
        }

        public bool IsSuspended()
        {
            return Transport.IsPreferIPv6();
        }

        internal void EnsureWorker()
        {
            base.PopMasterThread();
            if (MasterThread == null)
            {
                dispatcher.Dispatch();
            }
        }

        internal override void WaitMilliseconds(int milliseconds)
        {
            try
            {
                base.WaitMilliseconds(milliseconds);
            }
            finally
            {
                if ((object)HashtableAccessor.Jm() == (object)MasterThread)
                {
                    object syncLock;
                    nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 777, 846);
                    try
                    {
                        Transport.Disconnect();
                    }
                    finally
                    {
                        BufferFinalizer.Q(syncLock, 460, 506);
                    }
                    dispatcher.Dispatch();
                    this.ThrowPendingErrors();
                }
            }
        }

        public bool PopWorker()
        {
            return active;
        }

        public void SetActive(bool value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 420, 483);
            try
            {
                active = value;
                if (value && pauseReceiveOnActive)
                {
                    this.SetAwaiting(false);
                }
                if (connectionState == 2)
                {
                    Transport.JK(value);
                }
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 52, 2);
            }
        }

        public void SetVerbose(bool value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 499, 436);
            try
            {
                if (connectionState != 0 && connectionState != 3)
                {
                    throw new CodecException(211, StringDecryptor.GetText(1768585066));
                }
                bindMode = value;
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 868, 850);
            }
        }

        public bool GetFlags()
        {
            return bindMode;
        }

        public string GetText()
        {
            return optionText;
        }

        public bool ThrowPending()
        {
            return clientAuth;
        }

        public void SetQuiet(bool value)
        {
            clientAuth = value;
        }

        internal virtual void ComputeRetry()
        {
            MaxRetries = securityMode == 0 ? 1 : securityMode;
        }

        public bool IsKeepAlive()
        {
            return clientMode;
        }

        public void SetAutoFlush(bool value)
        {
            clientMode = value;
        }

        public bool IsAllowed()
        {
            return requireCertificate;
        }

        public void SetAllowed(bool value)
        {
            requireCertificate = value;
        }

        public bool Drain()
        {
            return !ComponentBase.EnabledFlag;
        }

        public CryptoSession ResetDeadline()
        {
            return trustedCertificate;
        }

        public CryptoSession GetRemoteEndpoint()
        {
            return LocalEndpoint;
        }

        public void SetEndpoint(CryptoSession session)
        {
            if (session != null)
            {
                if (!session.CheckFlag())
                {
                    throw new CodecException(223, StringDecryptor.DecodeString3(1452862002));
                }
                if (ComponentBase.EnabledFlag && FramedStage.AreEqual(session.GetHandle(), System.IntPtr.Zero, 857, 860))
                {
                    throw new CodecException(281, StringDecryptor.DecodeString3(1452862003));
                }
            }
            LocalEndpoint = session;
        }

        public void SetBanner(string value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 54, 113);
            try
            {
                Banner = BinaryCodec.OrEmptyText(value);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 1023, 969);
            }
        }

        public string GetBanner()
        {
            string result = null;
            if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(Banner, StringDecryptor.DecryptText(226261269), 543, 596))
            {
                result = StringDecryptor.GetText(1768585067);
            }
            else
            {
                result = Banner;
            }
            return result;
        }

        public void SetBusy(bool value)
        {
            acceptAnyCertificate = value;
        }

        public bool IsBusy()
        {
            return acceptAnyCertificate;
        }

        public virtual void OnReady(bool value)
        {
        }

        public virtual bool IsSupported()
        {
            return false;
        }

        public void SetTimeout(int value)
        {
            Timeout = value;
        }

        public int GetTimeout()
        {
            return Timeout;
        }

        public string GetCharset()
        {
            return DefaultCharset;
        }

        public void SetText(string value)
        {
            DefaultCharset = value;
        }

        public void SetLimit(int value)
        {
            MaxLength = value;
        }

        public int GetLimit()
        {
            return MaxLength;
        }

        public void SetMode(int value)
        {
            ConnectMode = value;
        }

        public int GetMode()
        {
            return ConnectMode;
        }

        public virtual void Attach(Socket socket)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 655, 712);
            try
            {
                if (connectionState != 0)
                {
                    throw new CodecException(211, StringDecryptor.DecryptString3(1537393893));
                }
                Transport.Attach(socket);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 117, 67);
            }
        }

        public void IsOpen()
        {
            this.SetConnected(false);
        }

        internal string ScheduleDelay()
        {
            if (connectionState != 2)
            {
                throw new CodecException(1117, StringDecryptor.GetText(1768585076));
            }
            LastResponse = null;
            responseBuffer.Allocate();
            responseBuffer.SetEncoding(HexCodec.Jz());
            this.SetAwaiting(true);
            while (LastResponse == null)
            {
                if (!this.IsHandshaking())
                {
                    if (PendingError != null)
                    {
                        throw PendingError;
                    }
                    else
                    {
                        throw new CodecException(32000, StringDecryptor.Decode(1153487674));
                    }
                }
                base.WaitForTimeout();
            }
            return LastResponse;
        }

        public void SendString(string text)
        {
            this.SendBytes(HexCodec.Ju(FramedStage.Concat(text, ComponentBase.CombinedPath, 250, 255)));
        }

        public virtual ServerConfig OpenWriter()
        {
            return certificateList;
        }

        public virtual void SetCertificate(ServerConfig config)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 265, 334);
            try
            {
                if (connectionState != 0 && connectionState != 3)
                {
                    throw new CodecException(211, StringDecryptor.DecryptString2(2062723317));
                }
                if (config != null)
                {
                    try
                    {
                        certificateList = (ServerConfig)config.Clone();
                    }
                    catch (System.Exception)
                    {
                        certificateList = config;
                    }
                    certificateList.SetInitialized(false);
                }
                else
                {
                    certificateList = null;
                }
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 656, 678);
            }
        }

        public byte[] CloseWriter()
        {
            return proxyHeaders;
        }

        public void StoreOutput(byte[] data, int offset, int count)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 790, 849);
            try
            {
                if (connectionState != 0 && connectionState != 3)
                {
                    throw new CodecException(211, StringDecryptor.DecryptString2(2062723317));
                }
                if (data == null)
                {
                    proxyHeaders = ComponentBase.EmptyBytes;
                }
                else
                {
                    proxyHeaders = new byte[count];
                    ArrayCopier.d(data, offset, proxyHeaders, 0, count);
                }
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 1020, 970);
            }
        }

        public void SetOutput(byte[] data)
        {
            this.StoreOutput(data, 0, data == null ? 0 : data.Length);
        }

        public virtual void SendCommand(string value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 267, 332);
            try
            {
                if (connectionState != 0 && connectionState != 3)
                {
                    throw new CodecException(107, StringDecryptor.GetText(1768585077));
                }
                HostName = value;
                Transport.SetLocalHostName(BinaryCodec.OrEmptyText(value));
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 230, 208);
            }
        }

        public virtual string GetHostName()
        {
            string result;
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 244, 179);
            try
            {
                if (connectionState == 2 && StringLengthHelper.Q(HostName, 313, 316) > 0)
                {
                    result = HostName;
                }
                else
                {
                    result = Transport.GetLocalAddress();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(syncLock);
            }
            return result;
        }

        public virtual void SetStatus(int value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 203, 140);
            try
            {
                if (connectionState != 0 && connectionState != 3)
                {
                    throw new CodecException(106, StringDecryptor.GetText(1768585078));
                }
                Transport.JE(value);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 337, 359);
            }
        }

        public virtual int GetErrorCode()
        {
            int result;
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 541, 602);
            try
            {
                if (connectionState == 2 && ErrorCode != 0)
                {
                    result = ErrorCode;
                }
                else
                {
                    result = Transport.Jz();
                }
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 364, 346);
            }
            return result;
        }

        public void SetHost(string value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 381, 314);
            try
            {
                if (connectionState != 0 && connectionState != 3)
                {
                    throw new CodecException(101, StringDecryptor.DecodeString2(838501870));
                }
                remoteHost = BinaryCodec.OrEmptyText(value);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 642, 692);
            }
        }

        public string GetHost()
        {
            return remoteHost;
        }

        public void SetPort(int value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 730, 669);
            try
            {
                if (connectionState != 0 && connectionState != 3)
                {
                    throw new CodecException(100, StringDecryptor.DecodeString(1698793435));
                }
                remotePort = value;
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 479, 489);
            }
        }

        public int GetPort()
        {
            return remotePort;
        }

        internal void ResetRetry()
        {
            base.ResetTimeout();
            RetryCount = 0;
        }

        public void SetConnected(bool connect)
        {
            bool started;
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 316, 379);
            try
            {
                started = Counter > 0 && StartTicks == 0L;
                if (connect)
                {
                    if (connectionState == 1)
                    {
                        throw new CodecException(1105, StringDecryptor.Decode(1153487675));
                    }
                    if (connectionState == 2)
                    {
                        throw new CodecException(104, StringDecryptor.Decode(1153487672));
                    }
                    if (started)
                    {
                        this.ResetRetry();
                    }
                    else
                    {
                        RetryCount = 0;
                    }
                }
                try
                {
                    this.RunStateMachine(connect, !(Counter == 0));
                }
                finally
                {
                    if (started)
                    {
                        StartTicks = 0L;
                        if (base.SyncEventsFlag)
                        {
                            this.EnsureWorker();
                        }
                    }
                }
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 894, 840);
            }
        }

        internal void RunStateMachine(bool connect, bool wait)
        {
            int startState;
            if (connect)
            {
                this.ComputeRetry();
                if (!this.IsHandshaking() && certificateList != null && certificateList.IsTlsEnabled())
                {
                    this.DetectSystemProxy();
                }
                if (certificateList == null || certificateList.GetTimeout() == 0)
                {
                    Transport.SetText(remoteHost);
                    Transport.SetPort(remotePort);
                }
                else
                {
                    Transport.SetText(certificateList.GetHost());
                    Transport.SetPort(certificateList.GetPort());
                }
                connectionState = 1;
                proxyStep = 0;
                responseBuffer.Allocate();
                this.SetError(null);
                Transport.XJ(true);
            }
            else
            {
                if (connectionState == 0)
                {
                    Transport.w(false, false);
                    return;
                }
                connectionState = 3;
            }
            closeMode = wait ? 1 : 2;
            startState = connectionState;
            try
            {
                Transport.w(connect, wait);
            }
            catch (CodecException error)
            {
                connectionState = 0;
                throw error;
            }
            if (closeMode != 1)
            {
                return;
            }
            while (startState == connectionState)
            {
                try
                {
                    base.WaitForTimeout();
                }
                catch (CodecException error)
                {
                    connectionState = 0;
                    Transport.w(false, false);
                    throw error;
                }
            }
        }

        private void DetectSystemProxy()
        {
            StringTokenizer entries;
            string host;
            int port;
            string entry;
            int start;
            int separator;
            if (!db.Jm())
            {
                return;
            }
            entries = new StringTokenizer(db.Js(), StringDecryptor.DecodeString2(838501871));
            host = ComponentBase.NullMarker;
            port = -1;
            while (entries.HasMoreTokens())
            {
                entry = entries.ReadToken();
                start = nsoftware.Sys.Internal.Public.SMIMECryptProv.IndexOfText(entry, StringDecryptor.DecodeString2(838501776), 44, 37);
                separator = nsoftware.Sys.Internal.Public.SMIMECryptProv.IndexOfText(entry, StringDecryptor.DecryptString2(2062723316), 60, 53);
                if (start > -1 && separator > -1 && nsoftware.Sys.Internal.Public.RasDialFunc.Q(entry, StringDecryptor.DecryptString(1421193971), 763, 663))
                {
                    host = BinaryCodec.SubstringRange(entry, start + 1, separator);
                    port = StringPredicate.J(BinaryCodec.SubstringFrom(entry, separator + 1), 612, 576);
                }
            }
            if (StringLengthHelper.Q(host, 0, 5) > 0 && port > -1)
            {
                certificateList.SetHost(host);
                certificateList.SetPort(port);
                certificateList.SetTimeout(3);
            }
        }

        public bool IsHandshaking()
        {
            return connectionState == 2;
        }

        public void SetAwaiting(bool value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 112, 55);
            try
            {
                receiving = value;
                if (connectionState == 2)
                {
                    Transport.XJ(value);
                }
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 688, 646);
            }
        }

        public void SetInput(byte[] value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 690, 757);
            try
            {
                lineTerminator = BinaryCodec.CopyBytes(value);
                if (connectionState == 2)
                {
                    Transport.Jg(lineTerminator);
                }
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 589, 635);
            }
        }

        protected internal virtual void CloseSilently()
        {
            try
            {
                this.RunStateMachine(false, false);
            }
            catch (CodecException)
            {
            }
        }

        public void SendBytes(byte[] data)
        {
            if (data != null && data.Length != 0)
            {
                this.Write(data, 0, data.Length);
            }
        }

        public virtual void Write(byte[] buffer, int offset, int count)
        {
            bool started;
            object syncLock;
            writeBlocked = false;
            if (buffer == null || count == 0)
            {
                return;
            }
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 904, 975);
            try
            {
                if (connectionState != 2)
                {
                    throw new CodecException(1117, StringDecryptor.DecodeString3(1452862004));
                }
                started = Counter > 0 && StartTicks == 0L;
                if (started)
                {
                    this.ResetRetry();
                }
                try
                {
                    Transport.QueueSend(buffer, offset, count);
                }
                finally
                {
                    if (started)
                    {
                        StartTicks = 0L;
                        if (base.SyncEventsFlag)
                        {
                            this.EnsureWorker();
                        }
                    }
                }
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 87, 97);
            }
        }

        internal void WriteChunks(byte[] buffer, int offset, int count, int flags, int maxChunk)
        {
            int chunk;
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 533, 594);
            try
            {
                while (count > 0)
                {
                    if (connectionState != 2)
                    {
                        throw new CodecException(1117, StringDecryptor.DecryptString3(1537393892));
                    }
                    if (count > maxChunk)
                    {
                        chunk = maxChunk;
                    }
                    else
                    {
                        chunk = count;
                    }
                    Transport.Transmit(buffer, offset, chunk, flags);
                    offset += chunk;
                    count -= chunk;
                }
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 180, 130);
            }
        }

        internal void WriteBlock(byte[] buffer, int offset, int count, int flags)
        {
            this.WriteChunks(buffer, offset, count, flags, 65536);
        }

        public void SetBufferSize(int size)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 857, 798);
            try
            {
                this.bufferSize = size;
                Transport.JI(size);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 987, 1005);
            }
        }

        public int GetBufferSize()
        {
            return this.bufferSize;
        }

        public bool IsEncrypted()
        {
            return Transport.Js();
        }

        public void SetCompression(bool value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 427, 492);
            try
            {
                Transport.JH(value);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 440, 398);
            }
        }

        public void SetStrict(bool value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 336, 279);
            try
            {
                Transport.XQ(value);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 438, 384);
            }
        }

        public bool IsRetrying()
        {
            return Transport.Xo();
        }

        public void SetAutoFlush2(bool value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 475, 412);
            try
            {
                Transport.Jm(value);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 199, 241);
            }
        }

        public bool GetKeepOpen()
        {
            return Transport.IsKeepAliveEnabled();
        }

        public void SetTimeoutMs(int value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 573, 634);
            try
            {
                Transport.Js(value);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 123, 77);
            }
        }

        public int GetBufferCount()
        {
            return Transport.Xa();
        }

        public void SetWindowSize(int value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 903, 960);
            try
            {
                Transport.Jz(value);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 711, 753);
            }
        }

        public int GetRecordCount()
        {
            return Transport.Xr();
        }

        public virtual void SetSequence(int value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 117, 50);
            try
            {
                Transport.JN(value);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 226, 212);
            }
        }

        public int GetState()
        {
            return Transport.GetReceiveBufferSize();
        }

        public virtual void SetOptions(int value)
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 126, 57);
            try
            {
                Transport.Jv(value);
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 599, 609);
            }
        }

        public int GetFlags2()
        {
            return Transport.GetSendBufferSize();
        }

        public override void SetElapsed(int value)
        {
            base.SetElapsed(value);
        }

        private void SendConnectRequest()
        {
            string request;
            string name;
            object[] parts = new object[7];
            parts[0] = StringDecryptor.DecryptString2(2062723307);
            parts[1] = remoteHost;
            parts[2] = StringDecryptor.DecodeString2(838501777);
            parts[3] = remotePort;
            parts[4] = StringDecryptor.DecryptString3(1537393854);
            parts[5] = userAgent;
            parts[6] = ComponentBase.CombinedPath;
            request = CodecException.X(parts, 706, 764);
            name = certificateList.GetName();
            if (StringLengthHelper.Q(name, 673, 676) > 0)
            {
                request = nsoftware.Sys.Internal.Public.CICMPDLL.JoinFour(request, StringDecryptor.DecryptText(226261266), name, ComponentBase.CombinedPath, 696, 647);
            }
            Transport.Send(BinaryCodec.EncodeUtf8(NetworkHelpers.ToText(request, 927, 1010)));
            if (proxyHeaders.Length > 0)
            {
                Transport.Send(proxyHeaders);
            }
            Transport.Send(ComponentBase.CrLfBytes);
        }

        private void HandleConnectResponse(byte[] data, bool complete)
        {
            int length;
            if (statusLine == null)
            {
                if (complete)
                {
                    authBuffer.AppendRange(data, 0, data.Length);
                    length = authBuffer.GetLength();
                    if (authBuffer.ByteAt(length - 1) == 13)
                    {
                        length--;
                    }
                    statusLine = authBuffer.Slice(0, length);
                }
                else
                {
                    authBuffer.AppendOrSet(data);
                }
                return;
            }
            if (!complete)
            {
                return;
            }
            if (data.Length != 0 && data[0] != 13)
            {
                return;
            }
            try
            {
                if (statusLine[9] == 50)
                {
                    this.CompleteConnect();
                }
                else
                {
                    throw new CodecException(118, HelperElement.Concatenate(StringDecryptor.DecryptText(226261267), BinaryCodec.ToText(statusLine), StringDecryptor.DecodeString(1698793395), 496, 507));
                }
            }
            catch (System.Exception)
            {
                throw new CodecException(118, HelperElement.Concatenate(StringDecryptor.DecodeString2(838501778), BinaryCodec.ToText(statusLine), StringDecryptor.DecryptString(1421193970), 407, 412));
            }
        }

        private string GetAuthScheme()
        {
            string scheme;
            if (certificateList.GetTimeout() == 4)
            {
                scheme = StringDecryptor.DecodeString(1698793434);
            }
            else
            {
                scheme = StringDecryptor.DecodeString2(838501779);
            }
            return scheme;
        }

        internal string Sign(string scheme, string user, string password, string host, string challenge)
        {
            byte[] response;
            byte[] decoded;
            string encoded;
            string result;
            if (this.authenticator == null)
            {
                this.authenticator = new CipherContext(false, SecureMode);
            }
            try
            {
                decoded = BinaryCodec.DecodeBase64(BinaryCodec.ReadKeyBytes(challenge));
                response = this.authenticator.Q(scheme, user, this.PeerName, password, host, decoded);
                if (response != null)
                {
                    encoded = BinaryCodec.DecodePlatformText(BinaryCodec.EncodeBase64(response));
                    result = nsoftware.Sys.Internal.Public.SystemCrypto.CryptGetSignerCertificateCallbackDelegate.X(encoded, ComponentBase.CombinedPath, ComponentBase.NullMarker, 646, 718);
                }
                else
                {
                    result = StringDecryptor.DecryptString(1421193919);
                }
            }
            catch (System.Exception error)
            {
                throw new CodecException(0, CodecException.Jp(error));
            }
            return result;
        }

        private void SendAuthenticatedConnect()
        {
            string token = this.Sign(this.GetAuthScheme(), certificateList.GetProtocol(), certificateList.GetEndpoint(), this.GetHost(), StringDecryptor.DecryptString2(2062723258));
            object[] parts = new object[15];
            parts[0] = StringDecryptor.DecodeString4(748154576);
            parts[1] = remoteHost;
            parts[2] = StringDecryptor.DecryptText(226261264);
            parts[3] = remotePort;
            parts[4] = StringDecryptor.DecryptString2(2062723306);
            parts[5] = userAgent;
            parts[6] = ComponentBase.CombinedPath;
            parts[7] = StringDecryptor.DecodeString(1698793437);
            parts[8] = this.GetAuthScheme();
            parts[9] = StringDecryptor.Decode(1153487738);
            parts[10] = token;
            parts[11] = ComponentBase.CombinedPath;
            parts[12] = StringDecryptor.DecodeString3(1452862005);
            parts[13] = ComponentBase.CombinedPath;
            parts[14] = ComponentBase.NullMarker;
            string request = CodecException.X(parts, 638, 576);
            Transport.Send(BinaryCodec.EncodeUtf8(NetworkHelpers.ToText(request, 457, 420)));
            if (proxyHeaders.Length > 0)
            {
                Transport.Send(proxyHeaders);
            }
            Transport.Send(ComponentBase.CrLfBytes);
            proxyStep = 1;
        }

        private void HandleAuthResponse(byte[] data, bool complete)
        {
            string line;
            int start;
            int end;
            string code;
            string reason;
            int status;
            object[] parts;
            responseBuffer.AppendOrSet(data);
            if (!complete)
            {
                return;
            }
            switch (proxyStep)
            {
                case 1:
                    line = responseBuffer.ToEncodedText();
                    start = nsoftware.Sys.Internal.Public.SMIMECryptProv.IndexOfText(line, StringDecryptor.DecryptString2(2062723306), 454, 463);
                    end = Md4Hash.IndexOfText(line, StringDecryptor.Decode(1153487738), start + 1, 767, 666);
                    code = BinaryCodec.SubstringRange(line, start + 1, end);
                    reason = BinaryCodec.SubstringFrom(line, end + 1);
                    status = StringPredicate.J(code, 51, 23);
                    if (status != 401 && status != 407)
                    {
                        this.RunStateMachine(false, false);
                        this.Report(118, line);
                        parts = new object[4];
                        parts[0] = StringDecryptor.DecodeString(1698793436);
                        parts[1] = status;
                        parts[2] = StringDecryptor.DecodeString(1698793357);
                        parts[3] = reason;
                        throw new CodecException(118, CodecException.X(parts, 899, 957));
                    }
                    responseBuffer.Allocate();
                    proxyStep = 2;
                    break;
                case 2:
                    line = responseBuffer.ToEncodedText();
                    string name = PowerShellServer.core.MessageHeaders.ExtractName(line);
                    string value = PowerShellServer.core.MessageHeaders.ExtractValue(line);
                    if (BinaryCodec.TextEquals(name, StringDecryptor.DecryptString3(1537393895)))
                    {
                        contentLength = StringPredicate.J(value, 558, 522);
                        bytesRead = 0;
                    }
                    else if (BinaryCodec.TextEquals(name, StringDecryptor.DecodeString(1698793439)))
                    {
                        string scheme = this.GetAuthScheme();
                        if (StringLengthHelper.Q(value, 629, 624) > StringLengthHelper.Q(scheme, 608, 613) + 1)
                        {
                            authBuffer.AppendText(BinaryCodec.SubstringFrom(value, StringLengthHelper.Q(scheme, 563, 566) + 1));
                        }
                    }
                    if (data.Length == 0)
                    {
                        proxyStep = 3;
                    }
                    responseBuffer.Allocate();
                    break;
                case 3:
                    bytesRead += data.Length + 2;
                    responseBuffer.Allocate();
                    if (bytesRead >= contentLength)
                    {
                        string token = this.Sign(this.GetAuthScheme(), certificateList.GetProtocol(), certificateList.GetEndpoint(), this.GetHost(), authBuffer.ToEncodedText());
                        parts = new object[15];
                        parts[0] = StringDecryptor.GetText(1768585079);
                        parts[1] = this.GetHost();
                        parts[2] = StringDecryptor.DecodeString3(1452862006);
                        parts[3] = this.GetPort();
                        parts[4] = StringDecryptor.DecryptString3(1537393854);
                        parts[5] = userAgent;
                        parts[6] = ComponentBase.CombinedPath;
                        parts[7] = StringDecryptor.GetText(1768585072);
                        parts[8] = this.GetAuthScheme();
                        parts[9] = StringDecryptor.GetText(1768585073);
                        parts[10] = token;
                        parts[11] = ComponentBase.CombinedPath;
                        parts[12] = StringDecryptor.DecryptString(1421193965);
                        parts[13] = ComponentBase.CombinedPath;
                        parts[14] = ComponentBase.CombinedPath;
                        string request = CodecException.X(parts, 19, 45);
                        Transport.Send(BinaryCodec.EncodeUtf8(request));
                        contentLength = 0;
                        bytesRead = 0;
                        proxyStep = 4;
                    }
                    break;
                case 4:
                    line = responseBuffer.ToEncodedText();
                    start = nsoftware.Sys.Internal.Public.SMIMECryptProv.IndexOfText(line, StringDecryptor.DecodeString4(748154532), 630, 639);
                    end = Md4Hash.IndexOfText(line, StringDecryptor.DecryptString(1421193891), start + 1, 415, 506);
                    code = BinaryCodec.SubstringRange(line, start + 1, end);
                    reason = BinaryCodec.SubstringFrom(line, end + 1);
                    if (NetworkHelpers.GetCharAt(code, 0, 924, 1023) == '2')
                    {
                        responseBuffer.Allocate();
                        proxyStep = 5;
                    }
                    else
                    {
                        this.RunStateMachine(false, false);
                        this.Report(118, authBuffer.ToEncodedText());
                        throw new CodecException(118, nsoftware.Sys.Internal.Public.CICMPDLL.JoinFour(StringDecryptor.GetText(1768585074), code, StringDecryptor.Decode(1153487738), reason, 907, 948));
                    }
                    break;
                case 5:
                    responseBuffer.Allocate();
                    if (data.Length == 0)
                    {
                        this.CompleteConnect();
                    }
                    break;
                default:
                    break;
            }
        }

        private void SendSocks4Request()
        {
            byte[] address;
            byte[] user;
            byte[] request;
            address = this.EncodeAddress(remoteHost);
            if (address[0] != 1)
            {
                try
                {
                    remoteHost = HashtableAccessor.L(remoteHost, this.IsSuspended());
                    address = this.EncodeAddress(remoteHost);
                }
                catch (System.Exception)
                {
                    throw new CodecException(118, StringDecryptor.DecodeString2(838501780));
                }
            }
            user = BinaryCodec.EncodeUtf8(certificateList.GetProtocol());
            request = new byte[user.Length + 9];
            request[0] = 4;
            request[1] = 1;
            request[2] = (byte)(remotePort >> 8);
            request[3] = (byte)(remotePort & 255);
            ArrayCopier.d(address, 1, request, 4, 4);
            ArrayCopier.d(user, 0, request, 8, user.Length);
            request[request.Length - 1] = 0;
            Transport.Send(request);
        }

        private void HandleSocks4Response(byte[] data, bool complete)
        {
            string message;
            if (data[1] == 90)
            {
                this.CompleteConnect();
                return;
            }
            try
            {
                message = ErrorHelper.J(data[1], StringDecryptor.DecryptString(1421193964), socks4Messages[data[1] - 90], 909, 941);
            }
            catch (System.Exception)
            {
                message = EnvironmentProbe.JoinValues(data[1], StringDecryptor.DecryptString3(1537393894), 562, 559);
            }
            throw new CodecException(118, StringDecryptor.GetText(1768585075) + message + StringDecryptor.Decode(1153487673));
        }

        private void SendSocks4aRequest()
        {
            byte[] user;
            byte[] address;
            int length;
            byte[] request;
            try
            {
                this.SendSocks4Request();
            }
            catch (CodecException error)
            {
                if (error.Jm() != 118)
                {
                    throw error;
                }
                user = BinaryCodec.EncodeUtf8(certificateList.GetProtocol());
                address = this.EncodeAddress(remoteHost);
                length = address.Length;
                request = new byte[8 + user.Length + 1 + (length - 2) + 1];
                request[0] = 4;
                request[1] = 1;
                request[2] = (byte)(remotePort >> 8);
                request[3] = (byte)(remotePort & 255);
                request[4] = 0;
                request[5] = 0;
                request[6] = 0;
                request[7] = 1;
                ArrayCopier.d(user, 0, request, 8, user.Length);
                request[8 + user.Length] = 0;
                ArrayCopier.d(address, 2, request, 9 + user.Length, length - 2);
                request[request.Length - 1] = 0;
                Transport.Send(request);
            }
        }

        private void SendSocks5Greeting()
        {
            byte[] greeting = new byte[4];
            greeting[0] = 5;
            greeting[1] = 2;
            greeting[2] = 0;
            greeting[3] = 2;
            Transport.Send(greeting);
        }

        private void SendSocks5Auth()
        {
            byte[] user, password, request;
            user = BinaryCodec.EncodeUtf8(certificateList.GetProtocol());
            password = BinaryCodec.EncodeUtf8(certificateList.GetEndpoint());
            request = new byte[3 + user.Length + password.Length];
            request[0] = 1;
            request[1] = (byte)user.Length;
            ArrayCopier.d(user, 0, request, 2, user.Length);
            request[2 + user.Length] = (byte)password.Length;
            ArrayCopier.d(password, 0, request, 3 + user.Length, password.Length);
            Transport.Send(request);
        }

        private byte[] EncodeAddress(string host)
        {
            byte length;
            StringTokenizer parts = new StringTokenizer(host, StringDecryptor.DecryptString(1421193970));
            byte[] address = new byte[5];
            address[0] = 1;
            int index = 1;
            while (parts.HasMoreTokens())
            {
                try
                {
                    if (index > 4)
                    {
                        index = 6;
                        break;
                    }
                    address[index++] = (byte)StringPredicate.J(parts.ReadToken(), 91, 127);
                }
                catch (System.FormatException)
                {
                    index = 6;
                }
            }
            if (index == 1 || index == 6)
            {
                length = (byte)StringLengthHelper.Q(host, 906, 911);
                address = new byte[length + 2];
                address[0] = 3;
                address[1] = length;
                ArrayCopier.d(BinaryCodec.EncodeUtf8(host), 0, address, 2, length);
            }
            return address;
        }

        private void SendSocks5Request()
        {
            boundAddress = null;
            Transport.JI(5);
            if (bindMode)
            {
                HostName = ComponentBase.NullMarker;
                ErrorCode = 0;
                remoteHost = ComponentBase.NullMarker;
                remotePort = 0;
                this.SendSocks5Bind();
            }
            else
            {
                this.SendSocks5Connect();
            }
        }

        private void SendSocks5Connect()
        {
            byte[] address;
            int length;
            byte[] request;
            address = this.EncodeAddress(remoteHost);
            length = address.Length;
            request = new byte[length + 5];
            request[0] = 5;
            request[1] = 1;
            request[2] = 0;
            ArrayCopier.d(address, 0, request, 3, length);
            request[3 + length] = (byte)(remotePort >> 8);
            request[4 + length] = (byte)(remotePort & 255);
            Transport.Send(request);
        }

        private void SendSocks5Bind()
        {
            byte[] address;
            int length;
            byte[] request;
            address = this.EncodeAddress(ComponentBase.NullMarker);
            length = address.Length;
            request = new byte[length + 5];
            request[0] = 5;
            request[1] = 2;
            request[2] = 0;
            ArrayCopier.d(address, 0, request, 3, length);
            request[3 + length] = 0;
            request[4 + length] = 0;
            Transport.Send(request);
        }

        private void PrepareSocks5Address(byte addressType, byte first)
        {
            int remaining = default;
            string prefix = default;
            switch (addressType)
            {
                case 1:
                    prefix = EnvironmentProbe.JoinValues(first & 255, StringDecryptor.GetText(1768585017), 231, 250);
                    remaining = 5;
                    break;
                case 3:
                    prefix = ComponentBase.NullMarker;
                    remaining = (byte)(first + 2);
                    break;
                case 4:
                    prefix = FramedStage.Concat(BinaryCodec.ResolveName(first), StringDecryptor.DecryptString2(2062723316), 499, 502);
                    remaining = 17;
                    break;
                default:
                    throw new CodecException(118, HelperElement.Concatenate(StringDecryptor.DecryptText(226261267), BinaryCodec.BytesToText(statusLine), StringDecryptor.DecodeString(1698793395), 475, 464));
            }
            if (bindMode)
            {
                boundAddress = prefix;
            }
            proxyStep = 4;
            Transport.JI(remaining);
        }

        private void ReadSocks5BoundAddress(byte[] data)
        {
            int port = default;
            int index = default;
            if (boundAddress == null)
            {
                this.CompleteConnect();
                return;
            }
            try
            {
                if (BlockCipherBase.Q(boundAddress, StringDecryptor.DecryptString(1421193970), 694, 659))
                {
                    index = 3;
                    boundAddress = CodecException.X(new object[]
                    {
                        boundAddress,
                        data[0] & 255,
                        StringDecryptor.DecodeString2(838501781),
                        data[1] & 255,
                        StringDecryptor.DecodeString(1698793395),
                        data[2] & 255
                    }, 161, 159);
                }
                else if (StringLengthHelper.Q(boundAddress, 59, 62) == 0)
                {
                    index = data.Length - 2;
                    boundAddress = BinaryCodec.DecodePlatformRange(data, 0, index);
                }
                else
                {
                    for (index = 0; index < 15; index++)
                    {
                        boundAddress = FramedStage.Concat(boundAddress, BinaryCodec.ResolveName(data[index]), 955, 958);
                        if (index < 14)
                        {
                            boundAddress = FramedStage.Concat(boundAddress, StringDecryptor.DecryptString3(1537393889), 32, 37);
                        }
                    }
                }
                port = (data[index] & 255) << 8 | data[index + 1] & 255;
            }
            catch (System.Exception)
            {
                throw new CodecException(118, HelperElement.Concatenate(StringDecryptor.DecodeString4(748154577), BinaryCodec.BytesToText(statusLine), StringDecryptor.DecodeString2(838501781), 69, 78));
            }
            if (StringLengthHelper.Q(HostName, 319, 314) == 0)
            {
                HostName = boundAddress;
                ErrorCode = port;
                proxyStep = 3;
            }
            else
            {
                remoteHost = boundAddress;
                remotePort = port;
                this.CompleteConnect();
            }
            boundAddress = null;
        }

        private void HandleSocks5Response(byte[] data, bool complete)
        {
            string message = default;
            switch (proxyStep)
            {
                case 1:
                    if (data[1] == 2)
                    {
                        proxyStep = 2;
                        this.SendSocks5Auth();
                    }
                    else if (data[1] == 0)
                    {
                        proxyStep = 3;
                        this.SendSocks5Request();
                    }
                    else if (data[1] == 255)
                    {
                        proxyStep = 0;
                        throw new CodecException(118, StringDecryptor.DecryptString(1421193967));
                    }
                    else
                    {
                        throw new CodecException(118, StringDecryptor.DecodeString2(838501782));
                    }
                    break;
                case 2:
                    if (data[1] != 0)
                    {
                        throw new CodecException(118, HelperElement.Concatenate(StringDecryptor.DecodeString2(838501783), certificateList.GetProtocol(), StringDecryptor.DecryptString(1421193966), 920, 915));
                    }
                    proxyStep = 3;
                    this.SendSocks5Request();
                    break;
                case 3:
                    if (data[1] == 0)
                    {
                        this.PrepareSocks5Address(data[3], data[4]);
                        break;
                    }
                    try
                    {
                        message = ErrorHelper.J(data[1], StringDecryptor.DecodeString4(748154578), socks5Messages[(int)data[1]], 577, 609);
                    }
                    catch (System.Exception)
                    {
                        message = EnvironmentProbe.JoinValues(data[1], StringDecryptor.DecodeString(1698793438), 959, 930);
                    }
                    throw new CodecException(118, HelperElement.Concatenate(StringDecryptor.DecodeString4(748154579), message, StringDecryptor.DecodeString2(838501781), 690, 697));
                case 4:
                    this.ReadSocks5BoundAddress(data);
                    break;
                default:
                    break;
            }
        }

        private void RestoreTransportSettings()
        {
            Transport.Jg(lineTerminator);
            Transport.JI(this.bufferSize);
            Transport.JK(active);
        }

        internal void HandleException(CodecException error)
        {
            if (error != null)
            {
                this.ReportError(StringDecryptor.DecryptString2(2062723305), error);
                this.SetError(error);
                this.SendAlert(error);
                return;
            }
            base.OpenRecordFile();
            try
            {
                if (certificateList == null || certificateList.GetTimeout() == 0)
                {
                    this.CompleteConnect();
                }
                else
                {
                    Transport.JK(false);
                    switch (certificateList.GetTimeout())
                    {
                        case 1:
                            Transport.Jg(ComponentBase.LfByte);
                            authBuffer.Allocate();
                            statusLine = null;
                            this.SendConnectRequest();
                            break;
                        case 2:
                            Transport.Jg(ComponentBase.EmptyBytes);
                            Transport.JI(8);
                            this.SendSocks4Request();
                            break;
                        case 3:
                            proxyStep = 1;
                            Transport.Jg(ComponentBase.EmptyBytes);
                            Transport.JI(2);
                            this.SendSocks5Greeting();
                            break;
                        case 4:
                        case 5:
                            Transport.JK(true);
                            authBuffer.Allocate();
                            statusLine = null;
                            this.SendAuthenticatedConnect();
                            break;
                        case 6:
                            Transport.Jg(ComponentBase.EmptyBytes);
                            Transport.JI(8);
                            this.SendSocks4aRequest();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (CodecException failure)
            {
                this.SetError(failure);
                if (closeMode == 1)
                {
                    connectionState = 0;
                }
                try
                {
                    Transport.w(false, false);
                }
                catch (CodecException)
                {
                }
            }
        }

        internal void ProcessRecord(byte[] data, bool complete)
        {
            object flags;
            if (PendingError != null)
            {
                return;
            }
            if (connectionState == 2)
            {
                if (LastResponse == null)
                {
                    responseBuffer.AppendOrSet(data);
                    if (complete)
                    {
                        LastResponse = responseBuffer.ToText();
                        responseBuffer.Allocate();
                        this.SetAwaiting(false);
                    }
                }
                else
                {
                    try
                    {
                        if (dataStream != null)
                        {
                            dataStream.Jb(data);
                        }
                    }
                    catch (System.Exception error)
                    {
                        this.SetError(error);
                    }
                }
                this.Deliver(data, complete);
                return;
            }
            try
            {
                if (certificateList == null || certificateList.GetTimeout() == 0)
                {
                    flags = Transport.GetFlags();
                    while (flags == (object)Transport.GetFlags() && connectionState != 3)
                    {
                        HashtableAccessor.w(SyncRoot, 100);
                        if (connectionState == 2)
                        {
                            this.ProcessRecord(data, complete);
                            break;
                        }
                    }
                }
                else
                {
                    switch (certificateList.GetTimeout())
                    {
                        case 1:
                            this.HandleConnectResponse(data, complete);
                            break;
                        case 2:
                        case 6:
                            this.HandleSocks4Response(data, complete);
                            break;
                        case 3:
                            this.HandleSocks5Response(data, complete);
                            break;
                        case 4:
                        case 5:
                            this.HandleAuthResponse(data, complete);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (CodecException error)
            {
                this.SetError(error);
                if (closeMode == 1)
                {
                    connectionState = 0;
                }
                try
                {
                    Transport.w(false, false);
                }
                catch (CodecException)
                {
                }
            }
        }

        internal void Fail(CodecException error)
        {
            if (error != null)
            {
                this.SetError(error);
            }
            base.CloseRecordFile();
            RetryCount = 0;
            if (connectionState == 1)
            {
                this.SendAlert(PendingError == null ? new CodecException(32000, StringDecryptor.DecryptString(1421193961)) : CodecException.Of(PendingError));
            }
            else if (connectionState != 0)
            {
                this.HandleAlert(CodecException.Of(PendingError));
            }
            if (certificateList != null)
            {
                certificateList.SetInitialized(false);
            }
        }

        internal void NotifyError(CodecException error)
        {
            if (connectionState == 2)
            {
                base.RaiseError(error);
            }
        }

        internal void CheckRenegotiation()
        {
            bool ready = connectionState == 2;
            if (securityMode == 1)
            {
                ready = RetryCount == 3;
            }
            if (ready)
            {
                this.OnClosed();
            }
        }

        private bool NegotiateTls(int timeoutSeconds)
        {
            ISocketHandler handler;
            long deadline;
            int state;
            bool result = default;
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 448, 391);
            try
            {
                handler = null;
                if (this.Drain())
                {
                    handler = new SshSession(clientMode, this.GetMode());
                }
                else
                {
                    handler = new TlsStream(clientMode, requireCertificate, this.GetTimeout(), this.GetBanner(), this.GetMode(), clientAuth, WindowSize, verifyChain);
                }
                handler.SetCallback(this);
                handler.SetHostKeyStore(LocalEndpoint);
                handler.SetStrictMode(this.IsSupported());
                handler.SetAuthContext(sessionContext);
                handler.SetEventSink(sessionCache);
                handler.SetOptionFlags(MaxLength);
                handler.SetUserName(clientMode ? this.GetHost() : this.GetHostName());
                handler.SetAllowRekey(clientAuth);
                handler.SetClosed(verifyChain);
                handler.SetSessionId(DefaultCharset);
                Transport.AttachHandler(handler);
                try
                {
                    if (!Transport.XF())
                    {
                        Transport.w(true, true);
                    }
                }
                catch (System.Exception error)
                {
                    throw new CodecException(error);
                }
                if (timeoutSeconds > 0)
                {
                    deadline = ArrayCopier.XX() + timeoutSeconds * 1000;
                    state = connectionState;
                    while (RetryCount != 3 && connectionState == state)
                    {
                        this.WaitMilliseconds((int)(deadline - ArrayCopier.XX()));
                    }
                    if (connectionState == 0)
                    {
                        throw new CodecException(32000, StringDecryptor.DecryptString2(2062723304));
                    }
                }
                result = true;
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 880, 838);
            }
            return result;
        }

        private void CompleteConnect()
        {
            if (certificateList != null && certificateList.GetTimeout() != 0)
            {
                this.ReportError(StringDecryptor.DecodeString2(838501784), null);
            }
            this.ReportError(StringDecryptor.DecodeString4(748154588), null);
            this.FinishConnect();
        }

        private void FinishConnect()
        {
            bool ready = default;
            try
            {
                Transport.XJ(false);
                ready = true;
                switch (MaxRetries)
                {
                    case 1:
                        ready = this.NegotiateTls(StartTicks != 0L ? Counter : 20);
                        break;
                    case 2:
                        switch (RetryCount)
                        {
                            case 1:
                                RetryCount = 2;
                                Transport.Jg(ComponentBase.CrLfBytes);
                                Transport.XJ(true);
                                return;
                            case 2:
                                ready = this.NegotiateTls(StartTicks != 0L ? Counter : 20);
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
                if (ready)
                {
                    this.RestoreTransportSettings();
                    this.SendAlert(null);
                    Transport.XJ(receiving);
                    HashtableAccessor.Jp(SyncRoot);
                }
            }
            catch (CodecException error)
            {
                this.SetError(error);
                this.SendAlert(error);
                try
                {
                    Transport.w(false, false);
                }
                catch (CodecException)
                {
                }
            }
        }

        internal void Cleanup()
        {
            HashtableAccessor.Jp(SyncRoot);
            while (PendingError == null && !dispatcher.IsIdle())
            {
                this.WaitMilliseconds(20);
            }
        }

        public override void Interrupt()
        {
            object syncLock;
            nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(syncLock = SyncRoot, 940, 1003);
            try
            {
                try
                {
                    this.RunStateMachine(false, false);
                }
                catch (CodecException)
                {
                }
                this.InterruptCore();
            }
            finally
            {
                BufferFinalizer.Q(syncLock, 441, 399);
            }
        }

        internal void ReportStatus(string message)
        {
            this.LogMessage(message);
        }

        public virtual void LogMessage(string message)
        {
            if (MasterThread != null && (object)HashtableAccessor.Jm() != (object)MasterThread)
            {
                dispatcher.PrepareText(message);
                this.Cleanup();
                return;
            }
            if (listener != null)
            {
                listener.LogMessage(message);
            }
        }

        internal void VerifyCertificate(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            this.ValidateCertificate(certificate, subject, issuer, status, accept);
        }

        public virtual void ValidateCertificate(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            CryptoSession trusted;
            CryptoSession received;
            byte[] expected;
            if (MasterThread != null && (object)HashtableAccessor.Jm() != (object)MasterThread)
            {
                dispatcher.PrepareData(certificate, subject, issuer, status, accept);
                this.Cleanup();
                return;
            }
            trusted = this.ResetDeadline();
            received = new CryptoSession(certificate);
            if (acceptAnyCertificate)
            {
                accept[0] = true;
            }
            else if (trusted != null)
            {
                expected = trusted.GetPayload();
                if (!accept[0] && expected.Length > 0)
                {
                    if (BinaryCodec.SameBytesCheck(expected, wildcardCertificate))
                    {
                        accept[0] = true;
                    }
                    else
                    {
                        accept[0] = BinaryCodec.SameBytes(expected, received.GetPayload());
                    }
                }
            }
            peerCertificate = received;
            if (listener != null)
            {
                listener.ValidateCertificate(certificate, subject, issuer, status, accept);
            }
        }

        internal void OnError(CodecException error)
        {
            if (MasterThread != null && (object)HashtableAccessor.Jm() != (object)MasterThread)
            {
                dispatcher.PrepareReset(error);
                this.Cleanup();
                return;
            }
            if (error == null)
            {
                this.ReportError(StringDecryptor.DecodeString4(748154589), CodecException.Of(PendingError));
                sessionContext = Transport.GetText().GetAuthContext();
            }
            else
            {
                this.SetError(error);
                this.ReportError(StringDecryptor.DecryptString(1421193960), CodecException.Of(PendingError));
                try
                {
                    this.RunStateMachine(false, false);
                }
                catch (CodecException)
                {
                }
            }
            if (connectionState == 2 || error != null)
            {
                this.SendAlert(error);
            }
            RetryCount = 3;
        }

        internal void Abort(CodecException error, object sender, object state)
        {
            if (error != null)
            {
                this.SetError(error);
                this.ReportError(StringDecryptor.DecryptString(1421193960), CodecException.Of(PendingError));
            }
            else
            {
                this.ReportError(StringDecryptor.DecodeString3(1452862007), CodecException.Of(PendingError));
            }
            this.AbortInternal(error, sender, state, true);
        }

        internal void AbortInternal(CodecException error, object sender, object state, bool notify)
        {
            if (PendingError == null)
            {
                Transport.ux = true;
                Transport.XC();
            }
            else
            {
                try
                {
                    this.RunStateMachine(false, false);
                }
                catch (CodecException)
                {
                }
            }
            if (PendingError == null)
            {
                Transport.ux = true;
                Transport.XC();
            }
            else
            {
                try
                {
                    this.RunStateMachine(false, false);
                }
                catch (CodecException)
                {
                }
            }
            if (connectionState == 2 || error != null)
            {
                this.SendAlert(error);
            }
            RetryCount = 3;
        }

        public void ReportError(string message, CodecException error)
        {
            if (queueEvents && MasterThread != null && (object)HashtableAccessor.Jm() != (object)MasterThread)
            {
                dispatcher.PrepareNamed(message, error);
                this.Cleanup();
                return;
            }
            if (error != null)
            {
                this.Emit(message, error.Jm(), error.Js(), ComponentBase.NullMarker);
            }
            else
            {
                this.Emit(message, 0, StringDecryptor.Decode(1153487622), ComponentBase.NullMarker);
            }
        }

        public void SendAlert(CodecException error)
        {
            if (MasterThread != null && (object)HashtableAccessor.Jm() != (object)MasterThread)
            {
                dispatcher.PrepareRequest(error);
                this.Cleanup();
                return;
            }
            connectionState = error == null ? 2 : 0;
            if (certificateList != null)
            {
                certificateList.SetInitialized(connectionState == 2);
            }
            if (error != null)
            {
                this.Notify(error.Jm(), error.Js());
                return;
            }
            this.Notify(0, StringDecryptor.DecodeString3(1452862023));
            if (certificateList != null && certificateList.GetTimeout() != 0)
            {
                this.OnClosed();
            }
        }

        public void HandleAlert(CodecException error)
        {
            if (MasterThread != null && (object)HashtableAccessor.Jm() != (object)MasterThread)
            {
                dispatcher.PrepareResponse(error);
                this.Cleanup();
                return;
            }
            RetryCount = 0;
            connectionState = 0;
            if (certificateList != null)
            {
                certificateList.SetInitialized(false);
            }
            this.ReportError(StringDecryptor.DecryptString(1421193963), error);
            if (error != null)
            {
                this.OnStatus(error.Jm(), error.Js());
            }
            else
            {
                this.OnStatus(0, StringDecryptor.DecryptString3(1537393888));
            }
        }

        public virtual void Notify(int code, string text)
        {
            if (notifier != null)
            {
                notifier.Q(code, text);
            }
        }

        public virtual void Emit(string message, int code, string text, string detail)
        {
            if (notifier != null)
            {
                notifier.Q(message, code, text);
            }
        }

        public virtual void Deliver(byte[] data, bool complete)
        {
            if (notifier != null)
            {
                notifier.J(data, complete);
            }
        }

        public virtual void OnData(int code, byte[] data)
        {
        }

        public override void Report(int code, string text)
        {
            if (notifier != null)
            {
                notifier.a(code, text);
            }
        }

        public virtual void OnClosed()
        {
            if (notifier != null)
            {
                notifier.Q();
            }
        }

        public virtual void OnStatus(int code, string text)
        {
            if (notifier != null)
            {
                notifier.X(code, text);
            }
        }

        static TlsConnection()
        {
            userAgent = StringDecryptor.GetText(1768585084);
            string[] messages = new string[9];
            messages[0] = ComponentBase.NullMarker;
            messages[1] = StringDecryptor.DecodeString(1698793409);
            messages[2] = StringDecryptor.Decode(1153487623);
            messages[3] = StringDecryptor.DecryptString2(2062723311);
            messages[4] = StringDecryptor.DecryptText(226261265);
            messages[5] = StringDecryptor.GetText(1768585085);
            messages[6] = StringDecryptor.DecodeString(1698793408);
            messages[7] = StringDecryptor.Decode(1153487620);
            messages[8] = StringDecryptor.DecryptString2(2062723310);
            socks5Messages = messages;
            messages = new string[4];
            messages[0] = ComponentBase.NullMarker;
            messages[1] = StringDecryptor.DecryptString3(1537393891);
            messages[2] = StringDecryptor.DecodeString2(838501785);
            messages[3] = StringDecryptor.DecodeString3(1452861992);
            socks4Messages = messages;
            wildcardCertificate = BinaryCodec.EncodeUtf8(StringDecryptor.DecodeString2(838501865));
        }
    }
}

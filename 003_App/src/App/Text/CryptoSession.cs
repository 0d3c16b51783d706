namespace App.Text
{
    internal sealed partial class CryptoSession : CloneableBase, IDataProvider
    {
        protected internal static int[] FlagValues;
        protected internal static string[] FlagNames;
        public static string FirstToken;
        public static string SecondToken;
        string[] IDataProvider.Q()
        {
            string[] names = new string[4] { StringDecryptor.DecodeString(1698793424), StringDecryptor.Decode(1153487659), StringDecryptor.DecryptString2(2062723320), StringDecryptor.DecryptText(226261276) };
            return names;
        }

        bool IDataProvider.J()
        {
            bool result = true;
            return result;
        }

        private byte[] encoded = RuntimeInfo.Payload;
        private byte[] source = BinaryCodec.EncodeUtf8(StringDecryptor.DecryptText(226261277));
        private string accessKey = RuntimeInfo.Prefix;
        private string assignedSubject = RuntimeInfo.Prefix;
        private string storeKey = StringDecryptor.GetText(1768584998);
        private string subject = RuntimeInfo.Prefix;
        private int status = -1;
        private int mode = 0;
        private SessionSettings settings = null;
        private ObjectList entries = null;
        private CertExporter handler = null;
        private bool isEditable = false;
        private bool isLoaded = false;
        public CryptoSession()
        {
            isEditable = true;
            settings = new SessionSettings();
        }

        public CryptoSession(SessionSettings sessionSettings)
        {
            encoded = RuntimeInfo.Payload;
            source = BinaryCodec.EncodeUtf8(StringDecryptor.DecryptString3(1537393821));
            this.accessKey = RuntimeInfo.Prefix;
            this.assignedSubject = RuntimeInfo.Prefix;
            storeKey = StringDecryptor.DecodeString2(838501840);
            subject = RuntimeInfo.Prefix;
            status = -1;
            mode = 0;
            settings = null;
            entries = null;
            handler = null;
            isEditable = false;
            isLoaded = false;
            settings = sessionSettings;
            isEditable = false;
        }

        public CryptoSession(int mode, byte[] source, string storeKey, string subject, byte[] encoded) : this()
        {
            isEditable = false;
            this.Load(mode, source, storeKey, subject, encoded);
        }

        public CryptoSession(int mode, byte[] source, string storeKey, string subject) : this(mode, source, storeKey, subject, RuntimeInfo.Payload)
        {
        }

        public CryptoSession(int mode, string source, string storeKey, string subject) : this(mode, BinaryCodec.EncodeUtf8(source), storeKey, subject, RuntimeInfo.Payload)
        {
        }

        public CryptoSession(int mode, string source, string storeKey, byte[] encoded) : this(mode, BinaryCodec.EncodeUtf8(source), storeKey, RuntimeInfo.Prefix, encoded)
        {
        }

        public CryptoSession(int mode, byte[] source, string storeKey, byte[] encoded) : this(mode, source, storeKey, RuntimeInfo.Prefix, encoded)
        {
        }

        public CryptoSession(byte[] encoded) : this(9, encoded, RuntimeInfo.Prefix, StringDecryptor.Decode(1153487656), RuntimeInfo.Payload)
        {
        }

        public CryptoSession(string path) : this(8, BinaryCodec.EncodeUtf8(path), RuntimeInfo.Prefix, StringDecryptor.DecodeString2(838501865), RuntimeInfo.Payload)
        {
        }

        private void Load(int mode, byte[] source, string storeKey, string subject, byte[] encoded)
        {
            this.mode = mode;
            this.source = BinaryCodec.CopyBytes(source);
            this.storeKey = storeKey;
            this.subject = subject;
            this.encoded = BinaryCodec.CopyBytes(encoded);
            this.accessKey = storeKey;
            if (mode == 11 || mode == 12)
            {
                handler = new EntryExtractor();
            }
            else if (ComponentBase.EnabledFlag)
            {
                handler = new NetworkHandler();
            }
            else if (mode == 0)
            {
                handler = new CertificateStore2();
            }
            else if (mode == 1)
            {
                handler = new CertificateStore2();
            }
            else if (mode < 6)
            {
                if (mode == 3)
                {
                    handler = new RecordSession();
                }
                else if (mode == 2)
                {
                    handler = new RecordSession();
                }
                else
                {
                    throw new CodecException(271, StringDecryptor.DecodeString2(838501866));
                }
            }
            else
            {
                handler = new RecordStore();
                if (source.Length > 0)
                {
                    if (mode != 6 && mode != 8)
                    {
                        this.encoded = BinaryCodec.CopyBytes(source);
                    }
                }
            }

            handler.Initialize(mode, source, storeKey);
            settings = handler.CreateMessageBytes(subject, encoded);
            this.assignedSubject = subject;
            isLoaded = true;
        }

        public CertExporter GetHandler()
        {
            CertExporter result = handler;
            return result;
        }

        public byte[] GetData()
        {
            byte[] result = source;
            return result;
        }

        public string GetEndpoint()
        {
            string result = storeKey;
            return result;
        }

        public int GetMode()
        {
            int result = mode;
            return result;
        }

        public void SetMode(int value)
        {
            if (isLoaded)
            {
                throw new CodecException(290, StringDecryptor.DecryptString2(2062723327));
            }

            mode = value;
        }

        public void SetData(byte[] value)
        {
            if (isLoaded)
            {
                throw new CodecException(290, StringDecryptor.DecodeString4(748154580));
            }

            source = BinaryCodec.CopyBytes(value);
        }

        public void SetDataSegment(byte[] buffer, int offset, int length)
        {
            if (isLoaded)
            {
                throw new CodecException(290, StringDecryptor.Decode(1153487657));
            }

            source = BinaryCodec.Slice(buffer, offset, length);
        }

        public void SetEndpoint(string value)
        {
            if (isLoaded)
            {
                throw new CodecException(290, StringDecryptor.DecryptString(1421193973));
            }

            storeKey = value;
            this.accessKey = value;
            if (ComponentBase.EnabledFlag)
            {
                handler = new NetworkHandler();
            }
            else
            {
                if (mode == 0)
                {
                    handler = new CertificateStore2();
                }
                else if (mode == 1)
                {
                    handler = new CertificateStore2();
                }
                else if (mode < 6)
                {
                    if (mode == 3)
                    {
                        handler = new RecordSession();
                    }
                    else if (mode == 2)
                    {
                        handler = new RecordSession();
                    }
                    else
                    {
                        throw new CodecException(271, StringDecryptor.DecodeString3(1452862010));
                    }
                }
                else
                {
                    handler = new RecordStore();
                    if (source.Length > 0)
                    {
                        if (mode != 6 && mode != 8)
                        {
                            encoded = BinaryCodec.CopyBytes(source);
                        }
                    }
                }
            }

            handler.Initialize(mode, source, value);
        }

        public void SetHost(string value)
        {
            if (isLoaded)
            {
                throw new CodecException(290, StringDecryptor.DecodeString(1698793427));
            }

            subject = value;
            settings = handler.CreateMessageBytes(value, encoded);
            isLoaded = true;
        }

        public void SetPayload(byte[] value)
        {
            if (isLoaded)
            {
                throw new CodecException(290, StringDecryptor.DecodeString3(1452862011));
            }

            encoded = BinaryCodec.CopyBytes(value);
            settings = handler.CreateMessageBytes(subject, value);
            isLoaded = true;
        }

        public void SetPayloadSegment(byte[] buffer, int offset, int length)
        {
            if (isLoaded)
            {
                throw new CodecException(290, StringDecryptor.GetText(1768585058));
            }

            encoded = BinaryCodec.Slice(buffer, offset, length);
            settings = handler.CreateMessageBytes(subject, encoded);
            isLoaded = true;
        }

        public CryptoSession[] BuildSessions()
        {
            CryptoSession[] sessions;
            if (handler == null)
            {
                sessions = null;
            }
            else
            {
                try
                {
                    sessions = handler.ExportItems(settings.GetKey());
                }
                catch (System.Exception ex)
                {
                    throw new CodecException(274, FramedStage.Concat(StringDecryptor.Decode(1153487670), CodecException.Jp(ex), 260, 257));
                }
            }

            return sessions;
        }

        public byte[] GetPayload()
        {
            if (encoded == null || encoded.Length == 0)
            {
                byte[] raw = this.GetRawBytes();
                if (mode != 10)
                {
                    if (raw.Length > 0)
                    {
                        encoded = BinaryCodec.Protect(raw, StringDecryptor.DecryptString2(2062723326));
                    }
                }
                else
                {
                    encoded = raw;
                }
            }

            byte[] result = encoded;
            return result;
        }

        public byte[] GetRawBytes()
        {
            if (settings == null)
            {
                byte[] empty = RuntimeInfo.Payload;
                return empty;
            }

            byte[] raw = settings.GetPayload();
            return raw;
        }

        public string ReadText()
        {
            string text = RuntimeInfo.Prefix;
            byte[] bytes = this.LookupBytes(FieldNames.Xo);
            if (bytes != null)
            {
                if (bytes.Length > 0)
                {
                    StringLengthHelper sequence = new StringLengthHelper();
                    sequence.C(bytes);
                    int index = 0;
                    while (index < sequence.JQ())
                    {
                        ErrorHelper item = (ErrorHelper) sequence.L(index);
                        if (item.Q != null)
                        {
                            if (StringLengthHelper.Q(text, 1015, 1010) > 0)
                            {
                                text = text + StringDecryptor.DecodeString4(748154581);
                            }

                            text = text + item.Q;
                        }

                        index++;
                    }
                }
            }

            return text;
        }

        public byte[] LookupBytes(string name)
        {
            byte[] value = RuntimeInfo.Payload;
            if (entries == null)
            {
                this.EnsureTable();
            }

            if (entries != null)
            {
                int index = 0;
                while (index < entries.CountItems())
                {
                    PowerShellServer.core.NamedBuffer entry = (PowerShellServer.core.NamedBuffer) entries.GetAt(index);
                    if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(name, entry.GetName(), 326, 269))
                    {
                        value = entry.GetPayload();
                        break;
                    }

                    index++;
                }
            }

            byte[] result = value;
            return result;
        }

        public void AddEntry(string name, byte[] value)
        {
            if (!isEditable)
            {
                throw new CodecException(202, StringDecryptor.DecryptString3(1537393820));
            }

            if (entries == null)
            {
                this.EnsureTable();
            }

            if (entries != null)
            {
                int index = 0;
                while (index < entries.CountItems())
                {
                    PowerShellServer.core.NamedBuffer entry = (PowerShellServer.core.NamedBuffer) entries.GetAt(index);
                    if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(name, entry.GetName(), 673, 746))
                    {
                        entry.SetPayload(value);
                        return;
                    }

                    index++;
                }

                ListHelper.X(entries, new PowerShellServer.core.NamedBuffer(name, BinaryCodec.CopyBytes(value)), 753, 729);
            }
        }

        public ObjectList EnsureTable()
        {
            if (entries == null)
            {
                if (settings != null)
                {
                    entries = settings.GetOptions();
                }
            }

            ObjectList result = entries;
            return result;
        }

        public string ReadNames()
        {
            string names = RuntimeInfo.Prefix;
            byte[] bytes = this.LookupBytes(FieldNames.XY);
            if (bytes != null)
            {
                if (bytes.Length > 0)
                {
                    BoolToSwitch sequence = new BoolToSwitch();
                    sequence.C(bytes);
                    int index = 0;
                    while (index < sequence.JQ())
                    {
                        names = HelperElement.Concatenate(names, StringLengthHelper.Q(names, 473, 476) > 0 ? StringDecryptor.DecodeString4(748154581) : RuntimeInfo.Prefix, ((ObjectIdentifierElement) sequence.L(index)).Oid, 713, 706);
                        index++;
                    }
                }
            }

            string result = names;
            return result;
        }

        public void ParseEntries(string value)
        {
            if (!isEditable)
            {
                throw new CodecException(202, StringDecryptor.DecodeString(1698793426));
            }

            BoolToSwitch sequence = new BoolToSwitch();
            string[] parts = BinaryCodec.SplitStringDefault(value, StringDecryptor.Decode(1153487671));
            int index = 0;
            while (index < parts.Length)
            {
                string oid = CipherFactory.NormalizePath(parts[index], 190, 149);
                ObjectIdentifierElement element = new ObjectIdentifierElement();
                element.Oid = oid;
                sequence.u(element);
                index++;
            }

            this.AddEntry(FieldNames.XY, sequence.JJ());
        }

        public string ReadKeyId()
        {
            string result = RuntimeInfo.Prefix;
            byte[] bytes = this.LookupBytes(FieldNames.Xd);
            if (bytes != null)
            {
                if (bytes.Length > 0)
                {
                    BerCodec reader = new BerCodec(bytes);
                    reader.TrimToPayload();
                    reader.ReadElement();
                    reader.TrimToPayload();
                    reader.TrimToPayload();
                    reader.TrimToPayload();
                    while (!reader.IsExhausted())
                    {
                        BerCodec element = new BerCodec(reader.ReadElement());
                        element.TrimToPayload();
                        if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(element.ReadObjectIdText(), FieldNames.JT, 715, 640))
                        {
                            result = BinaryCodec.ToText(element.ReadElement());
                            break;
                        }
                    }
                }
            }

            return result;
        }

        public string GetAccountName()
        {
            string result = RuntimeInfo.Prefix;
            if (settings != null)
            {
                result = settings.GetSessionName();
            }

            return result;
        }

        public string GetServerName()
        {
            string result = RuntimeInfo.Prefix;
            if (settings != null)
            {
                result = settings.GetHost();
            }

            return result;
        }

        public int CompareExpiry()
        {
            System.DateTime now = DateValue.ParseDate(DateValue.FormatWith(StringDecryptor.DecryptString2(2062723325)));
            System.DateTime validFrom = DateValue.ParseDate(this.GetAccountName());
            System.DateTime validTo = DateValue.ParseDate(this.GetServerName());
            int state;
            if (now.CompareTo(validFrom) >= 0)
            {
                if (now.CompareTo(validTo) <= 0)
                {
                    state = 0;
                }
                else
                {
                    state = 1;
                }
            }
            else
            {
                state = -1;
            }

            int result = state;
            return result;
        }

        public string GetHostName()
        {
            string result = subject;
            if (settings != null)
            {
                result = settings.GetLabel();
            }

            return result;
        }

        public string GetSecret()
        {
            string result = StringDecryptor.DecryptString3(1537393799);
            if (settings != null)
            {
                result = settings.GetToken();
            }

            return result;
        }

        public string GetTypeName()
        {
            string result = StringDecryptor.DecryptString2(2062723258);
            if (handler != null)
            {
                result = handler.GetName(settings.GetKey());
            }

            return result;
        }

        public bool CheckFlag()
        {
            bool result = false;
            if (handler != null)
            {
                result = handler.HasRecords(settings.GetKey());
            }

            return result;
        }

        public string GetQualifiedName()
        {
            string result = StringDecryptor.Decode(1153487716);
            if (handler != null)
            {
                result = handler.ReadText(settings.GetKey(), this.accessKey);
            }

            return result;
        }

        public string GetSignature()
        {
            string result = StringDecryptor.DecryptString(1421193919);
            if (handler != null)
            {
                result = handler.FindPath(subject, encoded);
            }

            return result;
        }

        public int GetStatus()
        {
            int result = 0;
            if (handler != null)
            {
                if (status == -1)
                {
                    status = handler.GetCount();
                    if (status == -1)
                    {
                        string name = this.GetDomain();
                        if (name != null && StringLengthHelper.Q(name, 665, 668) != 0)
                        {
                            if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(name, FirstToken, 499, 440))
                            {
                                status = 1;
                            }
                            else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(name, SecondToken, 980, 927))
                            {
                                status = 2;
                            }
                            else
                            {
                                status = 255;
                            }
                        }
                        else
                        {
                            status = 0;
                        }
                    }
                }

                result = status;
            }

            return result;
        }

        public string GetDomain()
        {
            string result = RuntimeInfo.Prefix;
            if (settings != null)
            {
                result = settings.GetSecret();
            }

            return result;
        }

        public void ApplyName(string value)
        {
            if (!isEditable)
            {
                throw new CodecException(202, StringDecryptor.DecodeString3(1452862012));
            }

            if (settings != null)
            {
                settings.SetSecret(value);
            }
        }

        public int GetVersion()
        {
            int result = 0;
            if (settings != null)
            {
                result = settings.GetFlags();
            }

            return result;
        }

        public string GetIssuer()
        {
            string result = RuntimeInfo.Prefix;
            if (settings != null)
            {
                result = settings.GetSalt();
            }

            return result;
        }

        public string GetPayloadText()
        {
            string result = RuntimeInfo.Prefix;
            if (settings != null)
            {
                result = settings.GetRegion();
            }

            return result;
        }

        public string GetUserName()
        {
            string result = settings.GetNote();
            return result;
        }

        public string GetCode()
        {
            string result = settings.GetOwner();
            return result;
        }

        public string BuildFlagString()
        {
            int flags = this.ComputeChecksum();
            string text = RuntimeInfo.Prefix;
            if (flags != 0)
            {
                int index = 0;
                while (index < FlagValues.Length)
                {
                    if ((flags & FlagValues[index]) == FlagValues[index])
                    {
                        if (StringLengthHelper.Q(text, 521, 524) > 0)
                        {
                            text = FramedStage.Concat(text, StringDecryptor.Decode(1153487668), 744, 749);
                        }

                        text = FramedStage.Concat(text, FlagNames[index], 588, 585);
                    }

                    flags &= ~FlagValues[index];
                    index++;
                }
            }

            if (flags != 0)
            {
                if (StringLengthHelper.Q(text, 423, 418) > 0)
                {
                    text = FramedStage.Concat(text, StringDecryptor.DecryptString(1421193972), 742, 739);
                }

                text = text + StringDecryptor.GetText(1768585059) + BinaryCodec.LongToText(flags, 4);
            }

            string result = text;
            return result;
        }

        public void ParseFlags(string value)
        {
            if (!isEditable)
            {
                throw new CodecException(202, StringDecryptor.DecodeString(1698793426));
            }

            int flags = 0;
            string[] parts = BinaryCodec.SplitStringDefault(value, StringDecryptor.DecryptText(226261274));
            int index = 0;
            while (index < parts.Length)
            {
                string name = CipherFactory.NormalizePath(parts[index], 650, 673);
                for (int flagIndex = 0; flagIndex < FlagNames.Length; flagIndex++)
                {
                    if (BinaryCodec.TextEquals(name, FlagNames[flagIndex]))
                    {
                        flags |= FlagValues[flagIndex];
                    }
                }

                index++;
            }

            this.StoreChecksum(flags);
        }

        public int ComputeChecksum()
        {
            int flags = 0;
            byte[] bytes = this.LookupBytes(FieldNames.Xr);
            if (bytes != null)
            {
                if (bytes.Length != 0)
                {
                    BitStringElement element = new BitStringElement();
                    element.Decode(bytes);
                    int value = BinaryCodec.ReadInt(element.Content, 0, element.Content.Length);
                    flags = value & 255;
                }
            }

            return flags;
        }

        public void StoreChecksum(int value)
        {
            if (!isEditable)
            {
                throw new CodecException(202, StringDecryptor.DecodeString(1698793426));
            }

            if (value > 0)
            {
                BitStringElement element = new BitStringElement();
                element.Content = BinaryCodec.IntToBytesSized(value, 2);
                this.AddEntry(FieldNames.Xr, element.GetEncoded());
            }
            else
            {
                if (entries == null)
                {
                    this.EnsureTable();
                }

                if (entries != null)
                {
                    int index = 0;
                    while (index < entries.CountItems())
                    {
                        PowerShellServer.core.NamedBuffer entry = (PowerShellServer.core.NamedBuffer) entries.GetAt(index);
                        if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(FieldNames.Xr, entry.GetName(), 431, 484))
                        {
                            entries.RemoveAtIndex(index);
                            break;
                        }

                        index++;
                    }
                }
            }
        }

        public string GetIdentifier()
        {
            string result = RuntimeInfo.Prefix;
            if (settings != null)
            {
                result = settings.GetCookie();
            }

            return result;
        }

        public Handle GetRecord()
        {
            Handle result = null;
            if (handler != null)
            {
                result = handler.Find(settings.GetKey(), this.accessKey);
            }

            return result;
        }

        public Certificate2 GetResult()
        {
            Certificate2 result = null;
            if (handler != null)
            {
                result = handler.Locate(subject, encoded);
            }

            return result;
        }

        public nint GetHandle()
        {
            nint result = System.IntPtr.Zero;
            if (handler != null)
            {
                result = handler.GetHandleSize();
            }

            return result;
        }

        public override object Clone()
        {
            object copy = MemberwiseClone();
            return copy;
        }
    }
}

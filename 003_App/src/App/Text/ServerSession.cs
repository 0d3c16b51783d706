using System;
using System.Management.Automation;
using App.Text;

namespace App.Text
{
    using System;
    using System.Collections.Generic;
    using System.Management.Automation;

    internal sealed class ServerSession : IProviderContext
    {
        private ErrorSink errorSink;
        private bool force;
        private int port;
        private int timeout;

        private FileTransferClient client;
        private readonly object syncRoot;
        private int authMode;
        private string certPassword;
        private string certStore;
        private int certStoreType;
        private string certSubject;
        private string compressionAlgorithms;
        private string[] config;
        private PSCredential credential;
        private string encryptionAlgorithms;
        private string firewallHost;
        private string firewallPassword;
        private int firewallPort;
        private int firewallType;
        private string firewallUser;
        private string localIP;
        private string logFile;
        private string password;
        private string server;
        private string sshAccept;
        private string user;

        public ServerSession()
        {
            this.syncRoot = new object();
            this.authMode = 5;
            this.certPassword = StringDecryptor.DecryptString(1421193919);
            this.certStore = StringDecryptor.DecodeString(1698793334);
            this.certStoreType = 0;
            this.certSubject = StringDecryptor.Decode(1153487716);
            this.compressionAlgorithms = StringDecryptor.DecryptString(1421193851);
            this.config = null;
            this.credential = null;
            this.encryptionAlgorithms = StringDecryptor.DecryptText(226261394);
            this.firewallHost = StringDecryptor.DecryptString3(1537393799);
            this.firewallPassword = StringDecryptor.DecryptString2(2062723258);
            this.firewallPort = 0;
            this.firewallType = 0;
            this.firewallUser = StringDecryptor.DecodeString3(1452862072);
            this.force = false;
            this.localIP = StringDecryptor.DecryptString(1421193919);
            this.logFile = StringDecryptor.DecodeString(1698793337);
            this.password = StringDecryptor.DecodeString3(1452862072);
            this.port = 22;
            this.server = StringDecryptor.DecodeString(1698793354);
            this.sshAccept = StringDecryptor.DecodeString3(1452862072);
            this.timeout = 10;
            this.user = StringDecryptor.DecodeString(1698793354);
            this.client = new FileTransferClient(this, this.syncRoot);
        }

        public bool CheckConnected()
        {
            if (this.client != null)
            {
                return this.client.IsConnected();
            }
            return false;
        }

        internal FileTransferClient Attach(ErrorSink sink, IProviderContext owner)
        {
            this.errorSink = sink;
            if (this.client != null)
            {
                this.client.AttachListener(owner);
                this.client.SetElapsed(this.ReadTimeout());
            }
            return this.client;
        }

        internal void Disconnect()
        {
            this.errorSink = null;
            if (this.client != null)
            {
                this.client.AttachListener(null);
            }
        }

        internal void Connect()
        {
            this.ApplyConfig();
            if (this.CheckConnected())
            {
                return;
            }
            if (this.ReadCredential() != null)
            {
                CredentialHandle handle = new CredentialHandle(this.ReadCredential());
                this.client.SetUserName(handle.GetDomainUser());
                this.client.SetPassword(handle.ToPlainText());
            }
            else if ((this.ReadUser() != null) && (this.ReadPassword() != null))
            {
                this.client.SetUserName(this.ReadUser());
                this.client.SetPassword(this.ReadPassword());
            }
            string str = this.ReadLocalIP();
            if (!SspiHelper.IsEmpty(str, 656, 660))
            {
                this.client.SetLocalHost(str);
            }
            this.client.SetFirewall(SafeRunnerBase.CreateResult(this.ReadFirewallTypeCode(), this.ReadFirewallHost(), this.ReadFirewallPort(), this.ReadFirewallUser(), this.ReadFirewallPassword()));
            this.client.IntToText(this.ReadBufferSize());
            if (!SspiHelper.IsEmpty(this.ReadSSHAccept(), 747, 751))
            {
                this.client.ReadConfigProperty(FramedStage.Concat(StringDecryptor.DecryptText(226261397), this.ReadSSHAccept(), 220, 217));
            }
            this.client.ApplyConfigString(this.ReadServer());
            if (this.ReadPort() != 0)
            {
                this.client.SetCompressionLevel(this.ReadPort());
            }
            if (this.ReadTimeout() != 0)
            {
                this.client.SetElapsed(this.ReadTimeout());
            }
            this.client.SetCertificate(SafeRunnerBase.CreateModule(this.ReadCertStoreCount(), this.ReadCertStore(), this.ReadCertPassword(), this.ReadCertSubject()));
            if (!SspiHelper.IsEmpty(this.ReadCompressionAlgorithms(), 565, 561))
            {
                this.client.SetCompressionAlgorithmsFromText(this.ReadCompressionAlgorithms());
            }
            if (!SspiHelper.IsEmpty(this.ReadEncryptionAlgorithms(), 179, 183))
            {
                this.client.SetEncryptionAlgorithmsFromText(this.ReadEncryptionAlgorithms());
            }
            this.client.Connect(this.client.GetRemoteHost(), this.client.GetRemotePort());
        }

        internal void Close()
        {
            if (this.client != null)
            {
                if (this.client.IsConnected())
                {
                    this.client.AttachListener(null);
                    this.client.CloseSilently();
                }
            }
            this.client = null;
        }

        internal void ApplyConfig()
        {
            SafeRunnerBase.AddValidNames(this.client, this.ReadConfig());
        }

        internal void Reset()
        {
            if (this.client != null)
            {
                this.client.InterruptCore();
            }
        }

        public void WriteRecord(int code, string message)
        {
        }

        public void WriteNamedValue(string name, int code, string message)
        {
        }

        public void WriteLabeledValue(int code, string message)
        {
        }

        public void WriteKeyValue(string name, string message)
        {
        }

        public void WriteError(int code, string message)
        {
            if (this.errorSink != null)
            {
                this.errorSink.WriteMessage(MessageFormatter.Format(StringDecryptor.DecodeString2(838501739), code, message, 507, 486));
            }
        }

        public void WriteMessage(string message)
        {
            if (this.errorSink != null)
            {
                this.errorSink.SetLocation(message);
            }
        }

        public void TryDecrypt(byte[] certificate, string subject, string issuer, bool[] accept)
        {
            accept[0] = this.errorSink.ConfirmWrite(certificate, subject, accept[0]);
        }

        public int ReadBufferSize()
        {
            return this.authMode;
        }

        public void SetMode(int value)
        {
            this.authMode = value;
        }

        public string ReadAuthMode()
        {
            switch (this.authMode)
            {
                case 2:
                    return StringDecryptor.DecodeString3(1452862125);

                case 3:
                    return StringDecryptor.DecryptString(1421193850);

                case 5:
                    return StringDecryptor.DecodeString4(748154433);
            }
            return StringDecryptor.DecryptString3(1537393799);
        }

        public void WriteAuthMode(string value)
        {
            if (value == null)
            {
                value = StringDecryptor.DecryptText(226261343);
            }
            string str = StringHelper.Normalize(value, 316, 271);
            if (str == null)
            {
                return;
            }
            if (CertificateHelper.MatchesName(str, StringDecryptor.DecryptString(1421193845), 94, 111))
            {
                this.SetMode(2);
            }
            else if (CertificateHelper.MatchesName(str, StringDecryptor.GetText(1768585210), 989, 1004))
            {
                this.SetMode(3);
            }
            else if (CertificateHelper.MatchesName(str, StringDecryptor.DecryptString3(1537393685), 690, 643))
            {
                this.SetMode(5);
            }
        }

        public string ReadCertPassword()
        {
            return this.certPassword;
        }

        public void WriteCertPassword(string value)
        {
            this.certPassword = value;
        }

        public string ReadCertStore()
        {
            return this.certStore;
        }

        public void WriteCertStore(string value)
        {
            this.certStore = value;
        }

        public int ReadCertStoreCount()
        {
            return this.certStoreType;
        }

        public void WriteCertStoreCount(int value)
        {
            this.certStoreType = value;
        }

        public string ReadCertStoreType()
        {
            switch (this.certStoreType)
            {
                case 0:
                    return StringDecryptor.DecryptString(1421193844);

                case 1:
                    return StringDecryptor.DecodeString4(748154434);

                case 2:
                    return StringDecryptor.DecryptString3(1537393684);

                case 3:
                    return StringDecryptor.DecodeString2(838501740);

                case 6:
                    return StringDecryptor.DecodeString3(1452862093);

                case 7:
                    return StringDecryptor.DecryptString(1421193847);

                case 11:
                    return StringDecryptor.DecodeString4(748154435);
            }
            return StringDecryptor.DecryptString3(1537393799);
        }

        public void WriteCertStoreType(string value)
        {
            if (value == null)
            {
                value = StringDecryptor.GetText(1768584998);
            }
            string str = StringHelper.Normalize(value, 802, 785);
            if (str == null)
            {
                return;
            }
            if (LookupCache.CertStoreTypes == null)
            {
                Dictionary<string, int> dictionary = new Dictionary<string, int>(7);
                dictionary.Add(StringDecryptor.DecryptString3(1537393687), 0);
                dictionary.Add(StringDecryptor.DecodeString4(748154444), 1);
                dictionary.Add(StringDecryptor.DecryptString(1421193846), 2);
                dictionary.Add(StringDecryptor.DecodeString3(1452862094), 3);
                dictionary.Add(StringDecryptor.DecodeString2(838501741), 4);
                dictionary.Add(StringDecryptor.DecryptString3(1537393686), 5);
                dictionary.Add(StringDecryptor.DecodeString4(748154445), 6);
                LookupCache.CertStoreTypes = dictionary;
            }
            int num = 0;
            if (!LookupCache.CertStoreTypes.TryGetValue(str, out num))
            {
                return;
            }
            switch (num)
            {
                case 0:
                    this.WriteCertStoreCount(0);
                    break;

                case 1:
                    this.WriteCertStoreCount(1);
                    break;

                case 2:
                    this.WriteCertStoreCount(2);
                    break;

                case 3:
                    this.WriteCertStoreCount(3);
                    break;

                case 4:
                    this.WriteCertStoreCount(6);
                    break;

                case 5:
                    this.WriteCertStoreCount(7);
                    break;

                case 6:
                    this.WriteCertStoreCount(11);
                    break;
            }
        }

        public string ReadCertSubject()
        {
            return this.certSubject;
        }

        public void WriteCertSubject(string value)
        {
            this.certSubject = value;
        }

        public string ReadCompressionAlgorithms()
        {
            return this.compressionAlgorithms;
        }

        public void WriteCompressionAlgorithms(string value)
        {
            this.compressionAlgorithms = value;
        }

        public string[] ReadConfig()
        {
            return this.config;
        }

        public void WriteConfig(string[] value)
        {
            this.config = value;
        }

        public PSCredential ReadCredential()
        {
            return this.credential;
        }

        public void WriteCredential(PSCredential value)
        {
            this.credential = value;
        }

        public string ReadEncryptionAlgorithms()
        {
            return this.encryptionAlgorithms;
        }

        public void WriteEncryptionAlgorithms(string value)
        {
            this.encryptionAlgorithms = value;
        }

        public string ReadFirewallHost()
        {
            return this.firewallHost;
        }

        public void WriteFirewallHost(string value)
        {
            this.firewallHost = value;
        }

        public string ReadFirewallPassword()
        {
            return this.firewallPassword;
        }

        public void WriteFirewallPassword(string value)
        {
            this.firewallPassword = value;
        }

        public int ReadFirewallPort()
        {
            return this.firewallPort;
        }

        public void WriteFirewallPort(int value)
        {
            this.firewallPort = value;
        }

        public int ReadFirewallTypeCode()
        {
            return this.firewallType;
        }

        public void WriteFirewallTypeCode(int value)
        {
            this.firewallType = value;
        }

        public string ReadFirewallType()
        {
            switch (this.firewallType)
            {
                case 0:
                    return StringDecryptor.DecodeString4(748154446);

                case 1:
                    return StringDecryptor.DecryptString3(1537393681);

                case 2:
                    return StringDecryptor.DecodeString2(838501742);

                case 3:
                    return StringDecryptor.DecodeString3(1452862095);
            }
            return StringDecryptor.DecryptString(1421193919);
        }

        public void WriteFirewallType(string value)
        {
            if (value == null)
            {
                value = StringDecryptor.GetText(1768584998);
            }
            string str = StringHelper.Normalize(value, 333, 382);
            if (str == null)
            {
                return;
            }
            if (CertificateHelper.MatchesName(str, StringDecryptor.DecodeString4(748154378), 299, 282))
            {
                this.WriteFirewallTypeCode(0);
            }
            else if (CertificateHelper.MatchesName(str, StringDecryptor.DecodeString(1698793336), 280, 297))
            {
                this.WriteFirewallTypeCode(1);
            }
            else if (CertificateHelper.MatchesName(str, StringDecryptor.DecodeString2(838501743), 449, 496))
            {
                this.WriteFirewallTypeCode(2);
            }
            else if (CertificateHelper.MatchesName(str, StringDecryptor.DecryptString2(2062723192), 60, 13))
            {
                this.WriteFirewallTypeCode(3);
            }
        }

        public string ReadFirewallUser()
        {
            return this.firewallUser;
        }

        public void WriteFirewallUser(string value)
        {
            this.firewallUser = value;
        }

        public bool ReadForce()
        {
            return this.force;
        }

        public void WriteForce(bool value)
        {
            this.force = value;
        }

        public string ReadLocalIP()
        {
            return this.localIP;
        }

        public void WriteLocalIP(string value)
        {
            this.localIP = value;
        }

        public string ReadLogFile()
        {
            return this.logFile;
        }

        public void WriteLogFile(string value)
        {
            this.logFile = value;
        }

        public string ReadPassword()
        {
            return this.password;
        }

        public void WritePassword(string value)
        {
            this.password = value;
        }

        public int ReadPort()
        {
            return this.port;
        }

        public void WritePort(int value)
        {
            this.port = value;
        }

        public string ReadServer()
        {
            return this.server;
        }

        public void WriteServer(string value)
        {
            this.server = value;
        }

        public string ReadSSHAccept()
        {
            return this.sshAccept;
        }

        public void WriteSSHAccept(string value)
        {
            this.sshAccept = value;
        }

        public int ReadTimeout()
        {
            return this.timeout;
        }

        public void WriteTimeout(int value)
        {
            this.timeout = value;
        }

        public string ReadUser()
        {
            return this.user;
        }

        public void WriteUser(string value)
        {
            this.user = value;
        }
    }
}

using System.Management.Automation;

namespace App.Text
{
    internal sealed class SessionConnector : SafeRunnerBase, IProviderContext
    {
        // Variables
        private FileTransferClient client;
        private CommandSettings settings;

        // Methods
        public override void SetErrorHandler(ErrorSink handler)
        {
            base.SetErrorHandler(handler);
            this.settings = ((CommandSettings) handler.Q());
            this.client = new FileTransferClient(this, this.syncRoot);
        }

        protected override void OnStart()
        {
            PSCredential credential;
            string localIP;
            CredentialHandle handle;

            client.BindSink(this);
            client.SetRetries(settings.GetTimeout());
            SafeRunnerBase.AddValidNames(client, settings.GetConfig());

            if (client != null && client.IsHandshaking())
            {
                return;
            }

            credential = settings.GetCredential();
            if (credential != null)
            {
                handle = new CredentialHandle(credential);
                client.SetHostName(handle.GetDomainUser());
                client.SetPrincipalName(handle.ToPlainText());
            }
            else if (settings.GetUser() != null && settings.GetPassword() != null)
            {
                client.SetHostName(settings.GetUser());
                client.SetPrincipalName(settings.GetPassword());
            }

            localIP = settings.GetLocalIP();
            if (!SspiHelper.IsEmpty(localIP, 656, 660))
            {
                client.SendCommand(localIP);
            }

            client.SetCertificate(SafeRunnerBase.CreateResult(settings.GetFirewallTypeIndex(), settings.GetFirewallHost(), settings.GetFirewallPort(), settings.GetFirewallUser(), settings.GetFirewallPassword()));

            client.SetMaxRetries(settings.GetAuthModeIndex());

            if (!SspiHelper.IsEmpty(settings.GetSshAccept(), 747, 751))
            {
                client.JE(FramedStage.Concat(StringDecryptor.DecryptText(226261397), settings.GetSshAccept(), 220, 217));
            }

            client.SetHostName(settings.GetServer());
            if (settings.GetPort() != 0)
            {
                client.SetBufferSize(settings.GetPort());
            }
            if (settings.GetTimeout() != 0)
            {
                client.SetRetries(settings.GetTimeout());
            }

            client.SetCertificateSource(SafeRunnerBase.CreateModule(settings.GetCertStoreTypeIndex(), settings.GetCertStore(), settings.GetCertPassword(), settings.GetCertSubject()));

            if (!SspiHelper.IsEmpty(settings.GetCompressionAlgorithms(), 565, 561))
            {
                client.SetCompressionList(settings.GetCompressionAlgorithms());
            }

            if (!SspiHelper.IsEmpty(settings.GetEncryptionAlgorithms(), 179, 183))
            {
                client.SetKeyExchangeList(settings.GetEncryptionAlgorithms());
            }
        }

        protected override void OnStop()
        {
            if (this.client != null)
            {
                client.BindSink(null);
                client = null;
            }
        }

        protected override void OnFlush()
        {
            string localFile;
            string remoteFile;
            localFile = settings.GetLocalFile();
            remoteFile = settings.GetRemoteFile();
            localFile = errorHandler.F(localFile);

            if (SspiHelper.IsEmpty(remoteFile, 507, 511))
            {
                remoteFile = StringHelper.J(localFile, 316, 264);
            }

            if (!errorHandler.o(localFile))
            {
                return;
            }

            client.SetCompressionList(settings.GetEncryptionPassword());
            client.SetHostName(localFile);
            client.SetPrincipalName(remoteFile);
            client.SetRestartOffset(settings.GetOffset());
            client.IsEncrypted();
        }

        protected override void OnCleanup()
        {
            if (this.client != null)
            {
                client.RestartCore();
            }
        }

        public void WriteRecord(int code, string text)
        {
        }

        public void WriteNamedValue(string name, int code, string text)
        {
        }

        public void WriteLabeledValue(int code, string text)
        {
        }

        public void WriteKeyValue(string name, string text)
        {
        }

        public void WriteError(int code, string text)
        {
            if (errorHandler != null)
            {
                errorHandler.r(MessageFormatter.J(StringDecryptor.DecodeString(1698793335), code, text, 94, 67));
            }
        }

        public void WriteMessage(string text)
        {
            if (errorHandler != null)
            {
                errorHandler.a(text);
            }
        }

        public void TryDecrypt(byte[] data, string name, string value, bool[] result)
        {
            result[0] = errorHandler.J(data, name, result[0]);
        }
    }
}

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
            this.settings = ((CommandSettings) handler.GetProperties());
            this.client = new FileTransferClient(this, this.syncRoot);
        }

        protected override void OnStart()
        {
            PSCredential credential;
            string localIP;
            CredentialHandle handle;

            client.AttachListener(this);
            client.SetElapsed(settings.GetTimeout());
            SafeRunnerBase.AddValidNames(client, settings.GetConfig());

            if (client != null && client.IsConnected())
            {
                return;
            }

            credential = settings.GetCredential();
            if (credential != null)
            {
                handle = new CredentialHandle(credential);
                client.SetUserName(handle.GetDomainUser());
                client.SetPassword(handle.ToPlainText());
            }
            else if (settings.GetUser() != null && settings.GetPassword() != null)
            {
                client.SetUserName(settings.GetUser());
                client.SetPassword(settings.GetPassword());
            }

            localIP = settings.GetLocalIP();
            if (!SspiHelper.IsEmpty(localIP, 656, 660))
            {
                client.SetLocalHost(localIP);
            }

            client.SetFirewall(SafeRunnerBase.CreateResult(settings.GetFirewallTypeIndex(), settings.GetFirewallHost(), settings.GetFirewallPort(), settings.GetFirewallUser(), settings.GetFirewallPassword()));

            client.IntToText(settings.GetAuthModeIndex());

            if (!SspiHelper.IsEmpty(settings.GetSshAccept(), 747, 751))
            {
                client.ReadConfigProperty(FramedStage.Concat(StringDecryptor.DecryptText(226261397), settings.GetSshAccept(), 220, 217));
            }

            client.ApplyConfigString(settings.GetServer());
            if (settings.GetPort() != 0)
            {
                client.SetCompressionLevel(settings.GetPort());
            }
            if (settings.GetTimeout() != 0)
            {
                client.SetElapsed(settings.GetTimeout());
            }

            client.SetCertificate(SafeRunnerBase.CreateModule(settings.GetCertStoreTypeIndex(), settings.GetCertStore(), settings.GetCertPassword(), settings.GetCertSubject()));

            if (!SspiHelper.IsEmpty(settings.GetCompressionAlgorithms(), 565, 561))
            {
                client.SetCompressionAlgorithmsFromText(settings.GetCompressionAlgorithms());
            }

            if (!SspiHelper.IsEmpty(settings.GetEncryptionAlgorithms(), 179, 183))
            {
                client.SetEncryptionAlgorithmsFromText(settings.GetEncryptionAlgorithms());
            }
        }

        protected override void OnStop()
        {
            if (this.client != null)
            {
                client.AttachListener(null);
                client = null;
            }
        }

        protected override void OnFlush()
        {
            string localFile;
            string remoteFile;
            localFile = settings.GetLocalFile();
            remoteFile = settings.GetRemoteFile();
            localFile = errorHandler.ResolvePath(localFile);

            if (SspiHelper.IsEmpty(remoteFile, 507, 511))
            {
                remoteFile = StringHelper.J(localFile, 316, 264);
            }

            if (!errorHandler.ConfirmProcess(localFile))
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
                client.InterruptCore();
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
                errorHandler.WriteMessage(MessageFormatter.J(StringDecryptor.DecodeString(1698793335), code, text, 94, 67));
            }
        }

        public void WriteMessage(string text)
        {
            if (errorHandler != null)
            {
                errorHandler.SetLocation(text);
            }
        }

        public void TryDecrypt(byte[] data, string name, string value, bool[] result)
        {
            result[0] = errorHandler.ConfirmWrite(data, name, result[0]);
        }
    }
}

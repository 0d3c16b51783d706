using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace App.Text
{
    internal sealed class
    CredentialItemProvider :
    SafeRunnerBase,
    IProviderContext
    {
        private FileTransferClient client;
        private ConnectionSettings
        settings;

        public override void
        SetErrorHandler(ErrorSink sink)
        {
            base.SetErrorHandler(sink);
            this.settings = (ConnectionSettings)sink.GetProperties();
            this.client =
            new FileTransferClient(this, this.syncRoot);
        }

        protected override void
        OnStart()
        {
            string f;
            System.Management.Automation.PSCredential c;

            this.client.AttachListener(this);
            this.client.SetElapsed(this.settings.GetBatchSize());
            SafeRunnerBase.AddValidNames(this.client, this.settings.GetAllowedHosts());
            if ((this.client != null) &&
                this.client.IsConnected())
            {
                return;
            }

            c = this.settings.GetCredential();
            if (c != null)
            {
                CredentialHandle e =
                new CredentialHandle(c);
                this.client.SetUserName(e.GetDomainUser());
                this.client.SetPassword(e.ToPlainText());
            }
            else if ((this.settings.GetNote() != null) && (this.settings.GetDescription() != null))
            {
                this.client.SetUserName(this.settings.GetNote());
                this.client.SetPassword(this.settings.GetDescription());
            }

            f = this.settings.GetRegion();
            if (!SspiHelper.IsEmpty(f, 289, 293))
            {
                this.client.SetLocalHost(f);
            }
            this.client.SetFirewall(SafeRunnerBase.CreateResult(
                this.settings.GetRetryLimit(),
                this.settings.GetEndpointUrl(),
                this.settings.GetTimeoutSeconds(),
                this.settings.GetMode(),
                this.settings.GetProtocol()
            ));

            this.client.IntToText(this.settings.GetStage());
            if (!SspiHelper.IsEmpty(this.settings.GetCertificateThumbprint(), 36, 32))
            {
                this.client.ReadConfigProperty(FramedStage.Concat(
                StringDecryptor.DecryptText(226261397),
                this.settings.GetCertificateThumbprint(),
                32,
                37));
            }

            this.client.ApplyConfigString(this.settings.GetLogPath());
            if (this.settings.GetPort() != 0)
            {
                this.client.SetCompressionLevel(this.settings.GetPort());
            }

            if (this.settings.GetBatchSize() != 0)
            {
                this.client.SetElapsed(this.settings.GetBatchSize());
            }

            this.client.SetCertificate(SafeRunnerBase.CreateModule(
            this.settings.GetRetryCount(),
            this.settings.GetUserName(),
            this.settings.GetHostName(),
            this.settings.GetDomain()));

            if (!SspiHelper.IsEmpty(this.settings.GetPassword(), 140, 136))
            {
                this.client.SetCompressionAlgorithmsFromText(this.settings.GetPassword());
            }

            if (!SspiHelper.IsEmpty(this.settings.GetTenantId(), 973, 969))
            {
                this.client.SetEncryptionAlgorithmsFromText(this.settings.GetTenantId());
            }
        }


        protected override void
        OnStop()
        {
            if (this.client != null)
            {
                this.client.AttachListener(null);
                this.client = null;
            }
        }

        protected override void
        OnFlush()
        {
            string c,
                f;

            c = this.settings.GetLabel();
            f = this.settings.GetProxyAddress();
            if (SspiHelper.IsEmpty(c, 525, 521))
            {
                c = StringHelper.J(f, 67, 119);
            }
            c = this.errorHandler.ResolvePath(c);
            if (this.errorHandler.ConfirmProcess(f))
            {
                this.client.SetCompressionList(this.settings.GetClientId());
                this.client.SetHostName(c);
                this.client.SetPrincipalName(f);
                this.client.SetRestartOffset(this.settings.GetLastSyncTicks());
                this.client.GetBufferCount();
            }

            return;
        }

        protected override void
        OnCleanup()
        {
            if (this.client != null)
            {
                this.client.InterruptCore();
            }

            return;
        }


        public void
        WriteRecord(
        int code,
        string
        message)
        {
        }

        public void
        WriteNamedValue(
        string name,
        int code,
        string
        value)
        {
        }

        public void
        WriteLabeledValue(
        int code,
        string
        label)
        {
        }

        public void
        WriteKeyValue(
        string key,
        string
        value)
        {
        }

        public void
        WriteError(
        int code,
        string
        message)
        {
            if (this.errorHandler != null)
            {
                this.errorHandler.WriteMessage(
                MessageFormatter.J(
                StringDecryptor.DecodeString(1698793335),
                (object)code,
                message,
                1010, 1007));
            }

            return;
        }
        public void
        WriteMessage(string
        message)
        {
            if (this.errorHandler != null)
            {
                this.errorHandler.SetLocation(message);
            }

            return;
        }
        public void
        TryDecrypt(
        byte[] data,
        string host,
        string keyType,
        bool[] accept)
        {
            accept[0] = errorHandler.ConfirmWrite(data, host, accept[0]);

            return;
        }

        internal static System.Globalization.CultureInfo
        GetInvariantCulture(
        int key1,
        int key2)
        {
            return System.Globalization.CultureInfo.InvariantCulture;
        }
    }
}

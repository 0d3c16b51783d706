using System;
using System.Management.Automation;
using System.Security.Cryptography.X509Certificates;
using App.Text;

namespace PeldeLix.PowerShellServer.Commands
{
    /// <pod>
    ///
    /// =item <b>[-AuthMode</b> <I>password</I>|<I>publickey</I>|<I>gssapi</I><b>]</b>
    ///
    /// The type of authentication used by the cmdlet.
    ///
    /// =item <b>[-CertPassword</b> <I>string</I><b>]</b>
    ///
    /// The password to the certificate store.
    ///
    /// Alias: CertificatePassword
    ///
    /// =item <b>[-CertStore</b> <I>string</I><b>]</b>
    ///
    /// The name of the certificate store for the client certificate.
    ///
    /// Alias: CertificateStore
    ///
    /// =item <b>[-CertStoreType</b> <I>user</I>|<I>machine</I>|<I>pfxfile</I>|<I>pfxblob</I>|<I>pemkeyfile</I>|<I>pemkeyblob</I>|<I>p7bfile</I><b>]</b>
    ///
    /// The type of certificate store for the client certificate.
    ///
    /// =item <b>[-CertSubject</b> <I>string</I><b>]</b>
    ///
    /// The subject of the certificate used for client authentication.
    ///
    /// =item <b>[-CompressionAlgorithms</b> <I>string</I><b>]</b>
    ///
    /// A comma-separated list containing all allowable compression algorithms.
    ///
    /// =item <b>[-Config</b> <I>string[]</I><b>]</b>
    ///
    /// Specifies one or more configuration settings.
    ///
    /// =item <b>[-Credential</b> <I>PSCredential</I><b>]</b>
    ///
    /// The PSCredential object to use for user/password authentication.
    ///
    /// Alias: auth
    ///
    /// =item <b>[-DecryptionPassword</b> <I>string</I><b>]</b>
    ///
    /// The password used to decrypt the received file.
    ///
    /// =item <b>[-EncryptionAlgorithms</b> <I>string</I><b>]</b>
    ///
    /// A comma-separated list containing all allowable compression algorithms.
    ///
    /// =item <b>[-FirewallHost</b> <I>string</I><b>]</b>
    ///
    /// Name or IP address of firewall.
    ///
    /// =item <b>[-FirewallPassword</b> <I>string</I><b>]</b>
    ///
    /// A password if authentication is to be used when connecting through the firewall.
    ///
    /// =item <b>[-FirewallPort</b> <I>int</I><b>]</b>
    ///
    /// The port of the firewall to which to connect.
    ///
    /// =item <b>[-FirewallType</b> <I>none</I>|<I>tunnel</I>|<I>socks4</I>|<I>socks5</I><b>]</b>
    ///
    /// Determines the type of firewall to connect through.
    ///
    /// =item <b>[-FirewallUser</b> <I>string</I><b>]</b>
    ///
    /// A user name if authentication is to be used connecting through a firewall.
    ///
    /// =item <b>[-Force</b> <I>SwitchParameter</I><b>]</b>
    ///
    /// Forces the cmdlet to accept the default behavior instead of querying the user.
    ///
    /// =item <b>-LocalFile</b> <I>string</I>
    ///
    /// Name of the local file to write to.
    ///
    /// =item <b>[-LocalIP</b> <I>string</I><b>]</b>
    ///
    /// The IP address of the local interface to use.
    ///
    /// Alias: LocalAddress
    ///
    /// =item <b>[-LogFile</b> <I>string</I><b>]</b>
    ///
    /// The location of a file to which debug information is written.
    ///
    /// =item <b>[-Offset</b> <I>long</I><b>]</b>
    ///
    /// Specifies the byte from which to start receiving the file.
    ///
    /// =item <b>[-Password</b> <I>string</I><b>]</b>
    ///
    /// The password to use for authentication.
    ///
    /// =item <b>[-Port</b> <I>int</I><b>]</b>
    ///
    /// The port to be used.
    ///
    /// =item <b>-RemoteFile</b> <I>string</I>
    ///
    /// Name of the remote file to get.
    ///
    /// =item <b>-Server</b> <I>string</I>
    ///
    /// The address of the Server.
    ///
    /// =item <b>[-SSHAccept</b> <I>string</I><b>]</b>
    ///
    /// The hex-encoded fingerprint of the host to trust explicitly.
    ///
    /// Alias: Fingerprint
    ///
    /// =item <b>[-Timeout</b> <I>int</I><b>]</b>
    ///
    /// The maximum time allowed for the operation.
    ///
    /// =item <b>[-User</b> <I>string</I><b>]</b>
    ///
    /// The username to use for authentication.
    ///
    /// </pod>
    [Cmdlet(VerbsCommon.Get, "PowerShellServerFile", DefaultParameterSetName = "default", SupportsShouldProcess = true)]
    public class GetPowerShellServerFile : CmdletBase
    {

        private CredentialItemProvider     m_queueThread = new CredentialItemProvider();
        private ConnectionSettings m_commandParameters = new ConnectionSettings();

        public GetPowerShellServerFile()
        {
        }

        /// <pod>
        ///
        /// =head1 PARAMETERS
        /// </pod>
        [Parameter(HelpMessage="The type of authentication used by the cmdlet.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        [ValidateSet(new string[] {"password","publickey","gssapi"}, IgnoreCase=true)]
        public string AuthMode
        {
            get { return m_commandParameters.BuildStatusText(); }
            set { m_commandParameters.ApplyStageText(value); }
        }

        [Parameter(HelpMessage="The password to the certificate store.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        [Alias(new string[] {"CertificatePassword"}  )]
        public string CertPassword
        {
            get { return m_commandParameters.GetHostName(); }
            set { m_commandParameters.SetHostName(value); }
        }

        [Alias(new string[] {"CertificateStore"})]
        [Parameter(HelpMessage="The name of the certificate store for the client certificate.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string CertStore
        {
            get { return m_commandParameters.GetUserName(); }
            set { m_commandParameters.SetUserName(value); }
        }

        [ValidateSet(new string[] {"user","machine","pfxfile","pfxblob","pemkeyfile","pemkeyblob","p7bfile"}, IgnoreCase=true)]
        [Parameter(HelpMessage="The type of certificate store for the client certificate.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string CertStoreType
        {
            get { return m_commandParameters.ResolveAuthMode(); }
            set { m_commandParameters.ApplyAuthMode(value); }
        }

        [Parameter(HelpMessage="The subject of the certificate used for client authentication.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string CertSubject
        {
            get { return m_commandParameters.GetDomain(); }
            set { m_commandParameters.SetDomain(value); }
        }

        [Parameter(HelpMessage="A comma-separated list containing all allowable compression algorithms.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string CompressionAlgorithms
        {
            get { return m_commandParameters.GetPassword(); }
            set { m_commandParameters.SetPassword(value); }
        }

        [Parameter(HelpMessage="Specifies one or more configuration settings.", ValueFromRemainingArguments = false, Mandatory = false)]
        public string[] Config
        {
            get { return m_commandParameters.GetAllowedHosts(); }
            set { m_commandParameters.SetAllowedHosts(value); }
        }

        [Parameter(HelpMessage="The PSCredential object to use for user/password authentication.", ValueFromRemainingArguments = false, Position=1, Mandatory = false, ParameterSetName="default")]
        [Alias(new string[] {"auth"}  )]
        [Credential]
        public PSCredential Credential
        {
            get { return m_commandParameters.GetCredential(); }
            set { m_commandParameters.SetCredential(value); }
        }

        [Parameter(HelpMessage="The password used to decrypt the received file.", ValueFromRemainingArguments = false, Mandatory = false)]
        public string DecryptionPassword
        {
            get { return m_commandParameters.GetClientId(); }
            set { m_commandParameters.SetClientId(value); }
        }

        [Parameter(HelpMessage="A comma-separated list containing all allowable compression algorithms.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string EncryptionAlgorithms
        {
            get { return m_commandParameters.GetTenantId(); }
            set { m_commandParameters.SetTenantId(value); }
        }

        [Parameter(HelpMessage="Name or IP address of firewall.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string FirewallHost
        {
            get { return m_commandParameters.GetEndpointUrl(); }
            set { m_commandParameters.SetEndpointUrl(value); }
        }

        [Parameter(HelpMessage="A password if authentication is to be used when connecting through the firewall.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string FirewallPassword
        {
            get { return m_commandParameters.GetProtocol(); }
            set { m_commandParameters.SetProtocol(value); }
        }

        [Parameter(HelpMessage="The port of the firewall to which to connect.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public int FirewallPort
        {
            get { return m_commandParameters.GetTimeoutSeconds(); }
            set { m_commandParameters.SetTimeoutSeconds(value); }
        }

        [Parameter(HelpMessage="Determines the type of firewall to connect through.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        [ValidateSet(new string[] {"none","tunnel","socks4","socks5"}, IgnoreCase=true)]
        public string FirewallType
        {
            get { return m_commandParameters.BuildRetryLabel(); }
            set { m_commandParameters.ApplyRetryLimit(value); }
        }

        [Parameter(HelpMessage="A user name if authentication is to be used connecting through a firewall.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string FirewallUser
        {
            get { return m_commandParameters.GetMode(); }
            set { m_commandParameters.SetMode(value); }
        }

        [Parameter(HelpMessage="Forces the cmdlet to accept the default behavior instead of querying the user.", ValueFromRemainingArguments = false, Mandatory = false)]
        public SwitchParameter Force
        {
            get { return m_commandParameters.GetEnabled(); }
            set { m_commandParameters.SetEnabled( FrameCodec.SwitchToBool(value, 846, 873)); }
        }

        protected override bool ShouldForce ()
        {
            return m_commandParameters.GetEnabled();
        }

        [Parameter(HelpMessage="Name of the local file to write to.", ValueFromRemainingArguments = false, Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string LocalFile
        {
            get { return m_commandParameters.GetLabel(); }
            set { m_commandParameters.SetLabel(value); }
        }

        [Parameter(HelpMessage="The IP address of the local interface to use.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        [Alias(new string[] {"LocalAddress"}  )]
        public string LocalIP
        {
            get { return m_commandParameters.GetRegion(); }
            set { m_commandParameters.SetRegion(value); }
        }

        [Parameter(HelpMessage="The location of a file to which debug information is written.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string LogFile
        {
            get { return m_commandParameters.GetEnvironment(); }
            set { m_commandParameters.SetEnvironment(value); }
        }

        [Parameter(HelpMessage="Specifies the byte from which to start receiving the file.", ValueFromRemainingArguments = false, Mandatory = false)]
        public long Offset
        {
            get { return m_commandParameters.GetLastSyncTicks(); }
            set { m_commandParameters.SetLastSyncTicks(value); }
        }

        [Parameter(HelpMessage="The password to use for authentication.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string Password
        {
            get { return m_commandParameters.GetDescription(); }
            set { m_commandParameters.SetDescription(value); }
        }

        [Parameter(HelpMessage="The port to be used.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public int Port
        {
            get { return m_commandParameters.GetPort(); }
            set { m_commandParameters.SetPort(value); }
        }

        [ValidateNotNullOrEmpty]
        [Parameter(HelpMessage="Name of the remote file to get.", ValueFromRemainingArguments = false, Mandatory = true)]
        public string RemoteFile
        {
            get { return m_commandParameters.GetProxyAddress(); }
            set { m_commandParameters.SetProxyAddress(value); }
        }

        [Parameter(HelpMessage="The address of the Server.", ValueFromRemainingArguments = false, Position=0, Mandatory = true, ParameterSetName="default")]
        [ValidateNotNullOrEmpty]
        public string Server
        {
            get { return m_commandParameters.GetLogPath(); }
            set { m_commandParameters.SetLogPath(value); }
        }

        [Alias(new string[] {"Fingerprint"}  )]
        [Parameter(HelpMessage="The hex-encoded fingerprint of the host to trust explicitly.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string SSHAccept
        {
            get { return m_commandParameters.GetCertificateThumbprint(); }
            set { m_commandParameters.SetCertificateThumbprint(value); }
        }

        [Parameter(HelpMessage="The maximum time allowed for the operation.", ValueFromRemainingArguments = false, Mandatory = false)]
        public int Timeout
        {
            get { return m_commandParameters.GetBatchSize(); }
            set { m_commandParameters.SetBatchSize(value); }
        }

        [Parameter(HelpMessage="The username to use for authentication.", ValueFromRemainingArguments = false, Mandatory = false, ParameterSetName="default")]
        public string User
        {
            get { return m_commandParameters.GetNote(); }
            set { m_commandParameters.SetNote(value); }
        }

        protected override object DoGetProperties()
        {
            return m_commandParameters;
        }

        protected override string GetCmdletName()
        {
            return "Get-PowerShellServerFile";
        }

        internal override void SetPath (string pLogFile)
        {
            AppendToLog(LogFile,pLogFile);
        }

        protected internal override void DoLicenseCheck ()
        {
        }

        protected internal override void OnBeginProcessing()
        {
            m_queueThread.SetErrorHandler (AsHost());
            AsHost().SetLocation(MessageFormatter.J(StringDecryptor.DecryptString3((int)1537393680), GetCmdletName(), StringDecryptor.DecryptString2((int)2062723196), 905, 916));
            m_queueThread.TryStart();
        }

        protected internal override void OnProcessRecord()
        {
            m_queueThread.TryFlush();
        }

        protected internal override void OnStopProcessing()
        {
            m_queueThread.TryCleanup();
        }

        protected internal override void OnEndProcessing()
        {
            AsHost().SetLocation(MessageFormatter.J(StringDecryptor.DecodeString((int)1698793340), GetCmdletName(), StringDecryptor.DecodeString3((int)1452862081), 172, 177));
            try
            {
                m_queueThread.TryStop ();
            }
            finally
            {
            }
        }

        protected internal override bool RunOnSeparateThread()
        {
            return (
            (m_queueThread == null) ? true : m_queueThread.IsReady());
        }

        internal override Exception CreateException(int p1, string p2)
        {
            return new PowerShellServerException(p1, p2);
        }

        internal override Exception ResolveTarget(CodecException p1)
        {
            return new PowerShellServerException(p1);
        }

        internal override Exception ResolveTarget(Exception p1)
        {
            return new PowerShellServerException((int)9543, HelperElement.ExceptionMessage(p1, (int)174, (int)155) );
        }

        internal override object ResolveTarget(string p1)
        {
            return new global::PowerShellServer.core.Certificate(7, p1, "PEM Keyblob", "PEM keyblob");
        }

        internal override object ResolveTarget(byte[] p1)
        {
            return new global::PowerShellServer.core.Certificate(10, p1, "SSH Keyblob", "SSH keyblob");
        }
    }
}

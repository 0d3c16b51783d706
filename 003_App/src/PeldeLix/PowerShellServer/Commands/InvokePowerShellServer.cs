/*
 * Implements a PowerShell cmdlet that collects its parameters into one settings object and runs a
 * command through a connection, either one it builds from those settings or one supplied by the
 * caller. On begin processing, PrepareConnection sets up the connection, fShell gets the host as
 * its error handler and is started, and each record then flushes fShell. On end processing, fShell
 * is stopped and DiscardConnection runs in a finally block. Only a connection the cmdlet created
 * itself is closed and disconnected; a caller-supplied one is only released from the field.
 */
using System;
using System.Management.Automation;
using App.Text;

namespace PeldeLix.PowerShellServer.Commands
{
    /// <summary>
    /// Two parameter sets exist: "default" takes Server at position 0 together with the connection
    /// settings, and "connection" takes a ready Connection object at position 0. Command, Config,
    /// Force and Timeout belong to no named set, so both sets accept them.
    /// </summary>
    [Cmdlet(VerbsLifecycle.Invoke, "PowerShellServer", DefaultParameterSetName = "default", SupportsShouldProcess = true)]
    public class InvokePowerShellServer : CmdletBase
    {
        #region Public Properties

        /// <summary>
        /// Set by the binder when the "connection" set is used; otherwise it stays null until
        /// PrepareConnection creates a connection. DiscardConnection nulls it again.
        /// </summary>
        private PowerShellServerConnection fConnection = null;
        /// <summary>
        /// Records which branch PrepareConnection took, so that DiscardConnection closes only
        /// connections this cmdlet created.
        /// </summary>
        private bool fExistingConnection;
        private CertificateObjectBuilder fShell = new CertificateObjectBuilder();
        /// <summary>
        /// Backing store for every parameter except Connection. The properties below read and write
        /// it directly, so parameter binding fills this object and nothing else.
        /// </summary>
        private ConnectionSettings2 fCmdletParams = new ConnectionSettings2();

        [Parameter(HelpMessage = "The type of authentication used by the cmdlet.", Mandatory = false, ParameterSetName = "default")]
        [ValidateSet("password", "publickey", "gssapi")]
        public string AuthMode
		{
			get { return fCmdletParams.AuthMode; }
			set { fCmdletParams.AuthMode = value; }
		}

        [Alias("CertificatePassword")]
        [Parameter(HelpMessage = "The password to the certificate store.", Mandatory = false, ParameterSetName = "default")]
        public string CertPassword
		{
			get { return fCmdletParams.CertPassword; }
			set { fCmdletParams.CertPassword = value; }
		}

        [Alias("CertificateStore")]
        [Parameter(HelpMessage = "The name of the certificate store for the client certificate.", Mandatory = false, ParameterSetName = "default")]
        public string CertStore
		{
			get { return fCmdletParams.CertStore; }
			set { fCmdletParams.CertStore = value; }
		}

        [Parameter(HelpMessage = "The type of certificate store for the client certificate.", Mandatory = false, ParameterSetName = "default")]
        [ValidateSet("user", "machine", "pfxfile", "pfxblob", "pemkeyfile", "pemkeyblob", "p7bfile")]
        public string CertStoreType
		{
			get { return fCmdletParams.CertStoreType; }
			set { fCmdletParams.CertStoreType = value; }
		}

        [Parameter(HelpMessage = "The subject of the certificate used for client authentication.", Mandatory = false, ParameterSetName = "default")]
        public string CertSubject
		{
			get { return fCmdletParams.CertSubject; }
			set { fCmdletParams.CertSubject = value; }
		}

        [Parameter(HelpMessage = "The command to send to the remote SSH Server.", Mandatory = true, Position = 1)]
        [ValidateNotNullOrEmpty]
        public string Command
		{
			get { return fCmdletParams.Command; }
			set { fCmdletParams.Command = value; }
		}

        [Parameter(HelpMessage = "A comma-separated list containing all allowable compression algorithms.", Mandatory = false, ParameterSetName = "default")]
        public string CompressionAlgorithms
		{
			get { return fCmdletParams.CompressionAlgorithms; }
			set { fCmdletParams.CompressionAlgorithms = value; }
		}

        [Parameter(HelpMessage = "Specifies one or more configuration settings.", Mandatory = false)]
        public string[] Config
		{
			get { return fCmdletParams.Config; }
			set { fCmdletParams.Config = value; }
		}

        [Parameter(HelpMessage = "The PSCredential object to use for user/password authentication.", Mandatory = false, ParameterSetName = "default")]
        [Credential]
        [Alias("auth")]
        public PSCredential Credential                                                                {
			get { return fCmdletParams.Credential; }
			set { fCmdletParams.Credential = value; }
		}

        [Parameter(HelpMessage = "A comma-separated list containing all allowable encryption algorithms.", Mandatory = false, ParameterSetName = "default")]
        public string EncryptionAlgorithms
		{
			get { return fCmdletParams.EncryptionAlgorithms; }
			set { fCmdletParams.EncryptionAlgorithms = value; }
		}

        [Parameter(HelpMessage = "Name or IP address of firewall.", Mandatory = false, ParameterSetName = "default")]
        public string FirewallHost
		{
			get { return fCmdletParams.FirewallHost; }
			set { fCmdletParams.FirewallHost = value; }
		}

        [Parameter(HelpMessage = "A password if authentication is to be used when connecting through the firewall.", Mandatory = false, ParameterSetName = "default")]
        public string FirewallPassword
		{
			get { return fCmdletParams.FirewallPassword; }
			set { fCmdletParams.FirewallPassword = value; }
		}

        [Parameter(HelpMessage = "The port of the firewall to which to connect.", Mandatory = false, ParameterSetName = "default")]
        public int FirewallPort
		{
			get { return fCmdletParams.FirewallPort; }
			set { fCmdletParams.FirewallPort = value; }
		}

        [Parameter(HelpMessage = "Determines the type of firewall to connect through.", Mandatory = false, ParameterSetName = "default")]
        [ValidateSet("none", "tunnel", "socks4", "socks5")]
        public string FirewallType
		{
			get { return fCmdletParams.FirewallType; }
			set { fCmdletParams.FirewallType = value; }
		}

        [Parameter(HelpMessage = "A user name if authentication is to be used connecting through a firewall.", Mandatory = false, ParameterSetName = "default")]
        public string FirewallUser
		{
			get { return fCmdletParams.FirewallUser; }
			set { fCmdletParams.FirewallUser = value; }
		}

        [Parameter(HelpMessage = "Forces the cmdlet to accept the default behavior instead of querying the user.", Mandatory = false)]
        public SwitchParameter Force
		{
			get { return fCmdletParams.Force; }
			set { fCmdletParams.Force = value; }
		}

        /// <summary>
        /// Converts the Force switch to bool, so the base class skips its confirmation prompt
        /// exactly when -Force was given.
        /// </summary>
        protected override bool ShouldForce()
        {
            return fCmdletParams.Force;
        }

        [Alias("LocalAddress")]
        [Parameter(HelpMessage = "The IP address of the local interface to use.", Mandatory = false, ParameterSetName = "default")]
        public string LocalIP
		{
			get { return fCmdletParams.LocalIP; }
			set { fCmdletParams.LocalIP = value; }
		}

        [Parameter(HelpMessage = "The location of a file to which debug information is written.", Mandatory = false, ParameterSetName = "default")]
        public string LogFile
		{
			get { return fCmdletParams.LogFile; }
			set { fCmdletParams.LogFile = value; }
		}

        [Parameter(HelpMessage = "The password to use for authentication.", Mandatory = false, ParameterSetName = "default")]
        public string Password
		{
			get { return fCmdletParams.Password; }
			set { fCmdletParams.Password = value; }
		}

        [Parameter(HelpMessage = "The port to be used.", Mandatory = false, ParameterSetName = "default")]
        public int Port
		{
			get { return fCmdletParams.Port; }
			set { fCmdletParams.Port = value; }
		}

        [Parameter(HelpMessage = "The address of the Server.", Mandatory = true, ParameterSetName = "default", Position = 0)]
        [ValidateNotNullOrEmpty]
        public string Server
		{
			get { return fCmdletParams.Server; }
			set { fCmdletParams.Server = value; }
		}

        [Alias("Fingerprint")]
        [Parameter(HelpMessage = "The hex-encoded fingerprint of the host to trust explicitly.", Mandatory = false, ParameterSetName = "default")]
        public string SSHAccept
		{
			get { return fCmdletParams.SSHAccept; }
			set { fCmdletParams.SSHAccept = value; }
		}

        [Parameter(HelpMessage = "The maximum time allowed for the operation.", Mandatory = false)]
        public int Timeout
		{
			get { return fCmdletParams.Timeout; }
			set { fCmdletParams.Timeout = value; }
		}

        [Parameter(HelpMessage = "The username to use for authentication.", Mandatory = false, ParameterSetName = "default")]
        public string User
		{
			get { return fCmdletParams.User; }
			set { fCmdletParams.User = value; }
		}

        [Parameter(Mandatory = true, ParameterSetName = "connection", Position = 0)]
        public PowerShellServerConnection Connection
        {
            get { return fConnection; }
            set { fConnection = value;}
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Returns the live settings object, not a copy, so changes made through it are seen by the
        /// parameter properties and by a later PrepareConnection.
        /// </summary>
        protected override object DoGetProperties()
        {
            return fCmdletParams;
        }

        protected override string GetCmdletName()
        {
            return "Invoke-PowerShellServer";
        }

        /// <summary>
        /// Routes each message to the file named by LogFile through the base class's AppendToLog.
        /// </summary>
        internal override void SetPath(string message)
        {
            AppendToLog(LogFile, message);
        }

        protected internal override void DoLicenseCheck()
        {
        }

        /// <summary>
        /// The order matters here: the connection must exist before fShell starts, and the error
        /// handler is set first so errors raised during TryStart reach the host.
        /// </summary>
        protected internal override void OnBeginProcessing()
        {
            PrepareConnection();
            fShell.SetErrorHandler(AsHost());
            AsHost().SetLocation("Starting " + GetCmdletName() + " (http://www.peldelix.com)");
            fShell.TryStart();
        }

        protected internal override void OnProcessRecord()
        {
            // Runs once for each pipeline record and flushes any pending fShell work.
            fShell.TryFlush();
        }

        protected internal override void OnStopProcessing()
        {
            // Calls only fShell cleanup when the pipeline is stopped. The connection is not
            // discarded on this path.
            fShell.TryCleanup();
        }

        /// <summary>
        /// DiscardConnection sits in a finally block, so a connection this cmdlet created is still
        /// closed and disconnected when TryStop throws.
        /// </summary>
        protected internal override void OnEndProcessing()
        {

            AsHost().SetLocation("Exiting " + GetCmdletName() + ".");
            try
            {
                fShell.TryStop();
            }
            finally
            {
                DiscardConnection();
            }
        }

        /// <summary>
        /// Returns fShell's readiness when fShell is present and true when it is not. fShell is
        /// assigned in its initializer and is never reset in this class.
        /// </summary>
        protected internal override bool RunOnSeparateThread()
        {
            if (fShell != null)
            {
               return fShell.IsReady();
            }
            else
            {
                return true;
            };
        }

        /// <summary>
        /// Wraps a numeric code and its text in the cmdlet's own exception type, so all failures
        /// surface as PowerShellServerException.
        /// </summary>
        internal override Exception CreateException(int Code, string Text)
        {
            Exception E = new PowerShellServerException(Code, Text);
            return E;
        }

        /// <summary>
        /// Passes the codec exception directly to the PowerShellServerException constructor, which
        /// takes it as is.
        /// </summary>
        internal override Exception ResolveTarget(CodecException Code)
        {
            Exception E = new PowerShellServerException(Code);
            return E;
        }

        /// <summary>
        /// Turns any other exception into a PowerShellServerException with the fixed code 9543.
        /// HelperElement.ExceptionMessage derives the message from the inner exception.
        /// </summary>
        internal override Exception ResolveTarget(Exception inner)
        {
            Exception E = new PowerShellServerException(9543, HelperElement.ExceptionMessage(inner, 174, 155));
            return E;
        }

        /// <summary>
        /// Builds a certificate object from a string, using kind 7 and two strings taken from
        /// StringDecryptor.
        /// </summary>
        internal override object ResolveTarget(string certificate)
        {
            object Cert = new global::PowerShellServer.core.Certificate(7, certificate, StringDecryptor.DecryptString3(1537393799), StringDecryptor.DecodeString(1698793363));
            return Cert;
        }

        /// <summary>
        /// The byte-array overload works the same way, but uses kind 10 and two other
        /// StringDecryptor values.
        /// </summary>
        internal override object ResolveTarget(byte[] certificate)
        {
            object Cert = new global::PowerShellServer.core.Certificate(10, certificate, StringDecryptor.DecodeString4(748154502), StringDecryptor.GetText(1768585048));
            return Cert;
        }

        /// <summary>
        /// Takes one of two paths depending on whether a Connection was bound. Without one, a new
        /// connection gets a copy of every default-set setting, one property at a time. With one,
        /// only Config and Timeout are refreshed, and the caller's other settings stay untouched.
        /// </summary>
        protected void PrepareConnection()
        {
            if (fConnection == null)
            {
                // Marks the connection as owned, so DiscardConnection will close and disconnect it
                // at the end of processing.
                fExistingConnection = false;
                fConnection = new PowerShellServerConnection();
                fConnection.AuthMode = AuthMode;
                fConnection.CertPassword = CertPassword;
                fConnection.CertStore = CertStore;
                fConnection.CertStoreType = CertStoreType;
                fConnection.CertSubject = CertSubject;
                fConnection.CompressionAlgorithms = CompressionAlgorithms;
                fConnection.Config = Config;
                fConnection.Credential = Credential;
                fConnection.EncryptionAlgorithms = EncryptionAlgorithms;
                fConnection.FirewallHost = FirewallHost;
                fConnection.FirewallPassword = FirewallPassword;
                fConnection.FirewallPort = FirewallPort;
                fConnection.FirewallType = FirewallType;
                fConnection.FirewallUser = FirewallUser;
                fConnection.Force = Force;
                fConnection.LocalIP = LocalIP;
                fConnection.LogFile = LogFile;
                fConnection.Password = Password;
                fConnection.Port = Port;
                fConnection.Server = Server;
                fConnection.SSHAccept = SSHAccept;
                fConnection.Timeout = Timeout;
                fConnection.User = User;
            }
            else
            {
                // Marks the connection as borrowed, so DiscardConnection leaves the session open
                // for the caller to reuse.
                fExistingConnection = true;
                // Config must be assigned before ApplyConfig so that the newly supplied settings,
                // not earlier ones, are applied to the existing connection.
                fConnection.Config = Config;
                fConnection.ApplyConfig();
                // Timeout is copied after ApplyConfig, so this invocation's Timeout value is the
                // last one set on the connection.
                fConnection.Timeout = Timeout;
            }
        }

        /// <summary>
        /// For an owned connection, attaches the host to the session, then calls Close and, in a
        /// finally block, Disconnect, so Disconnect still runs when Close throws. The field is
        /// cleared in both cases, and a second call does nothing because fConnection is null.
        /// </summary>
        protected void DiscardConnection()
        {
            if (!fExistingConnection && fConnection != null)
            {
                ServerSession Connection = fConnection.GetSession();
                // The session is passed as both the object called and the second argument,
                // together with the host.
                Connection.Attach(AsHost(), Connection);
                try
                {
                    Connection.Close();
                }
                finally
                {
                    Connection.Disconnect();
                }
            }
            // Clearing the field here also drops a borrowed connection from the field without
            // closing it. The caller's own reference keeps it usable.
            fConnection = null;
        }

        /// <summary>
        /// Requires fConnection to be set, so it can only be called after PrepareConnection and
        /// before DiscardConnection, or while a Connection is bound. GetSession on the current
        /// connection supplies the session.
        /// </summary>
        protected override object DoGetConnection()
        {
            return fConnection.GetSession();
        }

        #endregion



    }
}

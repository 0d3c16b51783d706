using System.Management.Automation;
using App.Text;

namespace PeldeLix.PowerShellServer.Commands
{
	[Cmdlet(VerbsCommunications.Connect, "PowerShellServer")]
	public class ConnectPowerShellServer : CmdletBase
	{
		[ValidateNotNullOrEmpty]
		[Parameter(Position = 0, Mandatory = true, HelpMessage = "The address of the Server.", ParameterSetName = "default")]
		public string Server
		{
			get { return Connection.Server; }
			set { Connection.Server = value; }
		}

		[Credential]
		[Alias("auth")]
		[Parameter(Position = 1, Mandatory = false, HelpMessage = "The PSCredential object to use for user/password authentication.", ParameterSetName = "default")]
		public PSCredential Credential
		{
			get { return Connection.Credential; }
			set { Connection.Credential = value; }
		}

		[Parameter(Mandatory = false, HelpMessage = "Forces the cmdlet to accept the default behavior instead of querying the user.")]
		public SwitchParameter Force
		{
			get { return Connection.Force; }
			set { Connection.Force = value; }
		}

		[ValidateSet(new [] { "none", "tunnel", "socks4", "socks5" })]
		[Parameter(HelpMessage = "Determines the type of firewall to connect through.", Mandatory = false, ParameterSetName = "default")]
		public string FirewallType
		{
			get { return Connection.FirewallType; }
			set { Connection.FirewallType = value; }
		}

		[Parameter(HelpMessage = "Name or IP address of firewall.", Mandatory = false, ParameterSetName = "default")]
		public string FirewallHost
		{
			get { return Connection.FirewallHost; }
			set { Connection.FirewallHost = value; }
		}

		[Parameter(HelpMessage = "A password if authentication is to be used when connecting through the firewall.", Mandatory = false, ParameterSetName = "default")]
		public string FirewallPassword
		{
			get { return Connection.FirewallPassword; }
			set { Connection.FirewallPassword = value; }
		}

		[Parameter(HelpMessage = "The port of the firewall to which to connect.", Mandatory = false, ParameterSetName = "default")]
		public int FirewallPort
		{
			get { return Connection.FirewallPort; }
			set { Connection.FirewallPort = value; }
		}

		[Parameter(HelpMessage = "A user name if authentication is to be used connecting through a firewall.", Mandatory = false, ParameterSetName = "default")]
		public string FirewallUser
		{
			get { return Connection.FirewallUser; }
			set { Connection.FirewallUser = value; }
		}

		[Parameter(HelpMessage = "The location of a file to which debug information is written.", Mandatory = false, ParameterSetName = "default")]
		public string LogFile
		{
			get { return Connection.LogFile; }
			set { Connection.LogFile = value; }
		}

		[Alias("LocalAddress")]
		[Parameter(Mandatory = false, HelpMessage = "The IP address of the local interface to use.", ParameterSetName = "default")]
		public string LocalIP
		{
			get { return Connection.LocalIP; }
			set { Connection.LocalIP = value; }
		}

		[Parameter(Mandatory = false, HelpMessage = "The maximum time allowed for the operation.")]
		public int Timeout
		{
			get { return Connection.Timeout; }
			set { Connection.Timeout = value; }
		}

		[Parameter(Mandatory = false, HelpMessage = "The type of authentication used by the cmdlet.", ParameterSetName = "default")]
		[ValidateSet(new [] { "password", "publickey", "gssapi" })]
		public string AuthMode
		{
			get { return Connection.AuthMode; }
			set { Connection.AuthMode = value; }
		}

		[Alias("CertificatePassword")]
		[Parameter(Mandatory = false, HelpMessage = "The password to the certificate store.", ParameterSetName = "default")]
		public string CertPassword
		{
			get { return Connection.CertPassword; }
			set { Connection.CertPassword = value; }
		}

		[Alias("CertificateStore")]
		[Parameter(Mandatory = false, HelpMessage = "The name of the certificate store for the client certificate.", ParameterSetName = "default")]
		public string CertStore
		{
			get { return Connection.CertStore; }
			set { Connection.CertStore = value; }
		}

		[ValidateSet(new [] { "user", "machine", "pfxfile", "pfxblob", "pemkeyfile", "pemkeyblob", "p7bfile" })]
		[Parameter(Mandatory = false, HelpMessage = "The type of certificate store for the client certificate.", ParameterSetName = "default")]
		public string CertStoreType
		{
			get { return Connection.CertStoreType; }
			set { Connection.CertStoreType = value; }
		}

		[Parameter(Mandatory = false, HelpMessage = "The subject of the certificate used for client authentication.", ParameterSetName = "default")]
		public string CertSubject
		{
			get { return Connection.CertSubject; }
			set { Connection.CertSubject = value; }
		}

		[Parameter(Mandatory = false, HelpMessage = "A comma-separated list containing all allowable compression algorithms.", ParameterSetName = "default")]
		public string CompressionAlgorithms
		{
			get { return Connection.CompressionAlgorithms; }
			set { Connection.CompressionAlgorithms = value; }
		}

		[Parameter(Mandatory = false, HelpMessage = "A comma-separated list containing all allowable compression algorithms.", ParameterSetName = "default")]
		public string EncryptionAlgorithms
		{
			get { return Connection.EncryptionAlgorithms; }
			set { Connection.EncryptionAlgorithms = value; }
		}

		[Alias("Fingerprint")]
		[Parameter(Mandatory = false, HelpMessage = "The hex-encoded fingerprint of the host to trust explicitly.", ParameterSetName = "default")]
		public string SSHAccept
		{
			get { return Connection.SSHAccept; }
			set { Connection.SSHAccept = value; }
		}

		[Parameter(Mandatory = false, HelpMessage = "The password to use for authentication.", ParameterSetName = "default")]
		public string Password
		{
			get { return Connection.Password; }
			set { Connection.Password = value; }
		}

		[Parameter(Mandatory = false, HelpMessage = "The port to be used.", ParameterSetName = "default")]
		public int Port
		{
			get { return Connection.Port; }
			set { Connection.Port = value; }
		}

		[Parameter(Mandatory = false, HelpMessage = "The username to use for authentication.", ParameterSetName = "default")]
		public string User
		{
			get { return Connection.User; }
			set { Connection.User = value; }
		}

		[Parameter(Mandatory = false, HelpMessage = "Specifies one or more configuration settings.")]
		public string[] Config
		{
			get { return Connection.Config; }
			set { Connection.Config = value; }
		}

		PowerShellServerConnection Connection = new PowerShellServerConnection();

		protected override bool ShouldForce()
		{
			return Force;
		}

		protected internal override void DoLicenseCheck()
		{
		}

		protected override object DoGetProperties()
		{
			return Connection.GetSession();
		}

		protected internal override void OnBeginProcessing()
		{
			AsHost().SetLocation(string.Concat(StringDecryptor.DecodeString2(838501648), GetCmdletName(), StringDecryptor.DecryptText(226261395)));
		}

		protected internal override void OnProcessRecord()
		{
			ServerSession sshObj = Connection.GetSession();
			try
			{
				try
				{
					sshObj.Attach(AsHost(), sshObj);
					sshObj.Connect();
					AsHost().WriteOutput(Connection);
				}
				catch
				{
					sshObj.Close();
					throw;
				}
			}
			finally
			{
				sshObj.Disconnect();
			}
		}

		protected internal override void OnEndProcessing()
		{
			AsHost().SetLocation(string.Concat(StringDecryptor.DecryptString3(1537393680), GetCmdletName(), StringDecryptor.DecryptString2(2062723199)));
		}

		protected override string GetCmdletName()
		{
			return StringDecryptor.DecryptString(1421193841);
		}

		internal override System.Exception CreateException(int errorCode, string errorString)
		{
			return new PowerShellServerException(errorCode, errorString);
		}

		internal override System.Exception ResolveTarget(CodecException ex)
		{
			return new PowerShellServerException(ex);
		}

		internal override System.Exception ResolveTarget(System.Exception ex)
		{
			return new PowerShellServerException(9543, ex.Message);
		}

		internal override object ResolveTarget(string base64Cert)
		{
			return new global::PowerShellServer.core.Certificate(7, base64Cert, StringDecryptor.DecryptString3(1537393799), StringDecryptor.DecodeString(1698793363));
		}

		internal override object ResolveTarget(byte[] byteCert)
		{
			return new global::PowerShellServer.core.Certificate(10, byteCert, StringDecryptor.DecodeString4(748154502), StringDecryptor.GetText(1768585048));
		}

		internal override void SetPath(string message)
		{
			AppendToLog(LogFile, message);
		}
	}
}

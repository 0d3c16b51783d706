using System;
using System.Collections.Generic;
using System.Management.Automation;
using App.Text;

namespace PeldeLix.PowerShellServer.Commands
{
	/// <summary>
	/// Send a file to the server.
	/// </summary>
	[Cmdlet(VerbsCommunications.Send, "PowerShellServerFile", DefaultParameterSetName = "default", SupportsShouldProcess = true)]
	public class SendPowerShellServerFile : CmdletBase
	{
		/// <summary>
		/// The IP address of the local interface to use.
		/// </summary>
		[Parameter(
			HelpMessage = "The IP address of the local interface to use.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		[Alias("LocalAddress")]
		public string LocalIP
		{
			get
			{
				return _parser.GetLocalIP();
			}
			set
			{
				_parser.SetLocalIP(value);
			}
		}

		/// <summary>
		/// Host key fingerprint to trust.
		/// </summary>
		[Parameter(
			HelpMessage = "The hex-encoded fingerprint of the host to trust explicitly.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		[Alias("Fingerprint")]
		public string SSHAccept
		{
			get
			{
				return _parser.GetSshAccept();
			}
			set
			{
				_parser.SetSshAccept(value);
			}
		}

		/// <summary>
		/// The port of the firewall to which to connect.
		/// </summary>
		[Parameter(
			HelpMessage = "The port of the firewall to which to connect.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public int FirewallPort
		{
			get
			{
				return _parser.GetFirewallPort();
			}
			set
			{
				_parser.SetFirewallPort(value);
			}
		}

		/// <summary>
		/// Name or IP address of firewall.
		/// </summary>
		[Parameter(
			HelpMessage = "Name or IP address of firewall.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public string FirewallHost
		{
			get
			{
				return _parser.GetFirewallHost();
			}
			set
			{
				_parser.SetFirewallHost(value);
			}
		}

		/// <summary>
		/// Password if authentication is to be used with firewall.
		/// </summary>
		[Parameter(
			HelpMessage = "A password if authentication is to be used when connecting through the firewall.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public string FirewallPassword
		{
			get
			{
				return _parser.GetFirewallPassword();
			}
			set
			{
				_parser.SetFirewallPassword(value);
			}
		}

		/// <summary>
		/// The type of firewall to connect through.
		/// </summary>
		[Parameter(
			HelpMessage = "Determines the type of firewall to connect through.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		[ValidateSet("none", "tunnel", "socks4", "socks5")]
		public string FirewallType
		{
			get
			{
				return _parser.GetFirewallType();
			}
			set
			{
				_parser.SetFirewallType(value);
			}
		}

		/// <summary>
		/// The user name if authentication is to be used with the firewall.
		/// </summary>
		[Parameter(
			HelpMessage = "A user name if authentication is to be used connecting through a firewall.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public string FirewallUser
		{
			get
			{
				return _parser.GetFirewallUser();
			}
			set
			{
				_parser.SetFirewallUser(value);
			}
		}

		/// <summary>
		/// Name of the file to send.
		/// </summary>
		[Parameter(
			HelpMessage = "Name of the local file to send.",
			Mandatory = true,
			ValueFromRemainingArguments = false)]
		[ValidateNotNullOrEmpty()]
		public string LocalFile
		{
			get
			{
				return _parser.GetLocalFile();
			}
			set
			{
				_parser.SetLocalFile(value);
			}
		}

		/// <summary>
		/// The location of a file to which debug information is written.
		/// </summary>
		[Parameter(
			HelpMessage = "The location of a file to which debug information is written.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public string LogFile
		{
			get
			{
				return _parser.GetLogFile();
			}
			set
			{
				_parser.SetLogFile(value);
			}
		}

		/// <summary>
		/// Determines the byte from which to start sending the file.
		/// </summary>
		[Parameter(
			HelpMessage = "Specifies the byte from which to start sending the file.",
			Mandatory = false,
			ValueFromRemainingArguments = false)]
		public long Offset
		{
			get
			{
				return _parser.GetOffset();
			}
			set
			{
				_parser.SetOffset(value);
			}
		}

		/// <summary>
		/// Password used for authentication.
		/// </summary>
		[Parameter(
			HelpMessage = "The password to use for authentication.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public string Password
		{
			get
			{
				return _parser.GetPassword();
			}
			set
			{
				_parser.SetPassword(value);
			}
		}

		/// <summary>
		/// The port to be used.
		/// </summary>
		[Parameter(
			HelpMessage = "The port to be used.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public int Port
		{
			get
			{
				return _parser.GetPort();
			}
			set
			{
				_parser.SetPort(value);
			}
		}

		/// <summary>
		/// Name of a file on the Server.
		/// </summary>
		[Parameter(
			HelpMessage = "Path and name of the file on the server to store the data.",
			Mandatory = true,
			ValueFromRemainingArguments = false)]
		[ValidateNotNullOrEmpty()]
		public string RemoteFile
		{
			get
			{
				return _parser.GetRemoteFile();
			}
			set
			{
				_parser.SetRemoteFile(value);
			}
		}

		/// <summary>
		/// Name or IP address of Server.
		/// </summary>
		[Parameter(
			HelpMessage = "The address of the Server.",
			Mandatory = true, 
			Position = 0, 
			ValueFromRemainingArguments = false, 
			ParameterSetName = "default")]
		[ValidateNotNullOrEmpty()]
		public string Server
		{
			get
			{
				return _parser.GetServer();
			}
			set
			{
				_parser.SetServer(value);
			}
		}

		/// <summary>
		/// Timeout period.
		/// </summary>
		[Parameter(
			HelpMessage = "The maximum time allowed for the operation.",
			Mandatory = false,
			ValueFromRemainingArguments = false)]
		public int Timeout
		{
			get
			{
				return _parser.GetTimeout();
			}
			set
			{
				_parser.SetTimeout(value);
			}
		}

		/// <summary>
		/// The user name to use for authentication.
		/// </summary>
		[Parameter(
			HelpMessage = "The username to use for authentication.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public string User
		{
			get
			{
				return _parser.GetUser();
			}
			set
			{
				_parser.SetUser(value);
			}
		}

		/// <summary>
		/// The type of authentication to use.
		/// </summary>
		[Parameter(
			HelpMessage = "The type of authentication used by the cmdlet.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		[ValidateSet("password", "publickey", "gssapi")]
		public string AuthMode
		{
			get
			{
				return _parser.GetAuthMode();
			}
			set
			{
				_parser.SetAuthMode(value);
			}
		}

		/// <summary>
		/// Certificate password.
		/// </summary>
		[Parameter(
			HelpMessage = "The password to the certificate store.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		[Alias("CertificatePassword")]
		public string CertPassword
		{
			get
			{
				return _parser.GetCertPassword();
			}
			set
			{
				_parser.SetCertPassword(value);
			}
		}

		/// <summary>
		/// Certificate store name.
		/// </summary>
		[Parameter(
			HelpMessage = "The name of the certificate store for the client certificate.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		[Alias("CertificateStore")]
		public string CertStore
		{
			get
			{
				return _parser.GetCertStore();
			}
			set
			{
				_parser.SetCertStore(value);
			}
		}

		/// <summary>
		/// A certificate store type.
		/// </summary>
		[Parameter(
			HelpMessage = "The type of certificate store for the client certificate.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		[ValidateSet("user", "machine", "pfxfile", "pfxblob", "pemkeyfile", "pemkeyblob", "p7bfile")]
		public string CertStoreType
		{
			get
			{
				return _parser.GetCertStoreType();
			}
			set
			{
				_parser.SetCertStoreType(value);
			}
		}

		/// <summary>
		/// A certificate subject.
		/// </summary>
		[Parameter(
			HelpMessage = "The subject of the certificate used for client authentication.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public string CertSubject
		{
			get
			{
				return _parser.GetCertSubject();
			}
			set
			{
				_parser.SetCertSubject(value);
			}
		}

		/// <summary>
		/// List containing allowable compression algorithms.
		/// </summary>
		[Parameter(
			HelpMessage = "A comma-separated list containing all allowable compression algorithms.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public string CompressionAlgorithms
		{
			get
			{
				return _parser.GetCompressionAlgorithms();
			}
			set
			{
				_parser.SetCompressionAlgorithms(value);
			}
		}

		/// <summary>
		/// List containing allowable encryption algorithms.
		/// </summary>
		[Parameter(
			HelpMessage = "A comma-separated list containing all allowable encryption algorithms.",
			Mandatory = false,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		public string EncryptionAlgorithms
		{
			get
			{
				return _parser.GetEncryptionAlgorithms();
			}
			set
			{
				_parser.SetEncryptionAlgorithms(value);
			}
		}

		/// <summary>
		/// Initialization string.
		/// </summary>
		[Parameter(
			HelpMessage = "Specifies one or more configuration settings.",
			Mandatory = false,
			ValueFromRemainingArguments = false)]
		public string[] Config
		{
			get
			{
				return _parser.GetConfig();
			}
			set
			{
				_parser.SetConfig(value);
			}
		}

		/// <summary>
		/// Password used for encryption.
		/// </summary>
		[Parameter(
			HelpMessage = "The password used to encrypt the file sent.",
			Mandatory = false,
			ValueFromRemainingArguments = false)]
		public string EncryptionPassword
		{
			get
			{
				return _parser.GetEncryptionPassword();
			}
			set
			{
				_parser.SetEncryptionPassword(value);
			}
		}

		/// <summary>
		/// PSCredential
		/// </summary>
		[Parameter(
			HelpMessage = "The PSCredential object to use for user/password authentication.",
			Mandatory = false,
			Position = 1,
			ValueFromRemainingArguments = false,
			ParameterSetName = "default")]
		[CredentialAttribute()]
		[Alias("auth")]
		public PSCredential Credential
		{
			get
			{
				return _parser.GetCredential();
			}
			set
			{
				_parser.SetCredential(value);
			}
		}

		[Parameter(
			HelpMessage = "Forces the cmdlet to accept the default behavior instead of querying the user.",
			Mandatory = false)]
		public SwitchParameter Force
		{
			get
			{
				return _parser.GetForce();
			}
			set
			{
				_parser.SetForce(value);
			}
		}

		protected override bool ShouldForce()
		{
			return _parser.GetForce();
		}

		// Class state..
		private SessionConnector _wrapper = new SessionConnector();
		CommandSettings _parser = new CommandSettings();

		protected override object DoGetProperties()
		{
			return _parser;
		}

		protected override string GetCmdletName()
		{
			return StringDecryptor.Decode(1153487807);
		}

		internal override void SetPath(string str)
		{
			AppendToLog(LogFile, str);
		}

		// Called by base class.
		protected internal override void DoLicenseCheck()
		{
		}

		// Called by base class. Override to open session.
		protected internal override void OnBeginProcessing()
		{
			_wrapper.SetErrorHandler(AsHost());

			AsHost().SetLocation(MessageFormatter.J(StringDecryptor.DecryptString3(1537393680), GetCmdletName(), StringDecryptor.DecryptString2(2062723196), 905, 916));
			_wrapper.TryStart();
		}

		// Called by base class. Do work here...
		protected internal override void OnProcessRecord()
		{
			_wrapper.TryFlush();
		}

		// Called by base class. Override to close session.
		protected internal override void OnStopProcessing()
		{
			_wrapper.TryCleanup();
		}

		// Called by base class. Override to close session.
		protected internal override void OnEndProcessing()
		{
			AsHost().SetLocation(MessageFormatter.J(StringDecryptor.DecodeString(1698793340), GetCmdletName(), StringDecryptor.DecodeString3(1452862081), 172, 177));
			try
			{
				_wrapper.TryStop();
			}
			finally
			{
			}
		}

		protected internal override bool RunOnSeparateThread()
		{
			if (_wrapper == null)
			{
				return true;
			}

			return _wrapper.IsReady();
		}

		internal override System.Exception CreateException(int hr, string msg)
		{
			return new PowerShellServerException(hr, msg);
		}

		internal override System.Exception ResolveTarget(CodecException hr)
		{
			return new PowerShellServerException(hr);
		}

		internal override System.Exception ResolveTarget(Exception e)
		{
			return new PowerShellServerException(9543, HelperElement.ExceptionMessage(e, 174, 155));
		}

		internal override object ResolveTarget(string fingerPrint)
		{
			return new global::PowerShellServer.core.Certificate(7, fingerPrint, StringDecryptor.DecodeString3(1452862072), StringDecryptor.DecryptString2(2062723308));
		}

		internal override object ResolveTarget(byte[] bytes)
		{
			return new global::PowerShellServer.core.Certificate(10, bytes, StringDecryptor.DecodeString2(838501840), StringDecryptor.Decode(1153487656));
		}
	}

}

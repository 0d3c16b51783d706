using System.Management.Automation;
using App.Text;

namespace PeldeLix.PowerShellServer.Commands
{
    /// <summary>Describes a PowerShell Server connection.</summary>
    public class PowerShellServerConnection
    {
        private ServerSession session = new ServerSession();

		public string AuthMode 
		{ 
			get
			{
				return this.session.ReadAuthMode();
			}
			set
			{
				this.session.WriteAuthMode(value);
			}
		}

        /// <summary>Configuration parameters.</summary>
		public string[] Config 
		{ 
			get
			{
				return this.session.ReadConfig();
			}
			set
			{
				this.session.WriteConfig(value);
			}
		}

		public string LocalIP { get { return this.session.ReadLocalIP(); } set { this.session.WriteLocalIP(value); } }

		/// <summary>The certificate's password.</summary>
		public string CertPassword { get { return this.session.ReadCertPassword(); } set { this.session.WriteCertPassword(value); } }
		/// <summary>The certificate store.</summary>
		public string CertStore { get { return this.session.ReadCertStore(); } set { this.session.WriteCertStore(value); } }

		/// <summary>The type of <see cref="CertStore"/>.</summary>
		public string CertStoreType { get { return this.session.ReadCertStoreType(); } set { this.session.WriteCertStoreType(value); }	}

		/// <summary>The certificate's subject.</summary>
		public string CertSubject { get { return this.session.ReadCertSubject(); } set { this.session.WriteCertSubject(value); } }

		/// <summary>Comma-delimited list of compression algorithms.</summary>
		public string CompressionAlgorithms { get { return this.session.ReadCompressionAlgorithms(); } set { this.session.WriteCompressionAlgorithms(value); } }

		/// <summary>Comma-delimited list of encryption algorithms.</summary>
		public string EncryptionAlgorithms { get { return this.session.ReadEncryptionAlgorithms(); } set { this.session.WriteEncryptionAlgorithms(value); } }

		/// <summary>Firewall host</summary>
		public string FirewallHost { get { return this.session.ReadFirewallHost(); } set { this.session.WriteFirewallHost(value); } }

		/// <summary>Firewall password</summary>
		public string FirewallPassword { get { return this.session.ReadFirewallPassword(); } set { this.session.WriteFirewallPassword(value); } }

		/// <summary>Firewall port</summary>
		public int FirewallPort { get { return this.session.ReadFirewallPort(); } set { this.session.WriteFirewallPort(value); } }
		/// <summary>Firewall type</summary>
		public string FirewallType { get { return this.session.ReadFirewallType(); } set { this.session.WriteFirewallType(value); } }
		
		/// <summary>Firewall user</summary>
		public string FirewallUser { get { return this.session.ReadFirewallUser(); } set { this.session.WriteFirewallUser(value); } }

		public SwitchParameter Force { get { return this.session.ReadForce(); } set { this.session.WriteForce(value); } }


		/// <summary>Credentials used for authentication.</summary>
		public PSCredential Credential { get { return this.session.ReadCredential(); } set { this.session.WriteCredential(value); } }

		/// <summary>The log filename</summary>
		public string LogFile { get { return this.session.ReadLogFile(); } set { this.session.WriteLogFile(value); } }

		/// <summary>Password used for authentication.</summary>
		public string Password { get { return this.session.ReadPassword(); } set { this.session.WritePassword(value); } }

		/// <summary>PowerShellServer listening port.</summary>
		public int Port { get { return this.session.ReadPort(); } set { this.session.WritePort(value); } }

		/// <summary>PowerShellServer server host or IP address.</summary>
		public string Server { get { return this.session.ReadServer(); } set { this.session.WriteServer(value); } }

		public string SSHAccept { get { return this.session.ReadSSHAccept(); } set { this.session.WriteSSHAccept(value); } }

		/// <summary>The timeout when communicating with these servers.</summary>
		public int Timeout { get { return this.session.ReadTimeout(); } set { this.session.WriteTimeout(value); } }

		/// <summary>Username used for authentication.</summary>
		public string User { get { return this.session.ReadUser(); } set { this.session.WriteUser(value); } }

		/// <summary>Returns the encapsulated connection.</summary>
		internal ServerSession GetSession()
		{
			return this.session;
		}

		/// <summary>Applies the configuration to the encapsulated connection.</summary>
		internal void ApplyConfig()
		{
			session.ApplyConfig();
		}

    }
}

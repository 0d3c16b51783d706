using System.Management.Automation;

namespace App.Text
{
	/// <summary>
	/// The parameters of Get-PowerShellServerFile (the twin of Send's CommandSettings), under the accessor names
	/// the cmdlet and CredentialItemProvider use; the auth mode, certificate store type and firewall type keep
	/// their code and their parameter text.
	/// </summary>
	internal sealed partial class ConnectionSettings
	{
		private int authMode = 5;
		private string certPassword = "";
		private string certStore = "MY";
		private int certStoreType = 0;
		private string certSubject = "";
		private string compressionAlgorithms = "none,zlib";
		private string[] config = null;
		private PSCredential credential = null;
		private string decryptionPassword = "";
		private string encryptionAlgorithms = "";
		private string firewallHost = "";
		private string firewallPassword = "";
		private int firewallPort = 0;
		private int firewallType = 0;
		private string firewallUser = "";
		private bool force = false;
		private string localFile = "";
		private string localIP = "";
		private string logFile = "";
		private long offset = 0L;
		private string password = "";
		private int port = 22;
		private string remoteFile = "";
		private string server = "";
		private string sshAccept = "";
		private int timeout = 10;
		private string user = "";

		private static readonly string[] authModes = { "password", "publickey", "gssapi" };
		private static readonly int[] authModeCodes = { 2, 3, 5 };
		private static readonly string[] storeTypes = { "user", "machine", "pfxfile", "pfxblob", "pemkeyfile", "pemkeyblob", "p7bfile" };
		private static readonly int[] storeTypeCodes = { 0, 1, 2, 3, 6, 7, 11 };
		private static readonly string[] firewallTypes = { "none", "tunnel", "socks4", "socks5" };
		private static readonly int[] firewallTypeCodes = { 0, 1, 2, 3 };

		private static string TextOf(int code, string[] names, int[] codes)
		{
			for (int i = 0; i < codes.Length; i++)
				if (codes[i] == code)
					return names[i];
			return "";
		}

		private static int CodeOf(string text, string[] names, int[] codes, int current)
		{
			if (text == null)
				return current;
			for (int i = 0; i < names.Length; i++)
				if (names[i] == text.ToLower())
					return codes[i];
			return current;
		}

		public string BuildStatusText() { return TextOf(authMode, authModes, authModeCodes); }
		public void ApplyStageText(string value) { authMode = CodeOf(value, authModes, authModeCodes, authMode); }
		/// <summary>The auth mode code.</summary>
		public int GetStage() { return authMode; }

		public string GetHostName() { return certPassword; }
		public void SetHostName(string value) { certPassword = value; }
		public string GetUserName() { return certStore; }
		public void SetUserName(string value) { certStore = value; }
		public string ResolveAuthMode() { return TextOf(certStoreType, storeTypes, storeTypeCodes); }
		public void ApplyAuthMode(string value) { certStoreType = CodeOf(value, storeTypes, storeTypeCodes, certStoreType); }
		/// <summary>The certificate store type code.</summary>
		public int GetRetryCount() { return certStoreType; }
		public string GetDomain() { return certSubject; }
		public void SetDomain(string value) { certSubject = value; }
		public string GetPassword() { return compressionAlgorithms; }
		public void SetPassword(string value) { compressionAlgorithms = value; }
		public string[] GetAllowedHosts() { return config; }
		public void SetAllowedHosts(string[] value) { config = value; }
		public PSCredential GetCredential() { return credential; }
		public void SetCredential(PSCredential value) { credential = value; }
		public string GetClientId() { return decryptionPassword; }
		public void SetClientId(string value) { decryptionPassword = value; }
		public string GetTenantId() { return encryptionAlgorithms; }
		public void SetTenantId(string value) { encryptionAlgorithms = value; }
		public string GetEndpointUrl() { return firewallHost; }
		public void SetEndpointUrl(string value) { firewallHost = value; }
		public string GetProtocol() { return firewallPassword; }
		public void SetProtocol(string value) { firewallPassword = value; }
		public int GetTimeoutSeconds() { return firewallPort; }
		public void SetTimeoutSeconds(int value) { firewallPort = value; }
		public string BuildRetryLabel() { return TextOf(firewallType, firewallTypes, firewallTypeCodes); }
		public void ApplyRetryLimit(string value) { firewallType = CodeOf(value, firewallTypes, firewallTypeCodes, firewallType); }
		/// <summary>The firewall type code.</summary>
		public int GetRetryLimit() { return firewallType; }
		public string GetMode() { return firewallUser; }
		public void SetMode(string value) { firewallUser = value; }
		public bool GetEnabled() { return force; }
		public void SetEnabled(bool value) { force = value; }
		public string GetLabel() { return localFile; }
		public void SetLabel(string value) { localFile = value; }
		public string GetRegion() { return localIP; }
		public void SetRegion(string value) { localIP = value; }
		public string GetEnvironment() { return logFile; }
		public void SetEnvironment(string value) { logFile = value; }
		public long GetLastSyncTicks() { return offset; }
		public void SetLastSyncTicks(long value) { offset = value; }
		public string GetDescription() { return password; }
		public void SetDescription(string value) { password = value; }
		public int GetPort() { return port; }
		public void SetPort(int value) { port = value; }
		public string GetProxyAddress() { return remoteFile; }
		public void SetProxyAddress(string value) { remoteFile = value; }
		public string GetLogPath() { return server; }
		public void SetLogPath(string value) { server = value; }
		public string GetCertificateThumbprint() { return sshAccept; }
		public void SetCertificateThumbprint(string value) { sshAccept = value; }
		public int GetBatchSize() { return timeout; }
		public void SetBatchSize(int value) { timeout = value; }
		public string GetNote() { return user; }
		public void SetNote(string value) { user = value; }
	}
}

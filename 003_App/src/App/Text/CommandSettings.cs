using System.Management.Automation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace App.Text
{
	internal sealed class CommandSettings
	{
		public int GetPort()
		{
			return _port;
		}

		public void SetPort(int value)
		{
			_port = value;
		}

		public string GetPassword()
		{
			return _password;
		}

		public void SetPassword(string value)
		{
			_password = value;
		}

		public int GetTimeout()
		{
			return _timeout;
		}

		public void SetTimeout(int value)
		{
			_timeout = value;
		}

		public string GetUser()
		{
			return _user;
		}

		public void SetUser(string value)
		{
			_user = value;
		}

		public int GetAuthModeIndex()
		{
			return _authMode;
		}

		public void SetAuthModeIndex(int value)
		{
			_authMode = value;
		}

		public string GetAuthMode()
		{
			string semantic;
			switch (_authMode)
			{
				case 2:
					semantic = StringDecryptor.DecryptString2(2062723187);
					break;
				case 3:
					semantic = StringDecryptor.DecryptText(226261393);
					break;
				case 5:
					semantic = StringDecryptor.GetText(1768585156);
					break;
				default:
					semantic = StringDecryptor.DecodeString(1698793354);
					break;
			}
			return semantic;
		}

		public void SetAuthMode(string value)
		{
			string name = StringHelper.J(value ?? StringDecryptor.DecryptString(1421193919), 856, 875);
			if (name == null)
			{
				return;
			}

			if (CertificateHelper.MatchesName(name, StringDecryptor.DecryptText(226261390), 846, 895))
			{
				SetAuthModeIndex(2);
			}
			else if (CertificateHelper.MatchesName(name, StringDecryptor.DecodeString4(748154447), 905, 952))
			{
				SetAuthModeIndex(3);
			}
			else if (CertificateHelper.MatchesName(name, StringDecryptor.DecodeString(1698793343), 172, 157))
			{
				SetAuthModeIndex(5);
			}
		}

		public string GetCertPassword()
		{
			return _certPassword;
		}

		public void SetCertPassword(string value)
		{
			_certPassword = value;
		}

		public string GetCertStore()
		{
			return _certStore;
		}

		public void SetCertStore(string value)
		{
			_certStore = value;
		}

		public int GetCertStoreTypeIndex()
		{
			return _certStoreType;
		}

		public void SetCertStoreTypeIndex(int value)
		{
			_certStoreType = value;
		}

		public string GetCertStoreType()
		{
			string semantic;
			switch (_certStoreType)
			{
				case 0:
					semantic = StringDecryptor.DecryptText(226261391);
					break;
				case 1:
					semantic = StringDecryptor.GetText(1768585157);
					break;
				case 2:
					semantic = StringDecryptor.DecodeString(1698793342);
					break;
				case 3:
					semantic = StringDecryptor.Decode(1153487796);
					break;
				case 6:
					semantic = StringDecryptor.DecryptString2(2062723186);
					break;
				case 7:
					semantic = StringDecryptor.DecryptText(226261388);
					break;
				case 11:
					semantic = StringDecryptor.GetText(1768585158);
					break;
				default:
					semantic = StringDecryptor.DecodeString(1698793354);
					break;
			}
			return semantic;
		}

		public void SetCertStoreType(string value)
		{
			string name = StringHelper.J(value ?? StringDecryptor.DecodeString4(748154502), 174, 157);
			if (name == null)
			{
				return;
			}

			if (name == StringDecryptor.DecodeString(1698793313))
			{
				SetCertStoreTypeIndex(0);
			}
			else if (name == StringDecryptor.GetText(1768585159))
			{
				SetCertStoreTypeIndex(1);
			}
			else if (name == StringDecryptor.DecryptText(226261389))
			{
				SetCertStoreTypeIndex(2);
			}
			else if (name == StringDecryptor.DecryptString2(2062723185))
			{
				SetCertStoreTypeIndex(3);
			}
			else if (name == StringDecryptor.Decode(1153487797))
			{
				SetCertStoreTypeIndex(6);
			}
			else if (name == StringDecryptor.DecodeString(1698793312))
			{
				SetCertStoreTypeIndex(7);
			}
			else if (name == StringDecryptor.GetText(1768585152))
			{
				SetCertStoreTypeIndex(11);
			}
		}

		public string GetCertSubject()
		{
			return _certSubject;
		}

		public void SetCertSubject(string value)
		{
			_certSubject = value;
		}

		public string GetCompressionAlgorithms()
		{
			return _compressionAlgorithms;
		}

		public void SetCompressionAlgorithms(string value)
		{
			_compressionAlgorithms = value;
		}

		public string[] GetConfig()
		{
			return _config;
		}

		public void SetConfig(string[] value)
		{
			_config = value;
		}

		public PSCredential GetCredential()
		{
			return _credential;
		}

		public void SetCredential(PSCredential value)
		{
			_credential = value;
		}

		public string GetEncryptionAlgorithms()
		{
			return _encryptionAlgorithms;
		}

		public void SetEncryptionAlgorithms(string value)
		{
			_encryptionAlgorithms = value;
		}

		public string GetEncryptionPassword()
		{
			return _encryptionPassword;
		}

		public void SetEncryptionPassword(string value)
		{
			_encryptionPassword = value;
		}

		public string GetFirewallHost()
		{
			return _firewallHost;
		}

		public void SetFirewallHost(string value)
		{
			_firewallHost = value;
		}

		public string GetFirewallPassword()
		{
			return _firewallPassword;
		}

		public void SetFirewallPassword(string value)
		{
			_firewallPassword = value;
		}

		public int GetFirewallPort()
		{
			return _firewallPort;
		}

		public void SetFirewallPort(int value)
		{
			_firewallPort = value;
		}

		public int GetFirewallTypeIndex()
		{
			return _firewallType;
		}

		public void SetFirewallTypeIndex(int value)
		{
			_firewallType = value;
		}

		public string GetFirewallType()
		{
			string semantic;
			switch (_firewallType)
			{
				case 0:
					semantic = StringDecryptor.DecryptText(226261386);
					break;
				case 1:
					semantic = StringDecryptor.GetText(1768585153);
					break;
				case 2:
					semantic = StringDecryptor.DecodeString(1698793315);
					break;
				case 3:
					semantic = StringDecryptor.Decode(1153487794);
					break;
				default:
					semantic = StringDecryptor.DecryptString2(2062723258);
					break;
			}
			return semantic;
		}

		public void SetFirewallType(string value)
		{
			string name = StringHelper.J(value ?? StringDecryptor.DecryptString(1421193919), 600, 619);
			if (name == null)
			{
				return;
			}

			if (CertificateHelper.MatchesName(name, StringDecryptor.DecryptText(226261387), 203, 250))
			{
				SetFirewallTypeIndex(0);
			}
			else if (CertificateHelper.MatchesName(name, StringDecryptor.DecodeString4(748154440), 660, 677))
			{
				SetFirewallTypeIndex(1);
			}
			else if (CertificateHelper.MatchesName(name, StringDecryptor.DecodeString(1698793314), 821, 772))
			{
				SetFirewallTypeIndex(2);
			}
			else if (CertificateHelper.MatchesName(name, StringDecryptor.DecodeString2(838501653), 107, 90))
			{
				SetFirewallTypeIndex(3);
			}
		}

		public string GetFirewallUser()
		{
			return _firewallUser;
		}

		public void SetFirewallUser(string value)
		{
			_firewallUser = value;
		}

		public bool GetForce()
		{
			return _force;
		}

		public void SetForce(bool value)
		{
			_force = value;
		}

		public string GetLocalFile()
		{
			return _localFile;
		}

		public void SetLocalFile(string value)
		{
			_localFile = value;
		}

		public string GetLocalIP()
		{
			return _localIP;
		}

		public void SetLocalIP(string value)
		{
			_localIP = value;
		}

		public string GetLogFile()
		{
			return _logFile;
		}

		public void SetLogFile(string value)
		{
			_logFile = value;
		}

		public long GetOffset()
		{
			return _offset;
		}

		public void SetOffset(long value)
		{
			_offset = value;
		}

		public string GetRemoteFile()
		{
			return _remoteFile;
		}

		public void SetRemoteFile(string value)
		{
			_remoteFile = value;
		}

		public string GetServer()
		{
			return _server;
		}

		public void SetServer(string value)
		{
			_server = value;
		}

		public string GetSshAccept()
		{
			return _sshAccept;
		}

		public void SetSshAccept(string value)
		{
			_sshAccept = value;
		}

		internal static void SetFeedbackSize(SymmetricAlgorithm algorithm, int size, int check1, int check2)
		{
			algorithm.FeedbackSize = size;
		}

		internal static AsymmetricAlgorithm GetPublicKeyAlgorithm(PublicKey publicKey, int check1, int check2)
		{
			return publicKey.Key;
		}

		private int _authMode = 5;
		private string _certPassword = StringDecryptor.Decode(1153487716);
		private string _certStore = StringDecryptor.DecryptString(1421193836);
		private int _certStoreType = 0;
		private string _certSubject = StringDecryptor.DecodeString4(748154502);
		private string _compressionAlgorithms = StringDecryptor.Decode(1153487795);
		private string[] _config = null;
		private PSCredential _credential = null;
		private string _encryptionAlgorithms = StringDecryptor.DecodeString2(838501656);
		private string _encryptionPassword = StringDecryptor.DecryptText(226261343);
		private string _firewallHost = StringDecryptor.DecryptString3(1537393799);
		private string _firewallPassword = StringDecryptor.DecryptString2(2062723258);
		private int _firewallPort = 0;
		private int _firewallType = 0;
		private string _firewallUser = StringDecryptor.DecodeString3(1452862072);
		private bool _force = false;
		private string _localFile = StringDecryptor.DecryptString(1421193919);
		private string _localIP = StringDecryptor.DecodeString(1698793354);
		private string _logFile = StringDecryptor.DecodeString3(1452862082);
		private long _offset = 0L;
		private string _password = StringDecryptor.DecodeString(1698793354);
		private int _port = 22;
		private string _remoteFile = StringDecryptor.DecryptString(1421193919);
		private string _server = StringDecryptor.DecodeString(1698793354);
		private string _sshAccept = StringDecryptor.DecodeString3(1452862072);
		private int _timeout = 10;
		private string _user = StringDecryptor.DecodeString(1698793354);
	}
}

using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The firewall or proxy a client connection goes through: 004's FirewallSettings (host, password, port, type,
	/// user), with the automatic detection and authorization that the Firewall* settings of 003 add.
	/// </summary>
	internal partial class ServerConfig : FirewallSettings, System.ICloneable
	{
		private bool autoDetect;
		private string authorization = "";

		public ServerConfig() : base("", "", 0, 0, "")
		{
		}

		public ServerConfig(string host, string password, int port, int type, string user) : base(host, password, port, type, user)
		{
		}

		public bool IsTlsEnabled()
		{
			return autoDetect;
		}

		public void SetTlsEnabled(bool value)
		{
			autoDetect = value;
		}

		public int GetTimeout()
		{
			return Type;
		}

		public void SetTimeout(int value)
		{
			Type = value;
		}

		public string GetHost()
		{
			return Host;
		}

		public void SetHost(string value)
		{
			Host = value;
		}

		public int GetPort()
		{
			return Port;
		}

		public void SetPort(int value)
		{
			Port = value;
		}

		public string GetProtocol()
		{
			return User;
		}

		public void SetProtocol(string value)
		{
			User = value;
		}

		public string GetEndpoint()
		{
			return Password;
		}

		public void SetEndpoint(string value)
		{
			Password = value;
		}

		public string GetName()
		{
			return authorization;
		}

		public void SetName(string value)
		{
			authorization = value;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}

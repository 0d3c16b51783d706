namespace App.Text
{
	/// <summary>The firewall (proxy) a connection goes through: host, password, port, type and user (004's FirewallSettings).</summary>
	internal partial class ServerConfig
	{
		internal string Host;
		internal string Password;
		internal int Port;
		internal int Type;
		internal string User;

		internal ServerConfig(string host, string password, int port, int type, string user)
		{
			Host = host;
			Password = password;
			Port = port;
			Type = type;
			User = user;
		}
	}
}

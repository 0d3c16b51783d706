namespace PowerShellServer.core
{
    /// <summary>
    /// The firewall or proxy the server's connections go through (the Firewall* settings)
    /// </summary>
    internal class FirewallSettings
    {
        public string Host;
        public string Password;
        public int Port;
        public int Type;
        public string User;

        public FirewallSettings(string host, string password, int port, int type, string user)
        {
            Host = host;
            Password = password;
            Port = port;
            Type = type;
            User = user;
        }
    }
}

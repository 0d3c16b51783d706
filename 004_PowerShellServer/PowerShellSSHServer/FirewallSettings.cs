namespace PowerShellServer.core
{
    /// <summary>
    /// The firewall or proxy the server's connections go through (the Firewall* settings)
    /// </summary>
    internal class FirewallSettings
    {
        public readonly string Host;
        public readonly string Password;
        public readonly int Port;
        public readonly int Type;
        public readonly string User;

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

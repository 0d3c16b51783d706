using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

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

        private static readonly string[] socks4Messages = { "", "Request rejected or failed", "Request rejected: the SOCKS server cannot connect to identd on the client", "Request rejected: the client program and identd report different user-ids" };

        private static readonly string[] socks5Messages = { "", "General SOCKS server failure", "Connection not allowed by ruleset", "Network unreachable", "Host unreachable", "Connection refused", "TTL expired", "Command not supported", "Address type not supported" };

        public FirewallSettings(string host, string password, int port, int type, string user)
        {
            Host = host;
            Password = password;
            Port = port;
            Type = type;
            User = user;
        }

        /// <summary>
        /// Asks the firewall, over the socket connected to it, for a connection to host:port (TlsConnection's proxy steps):
        /// type 1 tunnel (HTTP CONNECT), 2 SOCKS4 (SOCKS4a for a host name), 3 SOCKS5. A refusal throws the proxy's answer.
        /// </summary>
        internal void Negotiate(Socket socket, string host, int port)
        {
            string user = User ?? "";
            byte[] address = EncodeAddress(host);
            byte[] reply;
            switch (Type)
            {
                case 1:
                    string request = "CONNECT " + host + ":" + port + " HTTP/1.1\r\nUser-Agent: IPWorks SSH Client\r\n";
                    if (user.Length > 0)
                        request += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + Password)) + "\r\n";
                    socket.Send(Encoding.UTF8.GetBytes(request + "\r\n"));
                    string status = ReadLine(socket);
                    if (status.Length < 10)
                        throw new ServerException(118, "Invalid response from the proxy: " + status + ".");
                    if (status[9] != '2')
                        throw new ServerException(118, "Proxy error: " + status + ".");
                    while (ReadLine(socket).Length > 0)
                    {
                    }
                    break;
                case 2:
                    byte[] userId = Encoding.UTF8.GetBytes(user);
                    byte[] name = address[0] == 1 ? new byte[0] : Encoding.UTF8.GetBytes(host + "\0");
                    byte[] socks4 = new byte[9 + userId.Length + name.Length];
                    socks4[0] = 4;
                    socks4[1] = 1;
                    socks4[2] = (byte)(port >> 8);
                    socks4[3] = (byte)(port & 255);
                    if (address[0] == 1)
                        Array.Copy(address, 1, socks4, 4, 4);
                    else
                        socks4[7] = 1;
                    Array.Copy(userId, 0, socks4, 8, userId.Length);
                    Array.Copy(name, 0, socks4, 9 + userId.Length, name.Length);
                    socket.Send(socks4);
                    reply = Receive(socket, 8);
                    if (reply[1] != 90)
                        throw new ServerException(118, "SOCKS4 proxy error " + ReplyText(reply[1], reply[1] - 90, socks4Messages) + ".");
                    break;
                case 3:
                    socket.Send(new byte[] { 5, 2, 0, 2 });
                    reply = Receive(socket, 2);
                    if (reply[1] == 2)
                    {
                        byte[] userName = Encoding.UTF8.GetBytes(user);
                        byte[] password = Encoding.UTF8.GetBytes(Password ?? "");
                        byte[] login = new byte[3 + userName.Length + password.Length];
                        login[0] = 1;
                        login[1] = (byte)userName.Length;
                        Array.Copy(userName, 0, login, 2, userName.Length);
                        login[2 + userName.Length] = (byte)password.Length;
                        Array.Copy(password, 0, login, 3 + userName.Length, password.Length);
                        socket.Send(login);
                        if (Receive(socket, 2)[1] != 0)
                            throw new ServerException(118, "SOCKS5 authentication failed for user '" + user + "'.");
                    }
                    else if (reply[1] == 255)
                        throw new ServerException(118, "The SOCKS5 proxy accepts none of the offered authentication methods.");
                    else if (reply[1] != 0)
                        throw new ServerException(118, "The SOCKS5 proxy asked for an unsupported authentication method.");
                    byte[] socks5 = new byte[address.Length + 5];
                    socks5[0] = 5;
                    socks5[1] = 1;
                    Array.Copy(address, 0, socks5, 3, address.Length);
                    socks5[3 + address.Length] = (byte)(port >> 8);
                    socks5[4 + address.Length] = (byte)(port & 255);
                    socket.Send(socks5);
                    reply = Receive(socket, 5);
                    if (reply[1] != 0)
                        throw new ServerException(118, "SOCKS5 proxy error " + ReplyText(reply[1], reply[1], socks5Messages) + ".");
                    if (reply[3] != 1 && reply[3] != 3 && reply[3] != 4)
                        throw new ServerException(118, "Proxy error: " + BitConverter.ToString(reply) + ".");
                    Receive(socket, reply[3] == 1 ? 5 : reply[3] == 3 ? reply[4] + 2 : 17);
                    break;
            }
        }

        /// <summary>A dotted IPv4 address as {1, a, b, c, d}, a host name as {3, length, name}.</summary>
        private static byte[] EncodeAddress(string host)
        {
            IPAddress address;
            if (host.Split('.').Length == 4 && IPAddress.TryParse(host, out address) && address.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] ip = address.GetAddressBytes();
                return new byte[] { 1, ip[0], ip[1], ip[2], ip[3] };
            }
            byte[] name = Encoding.UTF8.GetBytes(host);
            byte[] encoded = new byte[name.Length + 2];
            encoded[0] = 3;
            encoded[1] = (byte)name.Length;
            Array.Copy(name, 0, encoded, 2, name.Length);
            return encoded;
        }

        private static string ReplyText(int code, int index, string[] messages)
        {
            return code + (index > 0 && index < messages.Length ? ": " + messages[index] : ": unknown reply code");
        }

        private static byte[] Receive(Socket socket, int count)
        {
            byte[] data = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = socket.Receive(data, read, count - read, SocketFlags.None)) == 0)
                    throw new ServerException(118, "Connection closed before a response was received.");
            }
            return data;
        }

        private static string ReadLine(Socket socket)
        {
            StringBuilder line = new StringBuilder();
            for (byte[] next = Receive(socket, 1); next[0] != 10; next = Receive(socket, 1))
                line.Append((char)next[0]);
            return line.ToString().TrimEnd('\r');
        }
    }
}

#region Using Directives

using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Principal;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// Owns the SSH server: creates SshServerSession with this object as its listener, loads the
    /// host key from the settings, starts and stops listening, decides on each login
    /// (a Windows account logon, the security group and the connection limit) and hands each
    /// session channel's requests and data to its SshChannel2
    /// </summary>
    internal class SshDaemonController : IFileOperations, IFileTransfer
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        private SshServerSession session = null;
        private int connectionCount = 0;
        private Hashtable channels = Hashtable.Synchronized(new Hashtable());
        private Hashtable forwards = Hashtable.Synchronized(new Hashtable());

        public bool IsRunning()
        {
            return session != null && session.IsSecureMode();
        }

        public int GetPort()
        {
            return session != null ? session.GetLocalPort() : (int)AppSettings.ReadSetting("Port", 22);
        }

        public void Start()
        {
            if (IsRunning())
                return;
            Certificate hostKey = AppSettings.LoadSshStore();
            if (hostKey == null)
                throw new Exception("No host key is configured (SSHStoreType, SSHStore)");
            session = new SshServerSession(this, new object());
            session.SetLocalHost((string)AppSettings.ReadSetting("LocalHost", ""));
            session.SetLocalPort((int)AppSettings.ReadSetting("Port", 22));
            session.SetServerCertificate(hostKey);
            session.SetSecureMode(true);
            Logger.b("PowerShell Server listening on port {0}", session.GetLocalPort());
        }

        public void Stop()
        {
            if (!IsRunning())
                return;
            session.SetSecureMode(false);
            Logger.b("PowerShell Server stopped");
        }

        /// <summary>
        /// A client connects: accepted while the connection limit allows
        /// </summary>
        public void AuthAttempt(string address, int port, bool[] accept)
        {
            lock (this)
            {
                accept[0] = connectionCount < AppSettings.GetMaxConnections();
                if (accept[0])
                    connectionCount++;
            }
            Logger.c("Connection from {0}:{1} {2}", address, port, accept[0] ? "accepted" : "refused: connection limit reached");
        }

        /// <summary>
        /// User authentication request: the password (also typed as a keyboard-interactive
        /// answer) is checked as a Windows account logon and the account against the security group;
        /// a GSSAPI login brings the account's token. The "none" request gets the methods offered:
        /// gssapi-with-mic among them when GSSAPI is enabled (never in the free edition)
        /// </summary>
        public void PtyRequest(string connectionID, string userName, string service, string method, string data, bool[] accept, string[] reply)
        {
            if (method == "none" && AppSettings.IsGssapiAuthEnabled())
            {
                reply[0] += ",gssapi-with-mic";
            }
            if (method == "password" || method.StartsWith("keyboard-interactive-"))
            {
                accept[0] = Logon(userName, data);
            }
            else if (method == "gssapi-with-mic")
            {
                accept[0] = AppSettings.IsGssapiAuthEnabled() && InSecurityGroup(new IntPtr(Convert.ToInt64(data, 16)));
            }
            else if (method != "keyboard-interactive")
            {
                accept[0] = false;
            }
            if (method != "none")
                Logger.b("User {0} authentication with {1} {2} on connection {3}", userName, method, accept[0] ? "succeeded" : "failed", connectionID);
        }

        private static bool Logon(string userName, string password)
        {
            IntPtr token;
            if (!Logon(userName, password, LOGON32_LOGON_NETWORK, out token))
                return false;
            try
            {
                return InSecurityGroup(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// A Windows account logon of "user" or "domain\user" (the key-selection window's UserContext too)
        /// </summary>
        internal static bool Logon(string userName, string password, int logonType, out IntPtr token)
        {
            string domain = ".";
            string user = userName;
            int separator = userName.IndexOf('\\');
            if (separator >= 0)
            {
                domain = userName.Substring(0, separator);
                user = userName.Substring(separator + 1);
            }
            return LogonUser(user, domain, password, logonType, LOGON32_PROVIDER_DEFAULT, out token);
        }

        private static bool InSecurityGroup(IntPtr token)
        {
            string group = AppSettings.GetSecurityGroup();
            return string.IsNullOrEmpty(group) || new WindowsPrincipal(new WindowsIdentity(token)).IsInRole(group);
        }

        /// <summary>
        /// Service request: the clients ask for user authentication
        /// </summary>
        public void RequestReply(string channelID, string requestType, bool[] accept)
        {
            accept[0] = requestType == "ssh-userauth";
        }

        /// <summary>
        /// Channel-open request: session channels are served, and "direct-tcpip" (ssh -L) channels
        /// when EnableSSHTunnel is on; the data of those names the host and port to connect to and the
        /// originator's address and port
        /// </summary>
        public void ChannelData(string channelID, string channelType, byte[] data, bool[] accept)
        {
            if (channelType == "direct-tcpip")
            {
                accept[0] = AppSettings.IsSshTunnelEnabled();
                if (accept[0])
                {
                    ByteWriter open = new ByteWriter(data);
                    forwards[channelID] = new object[] { open.a(), open.b(), open.a(), open.b() };
                }
                Logger.c("Forwarding request on channel {0} {1}", channelID, accept[0] ? "accepted" : "refused: EnableSSHTunnel is off");
                return;
            }
            accept[0] = channelType == "session";
        }

        public void ChannelAdded(string channelID)
        {
            SshChannel2 channel = new SshChannel2(this, channelID, new ChannelContext());
            channels[channelID] = channel;
            object[] forward = (object[])forwards[channelID];
            if (forward == null)
                return;
            forwards.Remove(channelID);
            try
            {
                channel.StartForwarding((string)forward[0], (int)forward[1], (string)forward[2], (int)forward[3]);
            }
            catch (Exception ex)
            {
                Logger.a("Forwarding to {0}:{1} failed: {2}", forward[0], forward[1], ex.Message);
                Cancel(channelID);
            }
        }

        /// <summary>
        /// Channel request (the whole message): SshChannel2 decides on it
        /// </summary>
        public void ExtendedData(string channelID, string channelType, byte[] data, bool[] accept)
        {
            SshChannel2 channel = (SshChannel2)channels[channelID];
            if (channel == null)
                return;
            ByteWriter request = new ByteWriter(data);
            request.f();
            request.b();
            request.a();
            request.g();
            accept[0] = channel.HandleRequest(channelType, request);
        }

        /// <summary>
        /// An accepted request starts the shell, command or transfer now
        /// </summary>
        public void Signal(string channelID, string signal, byte[] data)
        {
            SshChannel2 channel = (SshChannel2)channels[channelID];
            if (channel != null && (signal == "exec" || signal == "shell" || signal == "ps-get-file" || signal == "ps-put-file"))
                channel.StartHandler();
        }

        public void ChannelMessage(string channelID, byte[] data)
        {
            SshChannel2 channel = (SshChannel2)channels[channelID];
            if (channel != null)
                channel.SendData(data);
        }

        public void ChannelClosed(string channelID)
        {
            SshChannel2 channel = (SshChannel2)channels[channelID];
            if (channel != null)
                channel.Finish();
        }

        public void ChannelRemoved(string channelID)
        {
            SshChannel2 channel = (SshChannel2)channels[channelID];
            channels.Remove(channelID);
            if (channel != null)
                channel.CloseHandler();
        }

        public void SendData(string channelID, byte[] data)
        {
            try
            {
                session.SendChannelData(channelID, data);
            }
            catch (ServerException)
            {
                // the channel is gone
            }
        }

        public void SendError(string channelID, byte[] data)
        {
            ByteWriter message = new ByteWriter();
            message.h(1);
            message.a(data);
            SendRequest(channelID, 95, message);
        }

        public void SendExitStatus(string channelID, int status)
        {
            ByteWriter message = new ByteWriter();
            message.b("exit-status");
            message.a(false);
            message.h(status);
            SendRequest(channelID, 98, message);
        }

        private void SendRequest(string channelID, int type, ByteWriter message)
        {
            try
            {
                session.SendConnectionData(channelID, type, message.e());
            }
            catch (ServerException)
            {
                // the channel is gone
            }
        }

        public void Close(string channelID)
        {
            try
            {
                session.CloseChannel(channelID);
            }
            catch (ServerException)
            {
                // the channel is gone
            }
            catch (NullReferenceException)
            {
                // the client closed the channel at the same time (SshChannel.SendClose drops its transport)
            }
        }

        public void Cancel(string channelID)
        {
            Close(channelID);
        }

        public void ChannelEvent(string channelID, string eventType)
        {
            Logger.c("{0}: {1}", channelID, eventType);
        }

        public void TunnelRequest(string connectionID, int code, string description)
        {
            Logger.c("Connection {0}: {1}", connectionID, description);
        }

        public void ConnectionClosed(string connectionID, int code, string description)
        {
            lock (this)
            {
                connectionCount--;
            }
            Logger.b("Connection {0} closed: {1}", connectionID, description);
        }
    }
}

/*
 * Represents one SSH channel of a connection and picks what runs on it. HandleRequest turns each
 * request name into a handler object kept in the handler field. Data, window changes, finish,
 * start and path resolution are then passed to whichever handler is current at that moment. If
 * creating or starting a handler throws, the channel is cancelled on the connection.
 */
using System;
namespace PowerShellServer.core
{
    using nsoftware.core;
    internal class SshChannel2
    {
        internal IFileTransfer connection = null;
        internal string channelId = null;
        internal ChannelContext channelContext = null;
        internal IChannelHandler handler = null;
        /// <summary>
        /// Terminal settings from the last pty-req. They keep their defaults until that request
        /// arrives.
        /// </summary>
        internal string terminalType = "";
        internal int columns = 0;
        internal int rows = 0;
        public SshChannel2(IFileTransfer session, string channel, ChannelContext replyQueue)
        {
            connection = session;
            channelId = channel;
            channelContext = replyQueue;
        }
        public bool IsChannel(string channelName)
        {
            return channelId == channelName;
        }
        /// <summary>
        /// True only when the current handler is a ShellChannel. This includes exec commands that
        /// are not scp, since ProcessExec also builds a ShellChannel for them.
        /// </summary>
        public bool HasShell()
        {
            return (handler as ShellChannel) != null;
        }
        public void CloseHandler()
        {
            // The field is cleared after ew, so a second call does nothing.
            if (handler != null)
            {
                handler.ew();
                handler = null;
            }
        }
        public void SendData(byte[] input)
        {
            if (handler != null)
            {
                handler.ex(input);
            }
        }
        /// <summary>
        /// Returns true for each recognised request name and false for unknown names or when
        /// processing throws (the error is logged). "env" is accepted but has no effect. "exec"
        /// still returns true when its setup fails, because ProcessExec catches its own exceptions
        /// and cancels the channel.
        /// </summary>
        public bool HandleRequest(string request, ByteWriter input)
        {
            try
            {
                switch (request)
                {
                    case "exec":
                        ProcessExec(input.a());
                        return true;
                    case "pty-req":
                        ProcessPtyRequest(input);
                        return true;
                    case "window-change":
                        ProcessWindowChange(input);
                        return true;
                    case "shell":
                        ProcessShell(input);
                        return true;
                    case "env":
                        return true;
                    case "ps-get-file":
                        handler = new FileTransferChannel(true);
                        handler.a(this);
                        return true;
                    case "ps-put-file":
                        handler = new FileTransferChannel(false);
                        handler.a(this);
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.a("Failed processing SSH Channel request '{0}' with error: {1}", request, ex);
                return false;
            }
        }
        public void Finish()
        {
            if (handler != null)
            {
                handler.ca();
            }
        }
        public void StartForwarding(string host, int hostPort, string cliHost, int cliPort)
        {
            handler = new ForwardChannel(host, hostPort, cliHost, cliPort);
            handler.a(this);
            handler.ev();
        }
        /// <summary>
        /// With no handler this does nothing. If ev throws, the channel is cancelled, and any error
        /// from Cancel itself is ignored.
        /// </summary>
        public void StartHandler()
        {
            try
            {
                if (handler != null)
                {
                    handler.ev();
                }
            }
            catch
            {
                try
                {
                    connection.Cancel(channelId);
                }
                catch
                {
                }
            }
        }
        public string ResolvePath(string path)
        {
            if (handler != null)
            {
                return handler.ez(path);
            }
            else return System.IO.Path.GetFullPath(path);
        }
        /// <summary>
        /// The reads must follow the request's field order: terminal type, columns, rows, then two
        /// more integers.
        /// </summary>
        private void ProcessPtyRequest(ByteWriter input)
        {
            this.terminalType = input.a();
            this.columns = input.b();
            this.rows = input.b();
            Logger.c("SSH Channel {0} requests pty-req from with tty {1}", channelId, this.terminalType);
            int w = input.b();
            int h = input.b();
        }
        private void ProcessWindowChange(ByteWriter input)
        {
            int w = input.b();
            int h = input.b();
            Logger.c("SSH Channel {0} requests terminal window size ({1},{2})", channelId, h, w);
            if (handler != null)
            {
                // The values are read as w then h but passed to ey as (h, w); keep this order
                // matched to ey's parameters.
                handler.ey(h, w);
            }
        }
        private void ProcessShell(ByteWriter input)
        {
            Logger.b("Shell access requested by channel {0}", channelId);
            handler = new ShellChannel();
            handler.a(this);
        }
        private void ProcessExec(string line)
        {
            try
            {
                // The scp branch needs both the setting and the exact prefix "scp " with its
                // trailing space. Any other line runs as a shell command.
                if (AppSettings.IsScpEnabled() && line.StartsWith("scp "))
                {
                    Logger.c("SSH Channel {0} requests {1}", channelId, line);
                    handler = new ScpChannel(line);
                }
                else
                {
                    Logger.c("SSH Channel {0} executes command {1}", channelId, line);
                    handler = new ShellChannel(line);
                }
                handler.a(this);
            }
            catch
            {
                try
                {
                    connection.Cancel(channelId);
                }
                catch
                {
                }
            }
        }
    }
}

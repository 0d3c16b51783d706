#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// The server controller as SshChannel2 and its handlers see it: sends on the session channel with the
    /// given id (SshServerSession's channel id). Sends on a channel that has closed are ignored.
    /// </summary>
    internal interface IFileTransfer
    {
        /// <summary>SSH_MSG_CHANNEL_DATA (94)</summary>
        void SendData(string channelId, byte[] data);

        /// <summary>SSH_MSG_CHANNEL_EXTENDED_DATA (95) of type 1 (stderr)</summary>
        void SendError(string channelId, byte[] data);

        /// <summary>SSH_MSG_CHANNEL_REQUEST (98) "exit-status", no reply wanted</summary>
        void SendExitStatus(string channelId, int status);

        /// <summary>EOF (96) and close (97): the handler is done</summary>
        void Close(string channelId);

        /// <summary>The channel's request could not be started: close the channel</summary>
        void Cancel(string channelId);
    }

    /// <summary>
    /// What the controller keeps with a channel; SshChannel2 holds it for the controller
    /// </summary>
    internal class ChannelContext
    {
    }

    /// <summary>
    /// The work behind a session channel's request
    /// </summary>
    internal interface IChannelHandler
    {
        /// <summary>Attaches the handler to its channel</summary>
        void a(SshChannel2 channel);

        /// <summary>Starts the work (the request was accepted)</summary>
        void ev();

        /// <summary>Data from the client</summary>
        void ex(byte[] data);

        /// <summary>The channel closed</summary>
        void ew();

        /// <summary>The client sent EOF</summary>
        void ca();

        /// <summary>The terminal's size changed</summary>
        void ey(int rows, int columns);

        /// <summary>The full path of a path given on the channel</summary>
        string ez(string path);
    }

    /// <summary>
    /// The data a client sends on a channel, read by the handler's thread as it comes
    /// </summary>
    internal class ChannelReader
    {
        private readonly Queue<byte> _data = new Queue<byte>();
        private bool _ended = false;

        public void Write(byte[] data)
        {
            lock (_data)
            {
                foreach (byte b in data)
                    _data.Enqueue(b);
                Monitor.PulseAll(_data);
            }
        }

        public void End()
        {
            lock (_data)
            {
                _ended = true;
                Monitor.PulseAll(_data);
            }
        }

        /// <summary>Waits for data: at least one byte, or 0 at the end</summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            lock (_data)
            {
                while (_data.Count == 0 && !_ended)
                    Monitor.Wait(_data);
                int n = 0;
                while (n < count && _data.Count > 0)
                    buffer[offset + n++] = _data.Dequeue();
                return n;
            }
        }

        public int ReadByte()
        {
            byte[] one = new byte[1];
            return Read(one, 0, 1) == 0 ? -1 : one[0];
        }

        public byte[] ReadExactly(int count)
        {
            byte[] data = new byte[count];
            for (int n = 0, read; n < count; n += read)
                if ((read = Read(data, n, count - n)) == 0)
                    throw new EndOfStreamException();
            return data;
        }
    }

    /// <summary>
    /// "exec" (one command line, then the exit status) and "shell" (banner, prompt, lines run until exit)
    /// on an SshShellHost
    /// </summary>
    internal class ShellChannel : IChannelHandler
    {
        private readonly string _command = null;
        private SshChannel2 _channel = null;
        private InputStream _io = null;
        private IServerSession _session = null;
        private IShellHost _shell = null;
        private bool _done = false;

        public ShellChannel()
        {
        }

        public ShellChannel(string command)
        {
            _command = command;
        }

        public void a(SshChannel2 channel)
        {
            _channel = channel;
            bool cmdlet = channel.terminalType == CmdletReply.TERMINAL_TYPE;
            _io = new InputStream(channel.connection, channel.channelId, channel.terminalType.Length > 0 && !cmdlet, cmdlet);
            SshShellHost host = new SshShellHost();
            host.Send(_io);
            _session = host;
            _shell = host;
            if (channel.columns > 0)
                _shell.SetWindowSize(channel.columns, channel.rows);
        }

        public void ev()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        private void Run()
        {
            try
            {
                if (_command != null)
                {
                    _shell.ExecuteCommand(_command);
                }
                else
                {
                    // the cmdlet client gets no banner
                    if (!_io.IsCmdlet)
                        _session.Connect();
                    _session.Reset();
                }
                _channel.connection.SendExitStatus(_channel.channelId, _session.GetExitCode());
            }
            catch (Exception ex)
            {
                Logger.a("SSH Channel {0} failed: {1}", _channel.channelId, ex);
            }
            finally
            {
                lock (this)
                {
                    _done = true;
                    _session.Dispose();
                }
                _channel.connection.Close(_channel.channelId);
            }
        }

        public void ex(byte[] data)
        {
            _io.Feed(data);
        }

        public void ca()
        {
            _io.End();
        }

        public void ew()
        {
            lock (this)
            {
                if (!_done)
                    _session.Start();
            }
            _io.End();
        }

        public void ey(int rows, int columns)
        {
            _shell.SetWindowSize(columns, rows);
        }

        public string ez(string path)
        {
            return Path.GetFullPath(path);
        }
    }

    /// <summary>
    /// A handler that works on its own thread over what the client sends on the channel
    /// </summary>
    internal abstract class ChannelStreamHandler : IChannelHandler
    {
        protected readonly ChannelReader _input = new ChannelReader();
        protected SshChannel2 _channel = null;

        public void a(SshChannel2 channel)
        {
            _channel = channel;
        }

        public void ev()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        protected abstract void Run();

        public void ex(byte[] data)
        {
            _input.Write(data);
        }

        public void ca()
        {
            _input.End();
        }

        public void ew()
        {
            _input.End();
        }

        public void ey(int rows, int columns)
        {
        }

        public string ez(string path)
        {
            return Path.GetFullPath(path);
        }
    }

    /// <summary>
    /// The server side of SCP: "scp -t PATH" receives the files the client sends, "scp -f PATH" sends
    /// them; -r for directories
    /// </summary>
    internal class ScpChannel : ChannelStreamHandler
    {
        private readonly bool _sink = false;
        private readonly bool _recursive = false;
        private readonly string _path;

        public ScpChannel(string line)
        {
            string[] words = line.Split(' ');
            int i = 1;
            for (; i < words.Length && words[i].StartsWith("-"); i++)
            {
                if (words[i] == "--")
                {
                    i++;
                    break;
                }
                _sink |= words[i].IndexOf('t') > 0;
                _recursive |= words[i].IndexOf('r') > 0;
            }
            _path = string.Join(" ", words, i, words.Length - i).Trim('\'', '"');
        }

        protected override void Run()
        {
            int status = 0;
            try
            {
                if (_sink)
                    Receive();
                else if (_input.ReadByte() == 0)
                    Send(_path);
            }
            catch (Exception ex)
            {
                status = 1;
                Write("\x01scp: " + ex.Message + "\n");
            }
            _channel.connection.SendExitStatus(_channel.channelId, status);
            _channel.connection.Close(_channel.channelId);
        }

        // Lines "C<mode> <size> <name>" (a file, its data and a 0 follow), "D<mode> 0 <name>" (a directory,
        // up to "E"), "T..." (times); each answered with a 0
        private void Receive()
        {
            Stack<string> parents = new Stack<string>();
            string dir = _path;
            string line;
            Write("\0");
            while ((line = ReadLine()) != null)
            {
                if (line[0] == 'E')
                {
                    dir = parents.Pop();
                }
                else if (line[0] == 'C' || line[0] == 'D')
                {
                    string[] fields = line.Split(new char[] { ' ' }, 3);
                    string target = Directory.Exists(dir) ? Path.Combine(dir, fields[2]) : dir;
                    if (line[0] == 'D')
                    {
                        Directory.CreateDirectory(target);
                        parents.Push(dir);
                        dir = target;
                    }
                    else
                    {
                        Write("\0");
                        using (FileStream file = File.Create(target))
                        {
                            byte[] buffer = new byte[16384];
                            for (long left = long.Parse(fields[1]); left > 0; )
                            {
                                int n = _input.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                                if (n == 0)
                                    throw new EndOfStreamException();
                                file.Write(buffer, 0, n);
                                left -= n;
                            }
                        }
                        _input.ReadByte();
                    }
                }
                else if (line[0] != 'T')
                {
                    throw new IOException(line.Substring(1));
                }
                Write("\0");
            }
        }

        private void Send(string path)
        {
            string name = Path.GetFileName(path.TrimEnd('/', '\\'));
            if (Directory.Exists(path))
            {
                if (!_recursive)
                    throw new IOException(path + ": not a regular file");
                Expect("D0755 0 " + name + "\n");
                foreach (string entry in Directory.GetFileSystemEntries(path))
                    Send(entry);
                Expect("E\n");
                return;
            }
            using (FileStream file = File.OpenRead(path))
            {
                Expect("C0644 " + file.Length + " " + name + "\n");
                byte[] buffer = new byte[16384];
                int n;
                while ((n = file.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] block = new byte[n];
                    Array.Copy(buffer, block, n);
                    _channel.connection.SendData(_channel.channelId, block);
                }
            }
            Expect("\0");
        }

        // Sends and waits for the client's 0
        private void Expect(string text)
        {
            Write(text);
            int answer = _input.ReadByte();
            if (answer != 0)
                throw new IOException(answer < 0 ? "the client ended the transfer" : ReadLine());
        }

        private string ReadLine()
        {
            List<byte> line = new List<byte>();
            int b;
            while ((b = _input.ReadByte()) >= 0 && b != '\n')
                line.Add((byte)b);
            return b < 0 && line.Count == 0 ? null : Encoding.UTF8.GetString(line.ToArray());
        }

        private void Write(string text)
        {
            _channel.connection.SendData(_channel.channelId, Encoding.UTF8.GetBytes(text));
        }
    }

    /// <summary>
    /// The server side of ps-get-file (the server sends a file) and ps-put-file (the client sends one):
    /// the client's first data is [byte 0][string path][int64 offset]; the answer [byte 0], or [byte 99]
    /// [string message] on failure; then the file's bytes from the offset on, up to the end of the channel
    /// </summary>
    internal class FileTransferChannel : ChannelStreamHandler
    {
        private const byte FAILED = 99;
        private readonly bool _get;

        public FileTransferChannel(bool get)
        {
            _get = get;
        }

        protected override void Run()
        {
            try
            {
                ByteWriter head = new ByteWriter(_input.ReadExactly(5));
                head.f();
                string path = Encoding.UTF8.GetString(_input.ReadExactly(head.b()));
                long offset = new ByteWriter(_input.ReadExactly(8)).ReadLong();
                ByteWriter answer = new ByteWriter();
                FileStream file;
                try
                {
                    file = _get ? File.OpenRead(path) : new FileStream(path, offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write);
                    file.Seek(offset, SeekOrigin.Begin);
                    answer.a((byte)0);
                }
                catch (Exception ex)
                {
                    answer.a(FAILED);
                    answer.b(ex.Message);
                    _channel.connection.SendData(_channel.channelId, answer.e());
                    return;
                }
                _channel.connection.SendData(_channel.channelId, answer.e());
                using (file)
                {
                    byte[] buffer = new byte[16384];
                    int n;
                    while ((n = _get ? file.Read(buffer, 0, buffer.Length) : _input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (_get)
                        {
                            byte[] block = new byte[n];
                            Array.Copy(buffer, block, n);
                            _channel.connection.SendData(_channel.channelId, block);
                        }
                        else
                        {
                            file.Write(buffer, 0, n);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.a("SSH Channel {0}: file transfer failed: {1}", _channel.channelId, ex.Message);
            }
            finally
            {
                _channel.connection.Close(_channel.channelId);
            }
        }
    }

    /// <summary>
    /// A forwarded TCP connection: a connection to host:port whose data is relayed over the channel
    /// </summary>
    internal class ForwardChannel : IChannelHandler
    {
        private readonly string _host;
        private readonly int _port;
        private TcpClient _client = null;
        private SshChannel2 _channel = null;

        public ForwardChannel(string host, int hostPort, string originHost, int originPort)
        {
            _host = host;
            _port = hostPort;
        }

        public void a(SshChannel2 channel)
        {
            _channel = channel;
        }

        /// <summary>Connects to host:port, through the Firewall* settings' firewall when one is set</summary>
        public void ev()
        {
            FirewallSettings firewall = AppSettings.LoadFirewallSettings();
            if (firewall == null)
                _client = new TcpClient(_host, _port);
            else
            {
                _client = new TcpClient(firewall.Host, firewall.Port);
                firewall.Negotiate(_client.Client, _host, _port);
            }
            new Thread(Relay) { IsBackground = true }.Start();
        }

        private void Relay()
        {
            byte[] buffer = new byte[16384];
            int n;
            try
            {
                while ((n = _client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] block = new byte[n];
                    Array.Copy(buffer, block, n);
                    _channel.connection.SendData(_channel.channelId, block);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            _channel.connection.Close(_channel.channelId);
        }

        public void ex(byte[] data)
        {
            _client.GetStream().Write(data, 0, data.Length);
        }

        public void ca()
        {
            _client.Client.Shutdown(SocketShutdown.Send);
        }

        public void ew()
        {
            _client.Close();
        }

        public void ey(int rows, int columns)
        {
        }

        public string ez(string path)
        {
            return Path.GetFullPath(path);
        }
    }
}

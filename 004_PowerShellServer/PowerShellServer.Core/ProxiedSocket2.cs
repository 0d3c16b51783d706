using System;
using System.Net.Sockets;
using System.Threading;

namespace PowerShellServer.core
{
	/// <summary>
	/// TCP connection component under SshTransport (role of 003 TlsConnection, without the
	/// TLS part): opens or adopts a socket through a SocketConnection, directly or through a
	/// firewall, sends raw bytes and text lines, reads the version line, and raises the data,
	/// connected and disconnected events to subclasses.
	/// </summary>
	internal class ProxiedSocket2 : ServerSession, IUploader
	{
		/// <summary>The SocketConnection that hands its events back to this component.</summary>
		private class Link : SocketConnection
		{
			private ProxiedSocket2 owner;

			internal Link(ProxiedSocket2 owner, Socket socket, object syncRoot) : base(owner, socket, syncRoot)
			{
				this.owner = owner;
			}

			public override void OnClosed(ServerException exception)
			{
				if (exception == null)
					owner.FireStatus(0, "OK");
				else
					owner.FireStatus(exception.ErrorCode(), exception.GetMessageText());
			}

			public override void OnConnectError(ServerException exception)
			{
				if (exception == null)
					owner.FireDisconnect(0, "OK");
				else
					owner.FireDisconnect(exception.ErrorCode(), exception.GetMessageText());
			}

			public override void OnSocketConnected(Socket socket)
			{
				if (owner.firewall != null && owner.firewall.Type != 0)
					owner.firewall.Negotiate(socket, owner.remoteHost, owner.remotePort);
			}

			public override void OnReceive(byte[] data, bool endOfLine)
			{
				owner.OnReceived(data, endOfLine);
			}

			public override void OnErrorOccurred(ServerException exception)
			{
				owner.RaiseError(exception);
			}
		}

		protected internal SocketConnection Transport = null;

		private string remoteHost = "";

		private int remotePort = 0;

		private bool acceptData = true;

		private bool singleLineMode = false;

		private byte[] lineTerminator = ConnectionBase.EmptyBytes;

		private bool tcpNoDelay = false;

		private byte[] lineBuffer = null;

		private string lastLine = null;

		private FirewallSettings firewall = null;

		internal ProxiedSocket2(object sink, Socket socket, object syncRoot) : base(syncRoot)
		{
			sinkAttached = sink != null;
			Transport = new Link(this, socket, syncRoot);
			if (socket != null)
			{
				remoteHost = PlatformUtil.GetRemoteAddress(socket);
				remotePort = PlatformUtil.GetRemotePort(socket);
			}
		}

		public string GetRemoteHost()
		{
			return Transport.IsConnected() ? Transport.GetRemoteHost() : remoteHost;
		}

		public void SetRemoteHost(string value)
		{
			remoteHost = value;
		}

		public int GetRemotePort()
		{
			return Transport.IsConnected() ? Transport.GetRemotePort() : remotePort;
		}

		public void SetRemotePort(int value)
		{
			remotePort = value;
		}

		public string GetLocalHost()
		{
			return Transport.GetLocalHost();
		}

		/// <summary>The local address to bind to before connecting (LocalHost).</summary>
		public void SetLocalHost(string value)
		{
			Transport.SetLocalHost(value);
		}

		/// <summary>The firewall (proxy) to connect through: a FirewallSettings, or null to connect directly.</summary>
		public void SetFirewall(object settings)
		{
			firewall = (FirewallSettings)settings;
		}

		public bool IsConnected()
		{
			return Transport.IsConnected();
		}

		/// <summary>Chunk size of the data events.</summary>
		public void SetBufferSize(int size)
		{
			Transport.SetReceiveChunkSize(size);
		}

		/// <summary>Whether received data is passed on (AcceptData).</summary>
		public void SetKeepOpen(bool value)
		{
			lock (SyncRoot)
			{
				acceptData = value;
				if (Transport.IsConnected())
					Transport.SetAutoReceive(value);
			}
		}

		public void SetTcpNoDelay(bool value)
		{
			tcpNoDelay = value;
			if (Transport.IsConnected())
				Transport.GetSocket().NoDelay = value;
		}

		/// <summary>The line terminator of the data events.</summary>
		public void SetSendBuffer(byte[] value)
		{
			lock (SyncRoot)
			{
				lineTerminator = value;
				if (Transport.IsConnected())
					Transport.SetReceiveFilterPattern(value);
			}
		}

		/// <summary>Whether data events are cut at each line end.</summary>
		public void SetSingleLineMode(bool value)
		{
			lock (SyncRoot)
			{
				singleLineMode = value;
				if (Transport.IsConnected())
					Transport.BoolToText(value);
			}
		}

		public bool GetSingleLineMode()
		{
			return singleLineMode;
		}

		/// <summary>Connects (or adopts the accepted socket) or disconnects.</summary>
		public void SetOpen(bool value)
		{
			ConnectInternal(value, true);
		}

		internal void ConnectInternal(bool connect, bool wait)
		{
			lock (SyncRoot)
			{
				if (!connect)
				{
					Transport.Disconnect(false, false);
					return;
				}
				ResetTimeout();
				Transport.ConfigureReceive(lineTerminator, Transport.GetReceiveChunkSize(), acceptData);
				Transport.BoolToText(singleLineMode);
				bool proxied = firewall != null && firewall.Type != 0;
				Transport.StringToText(proxied ? firewall.Host : remoteHost);
				Transport.SetRemotePort(proxied ? firewall.Port : remotePort);
				Transport.Disconnect(true, wait);
				if (Transport.IsConnected())
					Transport.GetSocket().NoDelay = tcpNoDelay;
			}
		}

		public void WriteRawCount(byte[] data, int offset, int length, int priority)
		{
			Transport.SendInternal(data, offset, length, priority, true);
		}

		public void SendTextLine(string text)
		{
			byte[] data = System.Text.Encoding.UTF8.GetBytes(text + ConnectionBase.NewLine);
			WriteRawCount(data, 0, data.Length, 1);
		}

		/// <summary>"Connection closed" code of a BufferedConnection that loses its connection.</summary>
		public const int ErrorGeneralFailure = SocketConnection.ErrorConnectionDropped;

		/// <summary>Whether an event sink was handed to the constructor.</summary>
		protected internal bool sinkAttached = false;

		/// <summary>The connect mode that ComputeConnectMode chooses.</summary>
		protected internal int connectMode = 0;

		protected internal int sslNegotiationState = 0;

		/// <summary>The configured connect mode: 3, no TLS (this component does not speak it).</summary>
		public int GetConnectTimeout()
		{
			return 3;
		}

		/// <summary>Whether a caller's stream is closed once a transfer ends.</summary>
		public bool GetCloseStreamAfterTransfer()
		{
			return true;
		}

		/// <summary>Chunk size of stream uploads.</summary>
		public int GetOutBufferSize()
		{
			return 2048;
		}

		/// <summary>The line terminator of the data events.</summary>
		public byte[] GetSendBuffer()
		{
			return lineTerminator;
		}

		/// <summary>Sends what is left in a stream.</summary>
		public void SendStream(SourceStream stream)
		{
			byte[] chunk = new byte[GetOutBufferSize()];
			int count;
			while ((count = stream.Read(chunk, 0, chunk.Length)) != -1)
			{
				WriteRawCount(chunk, 0, count, 1);
			}
		}

		/// <summary>Drops the connection (a secure channel that aborts).</summary>
		public void Disconnect()
		{
			ConnectInternal(false, true);
		}

		/// <summary>End of a secure channel's handshake: a failed one is kept as the error and drops the connection.</summary>
		public virtual void OnSslNegotiated(ServerException error)
		{
			if (error != null)
			{
				SetError(error);
				Disconnect();
			}
		}

		/// <summary>Whether the connection is held (ClientConnection keeps the flag).</summary>
		public virtual void SetCursorVisible(bool value)
		{
		}

		public virtual bool GetCursorVisible()
		{
			return false;
		}

		/// <summary>Connected event.</summary>
		public virtual void ByteArrayHelper()
		{
		}

		/// <summary>Certificate event: the peer's certificate, subject, issuer, status; accept[0] is the answer.</summary>
		public virtual void ValidateCertificateCore(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
		}

		/// <summary>Text event.</summary>
		public virtual void SendText(string text)
		{
		}

		/// <summary>Sent-bytes event: count and the bytes.</summary>
		public virtual void FireRaw(int count, byte[] data)
		{
		}

		/// <summary>Chooses the connect mode before connecting.</summary>
		internal virtual void ComputeConnectMode()
		{
		}

		/// <summary>Receives the next line (single-line mode) and stops accepting data after it.</summary>
		public string ReadResponseLine()
		{
			lock (SyncRoot)
			{
				lastLine = null;
				lineBuffer = ConnectionBase.EmptyBytes;
				SetKeepOpen(true);
				while (lastLine == null)
				{
					if (!Transport.IsConnected())
						throw new ServerException(1117, "Action impossible while not connected.");
					WaitForTimeout();
				}
				return lastLine;
			}
		}

		private void OnReceived(byte[] data, bool endOfLine)
		{
			if (lineBuffer != null)
			{
				byte[] joined = new byte[lineBuffer.Length + data.Length];
				Array.Copy(lineBuffer, 0, joined, 0, lineBuffer.Length);
				Array.Copy(data, 0, joined, lineBuffer.Length, data.Length);
				lineBuffer = joined;
				if (endOfLine)
				{
					lastLine = System.Text.Encoding.UTF8.GetString(lineBuffer);
					lineBuffer = null;
					SetKeepOpen(false);
					PlatformUtil.NotifyAllWaiters(SyncRoot);
				}
			}
			FireData(data, endOfLine);
		}

		public virtual void FireData(byte[] data, bool endOfLine)
		{
		}

		public virtual void FireStatus(int code, string description)
		{
		}

		public virtual void FireDisconnect(int code, string description)
		{
		}

		public virtual void FireLog(string message, int level, string logType, string extra)
		{
		}

		/// <summary>Hands the component's events to another listener object.</summary>
		public virtual void AttachListener(object listener)
		{
		}

		/// <summary>The service principal name of a Kerberos login (none set: derived from the host).</summary>
		public string GetKerberosSpn()
		{
			return ConnectionBase.EmptyText;
		}
	}
}

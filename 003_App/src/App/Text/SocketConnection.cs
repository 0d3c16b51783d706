using System.Net.Sockets;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The client library's socket (under TlsConnection): 004's SocketConnection, with its settings and calls under the
	/// names 003 uses, the socket options 004 leaves out (linger time, TTL, reuse address, no delay, broadcast, don't
	/// route), and the TLS engine (ISocketHandler) as its filter.
	/// </summary>
	internal partial class SocketConnection : PowerShellServer.core.SocketConnection, ISocketSink
	{
		private ISocketHandler handler;
		private int lingerTime;
		private int ttl = 128;
		private bool reuseAddress;
		private bool noDelay;
		private bool broadcast;
		private bool dontRoute;

		internal SocketConnection(PowerShellServer.core.ServerSession session, Socket socket, object syncRoot) : base(session, socket, syncRoot)
		{
		}

		/// <summary>The TLS engine to run the connection through.</summary>
		internal void AttachHandler(ISocketHandler value)
		{
			handler = value;
			StartFilter(value as ISecureChannel ?? new HandlerChannel(value));
		}

		internal ISocketHandler GetText()
		{
			return handler;
		}

		/// <summary>Closes the connection when the filter stops (set before XC).</summary>
		internal bool ux
		{
			get { return IsCloseOnComplete(); }
			set { SetCloseOnComplete(value); }
		}

		internal void XC()
		{
			StopFilter();
		}

		internal bool XF()
		{
			return IsConnected();
		}

		internal void XF(bool value)
		{
			SetBlocking(value);
		}

		internal bool XL()
		{
			return GetBlocking();
		}

		internal void w(bool connect, bool wait)
		{
			Disconnect(connect, wait);
		}

		/// <summary>Delivers the data that waits, on the thread that waits for the connection.</summary>
		internal void Disconnect()
		{
			PumpWithoutBlocking();
		}

		internal object GetFlags()
		{
			return GetSocket();
		}

		internal void Send(byte[] data)
		{
			SendAll(data);
		}

		internal void QueueSend(byte[] data, int offset, int count)
		{
			Send(data, offset, count);
		}

		internal void Transmit(byte[] data, int offset, int count, int priority)
		{
			SendWithPriority(data, offset, count, priority);
		}

		internal void SetText(string host)
		{
			StringToText(host);
		}

		internal void SetPort(int port)
		{
			SetRemotePort(port);
		}

		internal void SetLocalHostName(string host)
		{
			SetLocalHost(host);
		}

		internal string GetLocalAddress()
		{
			return GetLocalHost();
		}

		internal void JE(int port)
		{
			SetLocalPort(port);
		}

		internal int Jz()
		{
			return GetLocalPort();
		}

		internal void Jz(int value)
		{
			SetKeepAliveInterval(value);
		}

		internal int Xr()
		{
			return GetKeepAliveInterval();
		}

		internal void Js(int value)
		{
			SetKeepAliveTime(value);
		}

		internal int Xa()
		{
			return GetKeepAliveTime();
		}

		internal void Jm(bool value)
		{
			SetKeepAlive(value);
		}

		internal bool IsKeepAliveEnabled()
		{
			return GetKeepAlive();
		}

		internal void JH(bool value)
		{
			SetLinger(value);
		}

		internal bool Js()
		{
			return GetLinger();
		}

		internal void JI(int size)
		{
			SetReceiveChunkSize(size);
		}

		internal void Jg(byte[] terminator)
		{
			SetReceiveFilterPattern(terminator);
		}

		/// <summary>Whether received data is delivered line by line (SingleLineMode).</summary>
		internal void JK(bool value)
		{
			BoolToText(value);
		}

		/// <summary>Whether received data is delivered at all.</summary>
		internal void XJ(bool value)
		{
			SetAutoReceive(value);
		}

		internal void JY(long value)
		{
			SetMaxBytesPerSecond(value);
		}

		internal long ThrowPending()
		{
			return GetMaxBytesPerSecond();
		}

		internal void SetPreferIPv6(bool value)
		{
			SetUseIPv6(value);
		}

		internal bool IsPreferIPv6()
		{
			return GetUseIPv6();
		}

		/// <summary>OOBInline</summary>
		internal bool N
		{
			get { return GetOutOfBandInlineOption(); }
			set { SetOutOfBandInlineOption(value); }
		}

		/// <summary>LingerTime: the seconds a close waits for unsent data (when Linger is on).</summary>
		internal void JN(int value)
		{
			lingerTime = value;
			SetOption(SocketOptionName.Linger, new LingerOption(GetLinger(), value));
		}

		/// <summary>LingerTime</summary>
		internal new int GetReceiveBufferSize()
		{
			return lingerTime;
		}

		/// <summary>TTL</summary>
		internal void Jv(int value)
		{
			ttl = value;
			SetOption(SocketOptionName.IpTimeToLive, value);
		}

		/// <summary>TTL</summary>
		internal new int GetSendBufferSize()
		{
			return ttl;
		}

		/// <summary>ReuseAddress</summary>
		internal void XQ(bool value)
		{
			reuseAddress = value;
			SetOption(SocketOptionName.ReuseAddress, value ? 1 : 0);
		}

		internal bool Xo()
		{
			return reuseAddress;
		}

		/// <summary>TcpNoDelay</summary>
		internal void JL(bool value)
		{
			noDelay = value;
			if (GetSocket() != null)
			{
				GetSocket().NoDelay = value;
			}
		}

		internal bool Jm()
		{
			return noDelay;
		}

		/// <summary>Broadcast</summary>
		internal void XX(bool value)
		{
			broadcast = value;
			SetOption(SocketOptionName.Broadcast, value ? 1 : 0);
		}

		internal bool XY()
		{
			return broadcast;
		}

		/// <summary>DontRoute</summary>
		internal void Xd(bool value)
		{
			dontRoute = value;
			SetOption(SocketOptionName.DontRoute, value ? 1 : 0);
		}

		internal bool XH()
		{
			return dontRoute;
		}

		private void SetOption(SocketOptionName name, object value)
		{
			Socket socket = GetSocket();
			if (socket == null)
			{
				return;
			}
			SocketOptionLevel level = name == SocketOptionName.IpTimeToLive ? (socket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP) : SocketOptionLevel.Socket;
			try
			{
				socket.SetSocketOption(level, name, value);
			}
			catch (SocketException ex)
			{
				throw new CodecException(ex);
			}
		}

		void ISocketSink.Send(byte[] data, int offset, int length, int priority, int reportedCount)
		{
			SendCounted(data, offset, length, priority, reportedCount);
		}

		void ISocketSink.ReportError(CodecException error)
		{
			OnAbort(error);
		}

		void ISocketSink.DeliverData(byte[] data)
		{
			NotifySent(data);
		}

		void ISocketSink.Release(bool closeConnection)
		{
			FinishFilter(closeConnection);
		}

		int ISocketSink.Read(byte[] data, int offset, int length)
		{
			return Append(data, offset, length);
		}

		void ISocketSink.ProcessEvents()
		{
			Tick();
		}

		void ISocketSink.HandshakeCompleted()
		{
			OnIdle();
		}

		/// <summary>The managed TLS engine (SshSession) as the socket's filter.</summary>
		private class HandlerChannel : ISecureChannel
		{
			private ISocketHandler handler;

			internal HandlerChannel(ISocketHandler handler)
			{
				this.handler = handler;
			}

			public void Connect(ISocketChannel channel)
			{
				handler.AttachTransport((ISocketSink)channel);
			}

			public bool HasBufferedData()
			{
				return handler.HasOutputBuffer();
			}

			public int ReadDecrypted(byte[] buffer, int offset, int count)
			{
				return handler.ReadBuffered(buffer, offset, count);
			}

			public void ReceiveEncrypted(byte[] buffer, int offset, int count)
			{
				handler.SendData(buffer, offset, count);
			}

			public void SendData(byte[] buffer, int offset, int count, int priority)
			{
				handler.WriteWithRetry(buffer, offset, count, priority);
			}

			public void TryShutdown()
			{
				handler.Disconnect();
			}
		}
	}
}

using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PowerShellServer.core
{
	/// <summary>
	/// TCP daemon base of SshServerSession: listens on the local host and port, accepts each
	/// client, asks the subclass for its connection object (CreateConnection), keeps it under a
	/// connection id and starts it on its own thread (ReleaseConnection). Raises the connection
	/// request (NotifyAuthAttempt), connected (NotifyTunnelRequest) and disconnected
	/// (OnConnectionClosed) events.
	/// </summary>
	internal class SshSessionBase : ServerSession
	{
		private Socket listener = null;

		private string localHost = "";

		private int localPort = 0;

		private int defaultTimeout = 60;

		private int lastConnectionId = 0;

		private Hashtable connections = new Hashtable();

		internal SshSessionBase(object eventListener, object syncRoot) : base(syncRoot)
		{
		}

		public void SetLocalHost(string value)
		{
			localHost = value == null ? "" : value;
		}

		public void SetLocalPort(int value)
		{
			localPort = value;
		}

		/// <summary>The port listened on (the bound one while listening).</summary>
		public int GetLocalPort()
		{
			Socket socket = listener;
			return socket != null ? PlatformUtil.GetLocalPort(socket) : localPort;
		}

		public virtual void SetDefaultTimeout(int value)
		{
			defaultTimeout = value;
		}

		/// <summary>The default timeout under its obfuscated name (ResilientTarget sets it to 0).</summary>
		internal void n(int value)
		{
			SetDefaultTimeout(value);
		}

		public bool IsSecureMode()
		{
			return listener != null;
		}

		/// <summary>Starts (true) or stops (false) listening.</summary>
		public virtual void SetSecureMode(bool value)
		{
			lock (SyncRoot)
			{
				if (value == (listener != null))
					return;
				if (!value)
				{
					listener.Close();
					listener = null;
					return;
				}
				IPAddress address = localHost.Length > 0 ? IPAddress.Parse(localHost) : IPAddress.Any;
				Socket socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				try
				{
					socket.Bind(new IPEndPoint(address, localPort));
					socket.Listen(100);
				}
				catch (SocketException ex)
				{
					socket.Close();
					throw new ServerException(ex, SocketConnection.ErrorBindFailed, "Could not listen on port " + localPort + ": " + ex.Message);
				}
				listener = socket;
				Thread thread = new Thread(AcceptLoop);
				thread.IsBackground = true;
				thread.Start(socket);
			}
		}

		private void AcceptLoop(object state)
		{
			Socket socket = (Socket)state;
			while (true)
			{
				Socket client;
				try
				{
					client = socket.Accept();
				}
				catch (Exception)
				{
					return;
				}
				bool[] accept = new bool[] { true };
				try
				{
					NotifyAuthAttempt(PlatformUtil.GetRemoteAddress(client), PlatformUtil.GetRemotePort(client), accept);
				}
				catch (SocketException)
				{
					// the client went away before it was accepted
					accept[0] = false;
				}
				if (!accept[0])
				{
					client.Close();
					continue;
				}
				string id = "" + Interlocked.Increment(ref lastConnectionId);
				ProxiedSocket2 connection = CreateConnection(client, id);
				connection.SetElapsed(defaultTimeout);
				lock (connections.SyncRoot)
				{
					connections[id] = connection;
				}
				Thread worker = new Thread(ReleaseConnection);
				worker.IsBackground = true;
				worker.Start(connection);
			}
		}

		public ProxiedSocket2 GetConnection(string connectionID)
		{
			lock (connections.SyncRoot)
			{
				return (ProxiedSocket2)connections[connectionID];
			}
		}

		/// <summary>Configuration settings of the daemon; the base knows the session ones.</summary>
		protected internal virtual string HandleRequest(AuthOptions entry)
		{
			return base.GetConfigProperty(entry);
		}

		protected internal override string GetConfigProperty(AuthOptions entry)
		{
			return HandleRequest(entry);
		}

		protected internal virtual ProxiedSocket2 CreateConnection(Socket socket, string connectionID)
		{
			return new ProxiedSocket2(this, socket, new object());
		}

		/// <summary>Runs a new connection (on its own thread).</summary>
		protected internal virtual void ReleaseConnection(object connection)
		{
		}

		protected internal virtual void NotifyAuthAttempt(string address, int port, bool[] accept)
		{
		}

		protected internal virtual void NotifyTunnelRequest(string connectionID, int code, string description)
		{
		}

		protected internal virtual void OnConnectionClosed(string connectionID, int code, string description)
		{
		}

		/// <summary>Connected event of a ClientConnection.</summary>
		internal void OnClientStatus(string connectionID, int code, string description)
		{
			a(connectionID, code, description);
		}

		/// <summary>Disconnected event of a ClientConnection.</summary>
		internal void OnClientDisconnect(string connectionID, int code, string description)
		{
			b(connectionID, code, description);
		}

		/// <summary>Ready-to-send event of a ClientConnection.</summary>
		protected internal virtual void OnClientReady(string connectionID)
		{
		}

		/// <summary>Data event of a ClientConnection.</summary>
		protected internal virtual void OnClientData(string connectionID, byte[] data, bool endOfLine)
		{
		}

		/// <summary>Error event of a ClientConnection.</summary>
		protected internal virtual void OnClientReport(string connectionID, int code, string description)
		{
		}

		/// <summary>Certificate event of a ClientConnection; accept[0] is the answer.</summary>
		protected internal virtual void OnClientCertificate(string connectionID, byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
		}

		/// <summary>Text event of a ClientConnection.</summary>
		protected internal virtual void OnClientText(string connectionID, string text)
		{
		}

		/// <summary>Connected event of a connection.</summary>
		internal void a(object connectionID, int code, string description)
		{
			NotifyTunnelRequest((string)connectionID, code, description);
		}

		/// <summary>Disconnected event of a connection.</summary>
		internal void b(object connectionID, int code, string description)
		{
			try
			{
				OnConnectionClosed((string)connectionID, code, description);
			}
			finally
			{
				lock (connections.SyncRoot)
				{
					connections.Remove(connectionID);
				}
			}
		}
	}
}

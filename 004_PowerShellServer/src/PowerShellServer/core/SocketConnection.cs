using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PowerShellServer.core
{
	internal class SocketConnection : ConnectionBase, ISocketChannel
	{
		private class SendState
		{
			public object Target = null;

			public bool ReportFailures = false;

			public SendState(object target, bool reportFailures)
			{
				Target = target;
				ReportFailures = reportFailures;
			}
		}

		public const int ErrorRemotePortInUse = 100;

		public const int ErrorRemoteHostInUse = 101;

		public const int ErrorInvalidRemoteHost = 102;

		public const int ErrorAlreadyConnected = 104;

		public const int ErrorLocalPortInUse = 106;

		public const int ErrorWouldBlock = 135;

		public const int ErrorAddressesInUse = 5001;

		public const int ErrorBindFailed = 5002;

		internal const int PollIntervalMs = 1000;

		public const int ErrorAlreadyConnecting = 1105;

		public const int ErrorNotConnected = 1117;

		public const int ErrorLocalHostInUse = 1119;

		public const int ErrorConnectionDropped = 1120;

		public const int DefaultTimeoutSeconds = 15;

		public const long RateWindowMs = 60000L;

		private int connectMode;

		internal bool IsPassive;

		protected internal Socket ActiveSocket = null;

		private Socket pendingSocket = null;

		private object remoteResolveToken = null;

		private IPAddress remoteAddress = null;

		private string remoteHost = "";

		private int remotePort = 0;

		private object localResolveToken = null;

		private IPAddress localAddress = null;

		private bool useIPv6 = false;

		private string localHost = "";

		private int localPort = 0;

		private bool exclusiveLocalPort = false;

		private int receiveBufferSize = 65536;

		private int sendBufferSize = 65536;

		private bool outOfBandInline = false;

		private bool lineMode = false;

		private byte[] receivePattern = ConnectionBase.EmptyBytes;

		private int receiveChunkSize = 2048;

		private int receiveLimit = 0;

		private int lastLineTerminator = -1;

		private bool autoReceive = true;

		private bool linger = false;

		private bool debugEnabled = false;

		private bool keepAlive = false;

		private int keepAliveTime = 0;

		private int keepAliveInterval = 0;

		private bool blocking = true;

		private byte[] receiveBuffer = null;

		private int readIndex = 0;

		private int scanIndex = 0;

		private int writeIndex = 0;

		private bool canSend = false;

		private bool sending = false;

		private int lastSendCount = 0;

		internal bool receiveReady = false;

		private bool pumping = false;

		private bool connecting = false;

		private int state = 0;

		private bool suppressErrors = true;

		internal bool filterPending = false;

		private bool filterStopped = false;

		private ISecureChannel filter = null;

		private byte[] filterBuffer = null;

		private bool pauseReceive = false;

		private bool closeOnComplete = false;

		private AsyncCallback receiveCallback = null;

		private WaitCallback remoteResolveCallback = null;

		private WaitCallback localResolveCallback = null;

		private WaitCallback sendWaitCallback = null;

		private WaitCallback connectCallback = null;

		private long bytesSentInWindow = 0L;

		private long maxBytesPerSecond = 0L;

		private long windowStart = 0L;

		private long lastSendTicks = 0L;

		private ServerSession session = null;

		private ServerException error = null;

		internal SocketConnection(ServerSession session, Socket socket, object syncRoot)
			: base(syncRoot)
		{
			this.session = session;
			pendingSocket = socket;
			receiveBuffer = new byte[65537];
			receiveCallback = new AsyncCallback(OnReceiveComplete);
			localResolveCallback = new WaitCallback(OnLocalHostResolved);
			remoteResolveCallback = new WaitCallback(OnRemoteHostResolved);
			sendWaitCallback = new WaitCallback(WaitForWritable);
			connectCallback = new WaitCallback(OnConnectAttempt);
		}

		internal bool IsSocketClosed()
		{
			return ActiveSocket == null;
		}

		internal void Attach(Socket socket)
		{
			Disconnect(false, false);
			ActiveSocket = null;
			pendingSocket = socket;
		}

		internal void SetSocket(Socket socket)
		{
			ActiveSocket = socket;
		}

		internal Socket GetSocket()
		{
			return ActiveSocket;
		}

		internal ISecureChannel GetFilter()
		{
			return filter;
		}

		internal long GetMaxBytesPerSecond()
		{
			return maxBytesPerSecond;
		}

		internal void SetMaxBytesPerSecond(long value)
		{
			maxBytesPerSecond = value;
		}

		public string GetRemoteHost()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)ActiveSocket.RemoteEndPoint).Address.ToString();
					}
					catch (Exception ex)
					{
						throw new ServerException(ex);
					}
				}
				return remoteHost;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void StringToText(string host)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null)
				{
					throw new ServerException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
				}
				remoteHost = ((host == null) ? "" : host);
				remoteAddress = null;
				if (remoteHost.Length == 0)
				{
					return;
				}
				IPAddress.TryParse(remoteHost, out remoteAddress);
				if (remoteAddress != null)
				{
					return;
				}
				remoteAddress = null;
				remoteResolveToken = new object();
				try
				{
					session.ResetTimeout();
					ThreadPool.QueueUserWorkItem(remoteResolveCallback, remoteResolveToken);
					while (remoteAddress == null)
					{
						session.WaitForTimeout();
					}
				}
				finally
				{
					remoteResolveToken = null;
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void OnRemoteHostResolved(object token)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (token != remoteResolveToken)
				{
					return;
				}
				try
				{
					IPHostEntry hostEntry = Dns.GetHostEntry(remoteHost);
					remoteAddress = hostEntry.AddressList[0];
					for (int i = 0; i < hostEntry.AddressList.Length; i++)
					{
						if (hostEntry.AddressList[i].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							remoteAddress = hostEntry.AddressList[i];
							break;
						}
					}
				}
				catch (Exception ex)
				{
					session.PendingError = new ServerException(ex);
				}
				PlatformUtil.NotifyAllWaiters(SyncRoot);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal int GetRemotePort()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)ActiveSocket.RemoteEndPoint).Port;
					}
					catch (Exception ex)
					{
						throw new ServerException(ex);
					}
				}
				return remotePort;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void SetRemotePort(int port)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket == null)
				{
					remotePort = port;
					return;
				}
				string message = "Cannot change the RemotePort at this time. A connection is in progress.";
				throw new ServerException(100, message);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal string GetLocalHost()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null && ActiveSocket.LocalEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)ActiveSocket.LocalEndPoint).Address.ToString();
					}
					catch (Exception ex)
					{
						throw new ServerException(ex);
					}
				}
				if (localHost.Length > 0)
				{
					return localHost;
				}
				return Dns.GetHostName();
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void SetUseIPv6(bool value)
		{
			useIPv6 = value;
		}

		internal bool GetUseIPv6()
		{
			return useIPv6;
		}

		internal bool GetSuppressErrors()
		{
			return suppressErrors;
		}

		internal void SetSuppressErrors(bool value)
		{
			suppressErrors = value;
		}

		internal bool GetOutOfBandInline()
		{
			return outOfBandInline;
		}

		internal void SetOutOfBandInline(bool value)
		{
			outOfBandInline = value;
		}

		internal void SetLocalHost(string host)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null)
				{
					string message = "Cannot change the LocalHost at this time. A connection is in progress.";
					throw new ServerException(1119, message);
				}
				if (host == null)
				{
					host = "";
				}
				localHost = host;
				localAddress = null;
				if (localHost.Length == 0)
				{
					return;
				}
				IPAddress.TryParse(localHost, out localAddress);
				if (localAddress != null)
				{
					return;
				}
				localResolveToken = new object();
				try
				{
					session.ResetTimeout();
					ThreadPool.QueueUserWorkItem(localResolveCallback, localResolveToken);
					while (localAddress == null && session.PendingError == null)
					{
						session.WaitForTimeout();
					}
				}
				finally
				{
					localResolveToken = null;
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void OnLocalHostResolved(object token)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (token != localResolveToken)
				{
					return;
				}
				try
				{
					IPHostEntry hostEntry = Dns.GetHostEntry(localHost);
					localAddress = hostEntry.AddressList[0];
					for (int i = 0; i < hostEntry.AddressList.Length; i++)
					{
						if (hostEntry.AddressList[i].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							localAddress = hostEntry.AddressList[i];
							break;
						}
					}
				}
				catch (Exception ex)
				{
					session.PendingError = new ServerException(ex);
				}
				localResolveToken = null;
				PlatformUtil.NotifyAllWaiters(SyncRoot);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal int GetLocalPort()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null && ActiveSocket.LocalEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)ActiveSocket.LocalEndPoint).Port;
					}
					catch (Exception ex)
					{
						throw new ServerException(ex);
					}
				}
				return localPort;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal bool GetExclusiveLocalPort()
		{
			return exclusiveLocalPort;
		}

		internal void SetExclusiveLocalPort(bool value)
		{
			exclusiveLocalPort = value;
		}

		internal void SetLocalPort(int port)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null)
				{
					string message = "Cannot change the LocalPort at this time. A connection is in progress.";
					throw new ServerException(106, message);
				}
				localPort = port;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		protected internal void SetReceiveChunkSize(int size)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (size >= receiveBuffer.Length)
				{
					size = receiveBuffer.Length - 1;
				}
				receiveChunkSize = size;
				if (autoReceive)
				{
					PumpNow();
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		protected internal void SetReceiveLimit(int limit)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				receiveLimit = limit;
				if (autoReceive)
				{
					PumpNow();
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		protected internal int GetReceiveLimit()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return receiveLimit;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		protected internal int GetReceiveChunkSize()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return receiveChunkSize;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		protected internal void SetReceiveBufferSize(int size)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						if (size > 2048 || (size == ConnectionBase.MaxBufferSize && EnvironmentInfo.GetOsMajorVersion() >= 6L))
						{
							ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, size);
						}
					}
					catch
					{
					}
				}
				receiveBufferSize = size;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		protected internal int GetReceiveBufferSize()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return receiveBufferSize;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		protected internal void SetSendBufferSize(int size)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						if (size > 2048 || (size == ConnectionBase.MaxBufferSize && EnvironmentInfo.GetOsMajorVersion() >= 6L))
						{
							ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, size);
						}
					}
					catch
					{
					}
				}
				sendBufferSize = size;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		protected internal int GetSendBufferSize()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return sendBufferSize;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void BoolToText(bool value)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				lineMode = value;
				if (autoReceive)
				{
					PumpNow();
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal bool GetReceiveDisabled()
		{
			return lineMode;
		}

		protected internal void SetReceiveFilterPattern(byte[] pattern)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				receivePattern = pattern;
				if (autoReceive)
				{
					PumpNow();
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		protected internal byte[] GetReceiveFilterPattern()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return receivePattern;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void ConfigureReceive(byte[] pattern, int chunkSize, bool automatic)
		{
			receivePattern = pattern;
			receiveChunkSize = chunkSize;
			autoReceive = automatic;
		}

		public void SetOutOfBandInlineOption(bool enabled)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (!IsConnected())
				{
					return;
				}
				try
				{
					ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, enabled ? 1 : 0);
				}
				catch (Exception ex)
				{
					string text = "Could not set OutOfBand: " + ex.Message;
					throw new ServerException(202, text);
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		public bool GetOutOfBandInlineOption()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (IsConnected())
				{
					return (int)ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;
				}
				return false;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void SetLinger(bool enabled)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						LingerOption optionValue = new LingerOption(enabled, 0);
						ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, optionValue);
					}
					catch
					{
					}
				}
				linger = enabled;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal bool GetLinger()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						linger = ((LingerOption)ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger)).Enabled;
					}
					catch
					{
					}
				}
				return linger;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void SetKeepAlive(bool enabled)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						if (enabled && (keepAliveTime > 0 || keepAliveInterval > 0))
						{
							byte[] values = new byte[12];
							BitConverter.GetBytes((uint)(enabled ? 1 : 0)).CopyTo(values, 0);
							BitConverter.GetBytes((uint)((keepAliveTime > 0) ? keepAliveTime : 7200000)).CopyTo(values, 4);
							BitConverter.GetBytes((uint)((keepAliveInterval > 0) ? keepAliveInterval : 1000)).CopyTo(values, 8);
							ActiveSocket.IOControl(IOControlCode.KeepAliveValues, values, null);
						}
						else
						{
							ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, enabled ? 1 : 0);
						}
					}
					catch
					{
					}
				}
				keepAlive = enabled;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal bool GetKeepAlive()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return keepAlive;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void SetKeepAliveTime(int time)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				keepAliveTime = time;
				SetKeepAlive((time > 0 || keepAliveInterval > 0) || keepAlive);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal int GetKeepAliveTime()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return keepAliveTime;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void SetKeepAliveInterval(int interval)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				keepAliveInterval = interval;
				SetKeepAlive((keepAliveTime > 0 || interval > 0) || keepAlive);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal int GetKeepAliveInterval()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return keepAliveInterval;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void SetDebugEnabled(bool enabled)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						ActiveSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, enabled);
					}
					catch
					{
					}
				}
				debugEnabled = enabled;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal bool GetDebugEnabled()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return debugEnabled;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal bool IsAutoReceive()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return autoReceive;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void SetAutoReceive(bool enabled)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				autoReceive = enabled;
				if (enabled)
				{
					PumpNow();
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal bool IsConnected()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				return state == 1;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal bool IsDisconnected()
		{
			return !IsConnected();
		}

		internal void Connect(bool connect)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (connect && ActiveSocket != null)
				{
					if (ActiveSocket.Connected)
					{
						throw new ServerException(104, "Already connected. If you want to reconnect, close the current connection first.");
					}
					throw new ServerException(1105, "Already connecting. If you want to reconnect, close the current connection first.");
				}
				Disconnect(connect, session.Counter != 0);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void Disconnect(bool connect, bool waitForConnection)
		{
			if (connect)
			{
				connectMode = (waitForConnection ? 0 : 1);
				canSend = false;
				try
				{
					PrepareSocket();
					if (connectMode == 0)
					{
						while (!IsConnected())
						{
							if (ActiveSocket == null)
							{
								throw new ServerException(1120, "Connection dropped by remote host.");
							}
							session.WaitForTimeout();
						}
					}
				}
				catch (ServerException ex)
				{
					CloseConnection();
					throw ex;
				}
			}
			else
			{
				if (ActiveSocket == null)
				{
					return;
				}
				CloseConnection();
				OnConnectError(error);
			}
		}

		internal void PrepareSocket()
		{
			session.PendingError = null;
			scanIndex = (writeIndex = (readIndex = 0));
			state = 0;
			if (remoteAddress == null)
			{
				throw new ServerException(102, "The RemoteHost address is invalid.");
			}
			if (localAddress == null)
			{
				localAddress = (useIPv6 ? IPAddress.IPv6Any : IPAddress.Any);
			}
			if (pendingSocket != null)
			{
				ActiveSocket = pendingSocket;
				pendingSocket = null;
			}
			else
			{
				ActiveSocket = new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			}
			ThreadPool.QueueUserWorkItem(connectCallback, ActiveSocket);
		}

		internal void SetBlocking(bool value)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (IsConnected())
				{
					ActiveSocket.Blocking = value;
				}
				blocking = value;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal bool GetBlocking()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket != null)
				{
					return ActiveSocket.Blocking;
				}
				return blocking;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void OnConnectAttempt(object socket)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (socket != ActiveSocket)
				{
					return;
				}
				connecting = true;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			try
			{
				if (!ActiveSocket.Connected)
				{
					if (localPort == 0 && exclusiveLocalPort)
					{
						bool bound = false;
						int port = 512 + (int)(ArrayCopier.a() % 300L);
						while (!bound && port < 1000)
						{
							try
							{
								ActiveSocket.Bind(new IPEndPoint(localAddress, port));
								bound = true;
							}
							catch (SocketException)
							{
								session.CheckTimeout(0);
							}
							port++;
						}
						if (!bound)
						{
							error = new ServerException(5001, "All addresses are in use at this moment.");
						}
					}
					else
					{
						try
						{
							ActiveSocket.Bind(new IPEndPoint(localAddress, localPort));
						}
						catch (Exception ex)
						{
							error = new ServerException(ex, 5001, "Could not bind to LocalPort.");
						}
					}
					if (error == null)
					{
						try
						{
							ActiveSocket.Connect(new IPEndPoint(remoteAddress, remotePort));
						}
						catch (Exception ex2)
						{
							error = new ServerException(ex2, ConnectionBase.ErrorCode700, "Connection failed: " + ex2.Message);
						}
					}
					if (error == null)
					{
						try
						{
							OnSocketConnected(ActiveSocket);
						}
						catch (Exception ex3)
						{
							error = new ServerException(ex3);
							ActiveSocket.Close();
						}
					}
				}
				OnConnectFinished(ActiveSocket);
			}
			catch
			{
			}
		}

		private void OnConnectFinished(object socket)
		{
			try
			{
				object lockObject;
				Monitor.Enter(lockObject = SyncRoot);
				try
				{
					connecting = false;
					if (ActiveSocket != null && ActiveSocket.Connected)
					{
						ApplySocketOptions();
						state = 1;
						canSend = (receiveReady = true);
						OnOpened();
						if (socket != ActiveSocket)
						{
							return;
						}
						PumpNow();
					}
					else
					{
						CloseConnection();
						HandleError(error);
						error = null;
					}
					PlatformUtil.NotifyAllWaiters(SyncRoot);
				}
				finally
				{
					Monitor.Exit(lockObject);
				}
			}
			catch
			{
			}
		}

		private int AdvanceIfAvailable(int index, int step, int required)
		{
			int next = AdvanceIndex(index, step);
			if (AdvanceIndex(writeIndex, -next) >= required)
			{
				return next;
			}
			return -1;
		}

		internal void CopyFromBuffer(byte[] target, int count)
		{
			if (writeIndex > readIndex)
			{
				Array.Copy(receiveBuffer, readIndex, target, 0, count);
				return;
			}
			if (readIndex + count <= receiveBuffer.Length)
			{
				Array.Copy(receiveBuffer, readIndex, target, 0, count);
				return;
			}
			Array.Copy(receiveBuffer, readIndex, target, 0, receiveBuffer.Length - readIndex);
			int remaining = count - (receiveBuffer.Length - readIndex);
			Array.Copy(receiveBuffer, 0, target, receiveBuffer.Length - readIndex, remaining);
		}

		internal int AdvanceIndex(int index, int step)
		{
			int next = index + step;
			if (next < 0)
			{
				next += receiveBuffer.Length;
			}
			else if (next >= receiveBuffer.Length)
			{
				next -= receiveBuffer.Length;
			}
			return next;
		}

		private byte[] ExtractUntilPattern(byte[] pattern, ref bool matched)
		{
			int next;
			int step = 0;
			int patternLength = pattern.Length;
			byte[] result = null;
			int chunkSize = receiveChunkSize;
			if (receiveLimit > 0)
			{
				chunkSize = Math.Min(receiveLimit, chunkSize);
			}
			while ((next = AdvanceIfAvailable(scanIndex, step, patternLength)) != -1)
			{
				scanIndex = next;
				if (chunkSize > 0 && AdvanceIndex(scanIndex, -readIndex) == chunkSize)
				{
					result = new byte[chunkSize];
					CopyFromBuffer(result, chunkSize);
					break;
				}
				int position = scanIndex;
				int matchedCount = 0;
				while (matchedCount < patternLength && receiveBuffer[position] == pattern[matchedCount])
				{
					position = AdvanceIndex(position, 1);
					matchedCount++;
				}
				if (matchedCount == patternLength)
				{
					int length = AdvanceIndex(position, -readIndex) - patternLength;
					result = new byte[length];
					CopyFromBuffer(result, length);
					scanIndex = position;
					matched = true;
					break;
				}
				step = 1;
			}
			return result;
		}

		private byte[] ExtractLine()
		{
			int next;
			int step = 0;
			byte[] result = null;
			while ((next = AdvanceIfAvailable(scanIndex, step, 1)) != -1)
			{
				scanIndex = next;
				int current = receiveBuffer[scanIndex];
				if (current == 10 || current == 13)
				{
					scanIndex = AdvanceIndex(scanIndex, 1);
					int length = AdvanceIndex(scanIndex, -readIndex) - 1;
					result = new byte[length];
					CopyFromBuffer(result, length);
					lastLineTerminator = current;
					break;
				}
				step = 1;
			}
			return result;
		}

		internal byte[] ReadAvailable()
		{
			int chunkSize = receiveChunkSize;
			if (receiveLimit > 0)
			{
				chunkSize = Math.Min(receiveLimit, chunkSize);
			}
			if (AdvanceIndex(writeIndex, -readIndex) >= chunkSize)
			{
				byte[] chunk = new byte[chunkSize];
				CopyFromBuffer(chunk, chunkSize);
				scanIndex = AdvanceIndex(readIndex, chunkSize);
				return chunk;
			}
			if (receivePattern.Length == 0)
			{
				int length = AdvanceIndex(writeIndex, -readIndex);
				byte[] rest = new byte[length];
				CopyFromBuffer(rest, length);
				scanIndex = writeIndex;
				return rest;
			}
			return null;
		}

		public int GetAvailableBytes()
		{
			return GetFreeSpace();
		}

		public int Write(byte[] data, int offset, int length)
		{
			int count = Math.Min(length, GetFreeSpace());
			Array.Copy(data, offset, receiveBuffer, writeIndex, count);
			session.RecordOutputRange(1, data, offset, count);
			writeIndex = AdvanceIndex(writeIndex, count);
			PumpWithoutBlocking();
			return count;
		}

		public void PumpWithoutBlocking()
		{
			PumpData(false);
		}

		internal void PumpNow()
		{
			PumpData(true);
		}

		internal void PumpData(bool fromReceive)
		{
			if (fromReceive && state == 0)
			{
				return;
			}
			if (sending)
			{
				return;
			}
			if (pumping || (session.MasterThread != null && Thread.CurrentThread != session.MasterThread))
			{
				PlatformUtil.NotifyAllWaiters(SyncRoot);
				return;
			}
			pumping = true;
			try
			{
				Socket socket = ActiveSocket;
				while (socket == ActiveSocket)
				{
					if (lastLineTerminator != -1)
					{
						if (scanIndex == writeIndex)
						{
							break;
						}
						if (lastLineTerminator + receiveBuffer[scanIndex] == 23)
						{
							readIndex = (scanIndex = AdvanceIfAvailable(scanIndex, 1, 0));
						}
						lastLineTerminator = -1;
					}
					if (!autoReceive)
					{
						break;
					}
					if (readIndex != writeIndex)
					{
						if (lineMode)
						{
							byte[] line;
							if ((line = ExtractLine()) != null)
							{
								readIndex = scanIndex;
								session.CheckTimeout(line.Length);
								OnReceive(line, true);
								continue;
							}
						}
						if (receivePattern.Length != 0)
						{
							bool matched = false;
							byte[] part;
							if ((part = ExtractUntilPattern(receivePattern, ref matched)) != null)
							{
								readIndex = scanIndex;
								session.CheckTimeout(part.Length);
								OnReceive(part, matched);
								continue;
							}
						}
						byte[] chunk;
						if ((chunk = ReadAvailable()) != null)
						{
							readIndex = scanIndex;
							session.CheckTimeout(chunk.Length);
							OnReceive(chunk, false);
							continue;
						}
					}
					if (fromReceive && state == 2)
					{
						readIndex = (scanIndex = writeIndex);
					}
					break;
				}
			}
			finally
			{
				pumping = false;
			}
			if (fromReceive && state == 2 && readIndex == writeIndex)
			{
				CloseConnection();
				OnConnectError(error);
				error = null;
			}
			if (fromReceive && state == 1)
			{
				BeginReceive();
			}
		}

		internal int GetFreeSpace()
		{
			int free;
			if (writeIndex >= readIndex)
			{
				free = receiveBuffer.Length - writeIndex;
				if (readIndex == 0)
				{
					free--;
				}
			}
			else
			{
				free = readIndex - writeIndex - 1;
			}
			return free;
		}

		public void SetPauseReceive(bool value)
		{
			pauseReceive = value;
		}

		public bool IsPauseReceive()
		{
			return pauseReceive;
		}

		public void SetCloseOnComplete(bool value)
		{
			closeOnComplete = value;
		}

		public bool IsCloseOnComplete()
		{
			return closeOnComplete;
		}

		internal void StartFilter(ISecureChannel channel)
		{
			ActiveSocket.Blocking = true;
			filterBuffer = new byte[20480];
			filterPending = !receiveReady;
			filterStopped = false;
			filter = channel;
			filter.Connect(this);
			if (receiveReady)
			{
				pumping = false;
				BeginReceive();
			}
		}

		internal void StopFilter()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (filter != null)
				{
					if (closeOnComplete)
					{
						filter.TryShutdown();
					}
					else
					{
						filter = null;
						filterStopped = true;
						filterPending = false;
					}
				}
				while (filter != null)
				{
					session.WaitForTimeout();
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			ActiveSocket.Blocking = blocking;
		}

		internal void BeginReceive()
		{
			if (!receiveReady)
			{
				return;
			}
			int count = GetFreeSpace();
			if (count <= 0)
			{
				return;
			}
			receiveReady = false;
			byte[] buffer = receiveBuffer;
			int offset = writeIndex;
			if (filter != null)
			{
				if (filter.HasBufferedData())
				{
					int read = filter.ReadDecrypted(buffer, offset, count);
					session.RecordOutputRange(1, buffer, offset, read);
					writeIndex = AdvanceIndex(writeIndex, read);
					receiveReady = true;
					PumpNow();
					return;
				}
				buffer = filterBuffer;
				offset = 0;
				count = filterBuffer.Length;
			}
			try
			{
				ActiveSocket.BeginReceive(buffer, offset, count, SocketFlags.None, receiveCallback, ActiveSocket);
			}
			catch (Exception ex)
			{
				OnErrorOccurred(new ServerException(ex));
				try
				{
					Disconnect(false, false);
				}
				catch
				{
				}
			}
		}

		internal void OnReceiveComplete(IAsyncResult result)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (result.AsyncState != ActiveSocket)
				{
					return;
				}
				int received = 0;
				try
				{
					received = ActiveSocket.EndReceive(result);
				}
				catch (Exception ex)
				{
					if (suppressErrors && ex is SocketException)
					{
						switch (((SocketException)ex).ErrorCode)
						{
						case 10052:
						case 10053:
						case 10054:
							if (!sending)
							{
								ex = null;
							}
							break;
						}
					}
					if (ex != null)
					{
						error = new ServerException(ex);
					}
				}
				ProcessReceived(received);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		private void ProcessReceived(int count)
		{
			try
			{
				if (count > 0)
				{
					if (filter != null)
					{
						if (filterPending)
						{
							filter.ReceiveEncrypted(receiveBuffer, readIndex, count);
							filterPending = false;
						}
						else
						{
							filter.ReceiveEncrypted(filterBuffer, 0, count);
						}
						count = 0;
					}
					if (filterStopped)
					{
						if (filterBuffer != null)
						{
							Array.Copy(filterBuffer, 0, receiveBuffer, writeIndex, count);
						}
						else
						{
							count = 0;
						}
						filterStopped = false;
						filter = null;
						filterBuffer = null;
					}
					if (filter == null)
					{
						session.RecordOutputRange(1, receiveBuffer, writeIndex, count);
					}
					writeIndex = AdvanceIndex(writeIndex, count);
					receiveReady = true;
				}
				else
				{
					state = 2;
				}
				PumpNow();
			}
			catch
			{
			}
		}

		private void CloseConnection()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (filter != null)
				{
					if (state != 0 && state != 2)
					{
						filter.TryShutdown();
					}
					filter = null;
					filterBuffer = null;
					filterStopped = (filterPending = false);
				}
				CloseSocket();
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		private void CloseSocket()
		{
			receiveReady = (autoReceive = false);
			if (ActiveSocket != null)
			{
				if (!connecting || ActiveSocket.Connected)
				{
					try
					{
						ActiveSocket.Shutdown(SocketShutdown.Receive);
					}
					catch (Exception ex)
					{
						OnErrorOccurred(new ServerException(ex));
					}
					while (sending && state != 0 && state != 2)
					{
						session.WaitForTimeout();
					}
					try
					{
						ActiveSocket.Shutdown(SocketShutdown.Send);
					}
					catch (Exception ex2)
					{
						OnErrorOccurred(new ServerException(ex2));
					}
				}
				try
				{
					ActiveSocket.Close();
				}
				catch (Exception ex3)
				{
					OnErrorOccurred(new ServerException(ex3));
				}
				ActiveSocket = null;
			}
			scanIndex = (writeIndex = (readIndex = 0));
			state = 0;
		}

		internal int GetLastSendCount()
		{
			return lastSendCount;
		}

		internal void SendOutOfBand(byte[] data)
		{
			if (data != null && data.Length > 0 && IsConnected())
			{
				try
				{
					ActiveSocket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
				}
				catch (Exception ex)
				{
					string text = "Error sending TCP urgent data: " + ex.Message;
					throw new ServerException(0, text);
				}
			}
		}

		internal void SendAll(byte[] data)
		{
			Send(data, 0, data.Length);
		}

		internal void Send(byte[] data, int offset, int length)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (ActiveSocket == null)
				{
					throw new ServerException(1117, "Action impossible while not connected.");
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			SendInternal(data, offset, length, 1, blocking);
		}

		internal void SendWithPriority(byte[] data, int offset, int length, int priority)
		{
			SendInternal(data, offset, length, priority, true);
		}

		internal void SendInternal(byte[] data, int offset, int length, int priority, bool wait)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				if (!canSend)
				{
					throw new ServerException(135, "Operation would block.");
				}
				canSend = false;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			session.RecordOutputRange(0, data, offset, length);
			if (filter != null)
			{
				filter.SendData(data, offset, length, priority);
			}
			else
			{
				SendLoop(data, offset, length, priority, wait);
			}
		}

		private void WaitForWritable(object stateObject)
		{
			SendState sendState = (SendState)stateObject;
			object target = sendState.Target;
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				while (!canSend)
				{
					if (ActiveSocket == null || target != ActiveSocket)
					{
						return;
					}
					try
					{
						canSend = ActiveSocket.Poll(1000, SelectMode.SelectWrite);
						PlatformUtil.WaitOnMonitor(SyncRoot, 10);
						if (!sendState.ReportFailures)
						{
							session.WaitMilliseconds(1);
						}
					}
					catch (Exception)
					{
					}
				}
				if (target != ActiveSocket)
				{
					return;
				}
				canSend = true;
				if (!sendState.ReportFailures)
				{
					OnWritable();
				}
				PlatformUtil.NotifyAllWaiters(SyncRoot);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal void ApplySocketOptions()
		{
			ActiveSocket.Blocking = blocking;
			try
			{
				ActiveSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, debugEnabled ? 1 : 0);
			}
			catch
			{
				try
				{
					debugEnabled = (int)ActiveSocket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug) == 1;
				}
				catch
				{
				}
			}
			try
			{
				ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAlive ? 1 : 0);
			}
			catch
			{
				try
				{
					keepAlive = (int)ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1;
				}
				catch
				{
				}
			}
			try
			{
				if (receiveBufferSize > 2048 || (receiveBufferSize == ConnectionBase.MaxBufferSize && EnvironmentInfo.GetOsMajorVersion() >= 6L))
				{
					ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
				}
			}
			catch
			{
				try
				{
					receiveBufferSize = (int)ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
				}
				catch
				{
				}
			}
			try
			{
				if (sendBufferSize > 2048 || (sendBufferSize == ConnectionBase.MaxBufferSize && EnvironmentInfo.GetOsMajorVersion() >= 6L))
				{
					ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
				}
			}
			catch
			{
				try
				{
					sendBufferSize = (int)ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
				}
				catch
				{
				}
			}
			LingerOption lingerOption = null;
			try
			{
				lingerOption = new LingerOption(linger, 0);
				ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
			}
			catch
			{
				try
				{
					lingerOption = (LingerOption)ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger);
					linger = lingerOption.Enabled;
				}
				catch
				{
				}
			}
		}

		internal void OnOpened()
		{
			if (connectMode == 0)
			{
				PlatformUtil.NotifyAllWaiters(SyncRoot);
			}
			session.CheckTimeout(0);
			OnClosed(null);
			if (ActiveSocket != null)
			{
				OnWritable();
			}
		}

		internal void HandleError(ServerException exception)
		{
			if (connectMode == 0 && session.PendingError == null)
			{
				session.PendingError = exception;
			}
			OnClosed(exception);
			PlatformUtil.NotifyAllWaiters(SyncRoot);
		}

		private long GetCurrentSendRate()
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				long now = ArrayCopier.a();
				if (now - lastSendTicks > 60000)
				{
					lastSendTicks = (windowStart = now);
					bytesSentInWindow = 0L;
				}
				if (maxBytesPerSecond <= 0)
				{
					return -1L;
				}
				if (now - windowStart <= 0)
				{
					return 0L;
				}
				if (bytesSentInWindow < 0)
				{
					bytesSentInWindow = 0L;
				}
				return (long)((double)bytesSentInWindow / ((double)(now - windowStart) / 1000.0));
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		private void ThrottleSend()
		{
			long rate = GetCurrentSendRate();
			if (rate >= 0)
			{
				while (rate > maxBytesPerSecond)
				{
					session.WaitForTimeout();
					rate = GetCurrentSendRate();
				}
			}
		}

		/// <summary>The socket is connected, before the connected event: a firewall is asked for the remote host here.</summary>
		public virtual void OnSocketConnected(Socket socket)
		{
		}

		public virtual void OnClosed(ServerException exception)
		{
		}

		public virtual void OnConnectError(ServerException exception)
		{
		}

		public virtual void OnReceive(byte[] data, bool endOfLine)
		{
		}

		public virtual void OnErrorOccurred(ServerException exception)
		{
		}

		public virtual void OnWritable()
		{
		}

		public virtual void OnSent(int count, byte[] data)
		{
		}

		public void SendLoop(byte[] data, int offset, int length, int priority, bool wait)
		{
			lastSendCount = 0;
			try
			{
				sending = true;
				Socket socket = ActiveSocket;
				while (length > 0)
				{
					object lockObject;
					Monitor.Enter(lockObject = SyncRoot);
					try
					{
						while (error == null && wait && ActiveSocket != null && socket == ActiveSocket && !ActiveSocket.Poll(1000, SelectMode.SelectWrite))
						{
							session.WaitForTimeout();
						}
						if (error != null)
						{
							throw error;
						}
						ThrottleSend();
						if (socket != ActiveSocket || ActiveSocket == null)
						{
							throw new ServerException(1117, "Action impossible while not connected.");
						}
					}
					finally
					{
						Monitor.Exit(lockObject);
					}
					try
					{
						int count = ActiveSocket.Send(data, offset, length, SocketFlags.None);
						session.CheckTimeout(count);
						if (priority != 1)
						{
							byte[] sent = ((count >= data.Length) ? data : ByteUtilities.k(data, offset, count));
							OnSent(count, sent);
						}
						lastSendCount += count;
						offset += count;
						length -= count;
						Monitor.Enter(lockObject = SyncRoot);
						try
						{
							lastSendTicks = ArrayCopier.a();
							bytesSentInWindow += count;
						}
						finally
						{
							Monitor.Exit(lockObject);
						}
						if (!wait)
						{
							break;
						}
					}
					catch (Exception ex)
					{
						if (!(ex is SocketException) || ((SocketException)ex).ErrorCode != 10035)
						{
							ServerException failure = new ServerException(ex);
							Monitor.Enter(lockObject = SyncRoot);
							try
							{
								sending = false;
								if (ActiveSocket != null && ActiveSocket.Connected)
								{
									CloseSocket();
									OnConnectError(failure);
								}
							}
							finally
							{
								Monitor.Exit(lockObject);
							}
							throw failure;
						}
						Monitor.Enter(lockObject = SyncRoot);
						try
						{
							SendState sendState = new SendState(ActiveSocket, wait);
							ThreadPool.QueueUserWorkItem(sendWaitCallback, sendState);
							if (!wait)
							{
								throw new ServerException(135, "Operation would block.");
							}
							while (!canSend)
							{
								try
								{
									session.WaitForTimeout();
								}
								catch (Exception ex2)
								{
									sendState.ReportFailures = false;
									throw ex2;
								}
							}
							canSend = false;
						}
						finally
						{
							Monitor.Exit(lockObject);
						}
					}
				}
				canSend = true;
			}
			finally
			{
				sending = false;
			}
		}

		public int Append(byte[] data, int offset, int length)
		{
			int count = Math.Min(length, GetFreeSpace());
			Array.Copy(data, offset, receiveBuffer, writeIndex, count);
			session.RecordOutputRange(1, data, offset, count);
			writeIndex = AdvanceIndex(writeIndex, count);
			PumpNow();
			return count;
		}

		public void SendCounted(byte[] data, int offset, int length, int priority, int reportedCount)
		{
			SendLoop(data, offset, length, priority, true);
			lastSendCount = reportedCount;
		}

		public void NotifySent(byte[] data)
		{
			OnSent(lastSendCount, data);
		}

		public void OnAbort(ServerException exception)
		{
		}

		public void OnIdle()
		{
		}

		public void FinishFilter(bool closeConnection)
		{
			object lockObject;
			Monitor.Enter(lockObject = SyncRoot);
			try
			{
				filterStopped = true;
				filterPending = false;
				filter = null;
				PlatformUtil.NotifyAllWaiters(SyncRoot);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			if (closeConnection && pauseReceive)
			{
				state = 2;
			}
		}

		public void Tick()
		{
			session.WaitForTimeout();
		}
	}
}

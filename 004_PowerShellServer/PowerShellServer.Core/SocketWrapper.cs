using System;
using System.Net;
using System.Net.Sockets;

namespace PowerShellServer.core
{
	/// <summary>
	/// A socket behind overridable calls, so that a subclass (SmtpSocket, which replays a
	/// recorded session) can stand in for the network.
	/// </summary>
	internal class SocketWrapper
	{
		protected Socket socket;

		internal SocketWrapper(Socket socket)
		{
			this.socket = socket;
		}

		public virtual void Bind(EndPoint endPoint)
		{
			socket.Bind(endPoint);
		}

		public virtual void Connect(EndPoint endPoint)
		{
			socket.Connect(endPoint);
		}

		public virtual IAsyncResult BeginConnect(EndPoint endPoint, AsyncCallback callback, object state)
		{
			return socket.BeginConnect(endPoint, callback, state);
		}

		public virtual void EndConnect(IAsyncResult asyncResult)
		{
			socket.EndConnect(asyncResult);
		}

		public virtual bool IsConnected()
		{
			return socket.Connected;
		}

		public virtual IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
		{
			return socket.BeginReceive(buffer, offset, size, socketFlags, callback, state);
		}

		public virtual int EndReceive(IAsyncResult asyncResult)
		{
			return socket.EndReceive(asyncResult);
		}

		public virtual int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			return socket.Send(buffer, offset, size, socketFlags);
		}

		public virtual bool GetBlocking()
		{
			return socket.Blocking;
		}

		public virtual void SetBlocking(bool value)
		{
			socket.Blocking = value;
		}

		public virtual object GetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName)
		{
			return socket.GetSocketOption(optionLevel, optionName);
		}

		public virtual EndPoint GetLocalEndPoint()
		{
			return socket.LocalEndPoint;
		}

		public virtual bool Poll(int microSeconds, SelectMode mode)
		{
			return socket.Poll(microSeconds, mode);
		}

		public virtual EndPoint GetRemoteEndPoint()
		{
			return socket.RemoteEndPoint;
		}

		public virtual void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue)
		{
			socket.SetSocketOption(optionLevel, optionName, optionValue);
		}

		public virtual void SetSocketOptionValue(SocketOptionLevel optionLevel, SocketOptionName optionName, object optionValue)
		{
			socket.SetSocketOption(optionLevel, optionName, optionValue);
		}

		public virtual void Close()
		{
			socket.Close();
		}

		public virtual void Shutdown(SocketShutdown how)
		{
			socket.Shutdown(how);
		}
	}
}

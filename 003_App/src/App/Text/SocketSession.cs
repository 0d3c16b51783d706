using System.Net.Sockets;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The socket of a TlsConnection: hands the socket's events back to it (connected, disconnected, data in, error,
	/// ready to send), as 004's ProxiedSocket2 does with its own.
	/// </summary>
	internal partial class SocketSession : SocketConnection
	{
		private TlsConnection connection;

		internal SocketSession(TlsConnection connection, Socket socket, object syncRoot) : base(connection, socket, syncRoot)
		{
			this.connection = connection;
		}

		public override void OnClosed(ServerException exception)
		{
			connection.HandleException(CodecException.Of(exception));
		}

		public override void OnConnectError(ServerException exception)
		{
			connection.Fail(CodecException.Of(exception));
		}

		public override void OnReceive(byte[] data, bool endOfLine)
		{
			connection.ProcessRecord(data, endOfLine);
		}

		public override void OnErrorOccurred(ServerException exception)
		{
			connection.NotifyError(CodecException.Of(exception));
		}

		public override void OnWritable()
		{
			connection.CheckRenegotiation();
		}
	}
}

namespace App.Text
{
	/// <summary>
	/// The socket side seen by the managed TLS engine (SshSession): 004's ISocketChannel under the names 003 calls
	/// (SocketConnection implements both).
	/// </summary>
	internal interface ISocketSink
	{
		void Send(byte[] data, int offset, int length, int priority, int reportedCount);

		void ReportError(CodecException error);

		void DeliverData(byte[] data);

		void Release(bool closeConnection);

		int Read(byte[] data, int offset, int length);

		void ProcessEvents();

		void HandshakeCompleted();
	}
}

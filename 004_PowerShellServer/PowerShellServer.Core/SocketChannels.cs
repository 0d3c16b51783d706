namespace PowerShellServer.core
{
	/// <summary>
	/// The socket side seen by a secure channel filter (SocketConnection): it takes the
	/// decrypted bytes and sends the encrypted ones.
	/// </summary>
	internal interface ISocketChannel
	{
		int Append(byte[] data, int offset, int length);

		void SendCounted(byte[] data, int offset, int length, int priority, int reportedCount);

		void NotifySent(byte[] data);

		void OnAbort(ServerException exception);

		void OnIdle();

		void FinishFilter(bool closeConnection);
	}

	/// <summary>
	/// A filter between a SocketConnection and its socket (TLS): attach, has data,
	/// read decrypted, receive encrypted, send, shut down.
	/// </summary>
	internal interface ISecureChannel
	{
		void Connect(ISocketChannel channel);

		bool HasBufferedData();

		int ReadDecrypted(byte[] buffer, int offset, int count);

		void ReceiveEncrypted(byte[] buffer, int offset, int count);

		void SendData(byte[] buffer, int offset, int count, int priority);

		void TryShutdown();
	}
}

namespace App.Text
{
	/// <summary>
	/// A TLS engine between a socket and its connection (SshSession, the managed one; TlsStream, SChannel): 004's
	/// ISecureChannel with the settings TlsConnection gives it, under the names its implementers use.
	/// </summary>
	internal interface ISocketHandler
	{
		void SetCallback(IConnectionListener callback);

		void SetHostKeyStore(CryptoSession store);

		void SetStrictMode(bool value);

		object GetAuthContext();

		void SetAuthContext(object context);

		void SetEventSink(CacheStore cache);

		void SetOptionFlags(int value);

		void SetUserName(string value);

		void SetSessionId(string value);

		void SetAllowRekey(bool value);

		void SetClosed(bool value);

		void AttachTransport(ISocketSink sink);

		bool HasOutputBuffer();

		int ReadBuffered(byte[] buffer, int offset, int count);

		void SendData(byte[] data, int offset, int count);

		void WriteWithRetry(byte[] data, int offset, int count, int mode);

		void Disconnect();
	}
}

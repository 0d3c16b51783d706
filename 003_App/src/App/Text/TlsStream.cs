using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The SChannel TLS engine of a TlsConnection (when the platform's security is used): 004's SecureChannel, with the
	/// settings under the names ISocketHandler gives them. Its owner sees the status texts and the peer's certificate,
	/// and the TlsConnection learns the handshake's end (OnError) when the channel reports it to its socket.
	/// </summary>
	internal class TlsStream : SecureChannel, ISocketHandler, ISecureChannel
	{
		private IConnectionListener listener;

		public TlsStream(bool isClient, bool credentialFlag, int credentialOptions, string credentialName, int chainPolicyFlags, bool cacheSession, int chainEngineFlags, bool checkChain)
			: base(isClient, credentialFlag, credentialOptions, credentialName, chainPolicyFlags, cacheSession, chainEngineFlags, checkChain)
		{
		}

		public void SetCallback(IConnectionListener callback)
		{
			listener = callback;
			SecureContextFactory(callback == null ? null : new Owner(callback));
		}

		public void SetHostKeyStore(CryptoSession store)
		{
			SetCertificate(KeyStoreCertificate.From(store));
		}

		public void SetStrictMode(bool value)
		{
			SetVerifyPeerCertificate(value);
		}

		public object GetAuthContext()
		{
			return GetSecurityContext();
		}

		public void SetAuthContext(object context)
		{
			SetSecurityContext(context);
		}

		public void SetEventSink(CacheStore cache)
		{
			SetCredentialPolicy(cache);
		}

		public void SetOptionFlags(int value)
		{
			SetSecurityFlags(value);
		}

		public void SetUserName(string value)
		{
			SetTargetHost(value);
		}

		public void SetSessionId(string value)
		{
			SetServiceName(value);
		}

		public void SetAllowRekey(bool value)
		{
			SetCacheSession(value);
		}

		public void SetClosed(bool value)
		{
			SetChainCheck(value);
		}

		public void AttachTransport(ISocketSink sink)
		{
			((ISecureChannel)this).Connect((ISocketChannel)sink);
		}

		public bool HasOutputBuffer()
		{
			return HasBufferedData();
		}

		public int ReadBuffered(byte[] buffer, int offset, int count)
		{
			return ReadDecrypted(buffer, offset, count);
		}

		void ISocketHandler.SendData(byte[] data, int offset, int count)
		{
			ReceiveEncrypted(data, offset, count);
		}

		public void WriteWithRetry(byte[] data, int offset, int count, int mode)
		{
			SendData(data, offset, count, mode);
		}

		public void Disconnect()
		{
			TryShutdown();
		}

		void ISecureChannel.Connect(ISocketChannel channel)
		{
			Connect(new Channel(this, channel));
		}

		/// <summary>The listener as the channel's owner (status texts, the peer's certificate).</summary>
		private class Owner : IUploader
		{
			private IConnectionListener listener;

			internal Owner(IConnectionListener listener)
			{
				this.listener = listener;
			}

			public void SendText(string text)
			{
				listener.LogMessage(text);
			}

			public void ValidateCertificateCore(byte[] certificate, string subject, string issuer, string status, bool[] accept)
			{
				listener.ValidateCertificate(certificate, subject, issuer, status, accept);
			}
		}

		/// <summary>The socket as the channel sees it: the handshake's end (OnIdle) goes to the TlsConnection first,
		/// with the error the channel reported (OnAbort), as SshSession does.</summary>
		private class Channel : ISocketChannel
		{
			private TlsStream stream;
			private ISocketChannel socket;
			private ServerException error;

			internal Channel(TlsStream stream, ISocketChannel socket)
			{
				this.stream = stream;
				this.socket = socket;
			}

			public int Append(byte[] data, int offset, int length)
			{
				return socket.Append(data, offset, length);
			}

			public void SendCounted(byte[] data, int offset, int length, int priority, int reportedCount)
			{
				socket.SendCounted(data, offset, length, priority, reportedCount);
			}

			public void NotifySent(byte[] data)
			{
				socket.NotifySent(data);
			}

			public void OnAbort(ServerException exception)
			{
				error = exception;
				socket.OnAbort(exception);
			}

			public void OnIdle()
			{
				TlsConnection connection = stream.listener as TlsConnection;
				if (connection != null)
				{
					connection.OnError(CodecException.Of(error));
				}
				socket.OnIdle();
			}

			public void FinishFilter(bool closeConnection)
			{
				socket.FinishFilter(closeConnection);
			}
		}
	}
}

using System;
using System.Net.Sockets;
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PowerShellServer.core
{
	// SSL w/ SChannel
	class SecureChannel : ServerSession, ISecureChannel
	{
		//
		// Constants.
		//
		private const int SEC_E_INCOMPLETE_MESSAGE = -2146893032;
		private const int SEC_I_CONTINUE_NEEDED = 590610;
		private const int SEC_I_CONTEXT_EXPIRED = 590615;
		private const int SEC_I_INCOMPLETE_CREDENTIALS = 590624;
		private const int SEC_I_RENEGOTIATE = 590625;
		private const byte SSL3_RT_ALERT = 21;

		//
		// Static fields.
		//
		static private bool isWindowsXp = false;
		static private bool forceAlertCheck = false;

		//
		// Fields
		//
		private bool isDecrypting = false;
		private bool isEncrypting = false;
		private bool remoteClosed = false;
		private bool inHandshake = false;
		private bool isClient = true;
		private bool renegotiatePending = false;
		private bool cacheSession = false;
		private bool verifyPeer = true;
		private bool credentialFlag = false;
		private bool checkChain = false;
		private int credentialOptions = 0;
		private int securityFlags = 0;
		private int chainPolicyFlags = 0;
		private int decryptedCount = 0;
		private int bufferedCount = 0;
		private int headerSize = 0;
		private int maxMessageSize = 0;
		private int trailerSize = 0;
		private int chainEngineFlags = 0;
		private string serviceName = ConnectionBase.EmptyText;
		private string targetHost = ConnectionBase.EmptyText;
		private string credentialName = ConnectionBase.EmptyText;
		private byte[] receiveBuffer = null;
		private byte[] sendBuffer = null;
		private object sendLock = new object();
		private object receiveLock = new object();
		private CredentialHandle credentials = null;
		private CredentialHandle context = null;
		private Certificate certificate = null;
		private ISocketChannel channel = null;
		private IUploader owner = null;


		//
		// Constructors.
		//
		public SecureChannel(bool isClient, bool credentialFlag, int credentialOptions,
			string credentialName, int chainPolicyFlags, bool cacheSession,
			int chainEngineFlags, bool checkChain) : base(new object())
		{
			this.isClient = isClient;
			this.credentialFlag = credentialFlag;
			this.credentialOptions = credentialOptions;
			this.credentialName = credentialName;
			this.chainPolicyFlags = chainPolicyFlags;
			this.cacheSession = cacheSession;
			this.chainEngineFlags = chainEngineFlags;
			this.checkChain = checkChain;
		}

		static SecureChannel()
		{
			var os = System.Environment.OSVersion.Version;

			isWindowsXp = (os.Major == 5 && os.Minor == 1);
		}

		~SecureChannel()
		{
			try
			{
				DeleteContext();
			}
			catch
			{
			}
		}

		public void SetServiceName(string value)
		{
			serviceName = value;
		}

		public void SetTargetHost(string value)
		{
			targetHost = value;
		}

		public void SetVerifyPeerCertificate(bool value)
		{
			verifyPeer = value;
		}

		public void SetCertificate(Certificate value)
		{
			certificate = value;
		}

		public object GetSecurityContext()
		{
			return credentials;
		}

		public void SetSecurityContext(object value)
		{
			credentials = (CredentialHandle) value;
		}

		public void SetSecurityFlags(int value)
		{
			securityFlags = value;
		}

		public void SetCredentialPolicy(EntryCache value)
		{
		}

		public void SecureContextFactory(IUploader value)
		{
			owner = value;
		}

		public void SetCacheSession(bool value)
		{
			cacheSession = value;
		}

		public void SetChainCheck(bool value)
		{
			checkChain = value;
		}

		public void Connect(ISocketChannel channel)
		{
			this.channel = channel;

			receiveBuffer = new byte[ConnectionBase.MaxBufferSize];

			remoteClosed = false;
			isDecrypting = false;
			isEncrypting = false;
			inHandshake = true;

			try
			{
				if (cacheSession == false || credentials == null)
				{
					try
					{
						credentials = PowerShellServer.core.CertificateUtilities.AcquireCredentials(securityFlags,
							isClient, verifyPeer, credentialFlag, credentialOptions, serviceName, credentialName,
							certificate == null ?
								IntPtr.Zero :
								certificate.GetContextHandle(),
							credentials);
					}
					catch (CertificateException ex)
					{
						throw new ServerException(ex, 273, ex.Message);
					}
				}

				if (isClient)
				{
					owner.SendText("Starting secure channel handshake.");

					StartHandshake();
				}

				decryptedCount = bufferedCount;
			}
			catch (Exception ex)
			{
				throw new ServerException(ex);
			}
		}

		public bool HasBufferedData()
		{
			if (isDecrypting == true)
				return decryptedCount > 0;

			if (inHandshake == false)
				return bufferedCount > 0;

			return false;
		}

		public int ReadDecrypted(byte[] buffer, int offset, int count)
		{
			count = Math.Min(buffer.Length - offset, count);

			if (isDecrypting)
				count = Math.Min(decryptedCount, count);
			else
				count = Math.Min(bufferedCount, count);

			Array.Copy(receiveBuffer, 0, buffer, offset, count);
			Array.Copy(receiveBuffer, count, receiveBuffer, 0, bufferedCount - count);

			bufferedCount -= count;

			if (isDecrypting)
				decryptedCount -= count;

			if (remoteClosed && bufferedCount == 0)
			{
				SendShutdown();

				channel.FinishFilter(true);
			}

			return count;
		}

		public void ReceiveEncrypted(byte[] buffer, int offset, int count)
		{
			lock(receiveLock)
			{
				Array.Copy(buffer, offset, receiveBuffer, bufferedCount, count);

				ProcessReceived(count);
			}
		}

		private void ProcessReceived(int count)
		{
			if (count == 0)
			{
				if (inHandshake)
				{
					String message = "Remote end disconnected during SSL handshake.";

					owner.SendText(message);

					inHandshake = false;
				}
			}
			else
			{
				bufferedCount += count;

				if (inHandshake)
				{
					owner.SendText("Receiving " + count + " bytes of handshake data.");
				}

				bool more = isDecrypting || inHandshake;

				while(more)
				{
					if (inHandshake)
					{
						more = ContinueHandshake();
					}
					else if (isDecrypting)
					{
						more = DecryptData();
					}
				}
			}

			if (renegotiatePending)
			{
				if (isClient)
					StartHandshake();

				inHandshake = true;
				renegotiatePending = false;
			}

			if (inHandshake == false)
			{
				int length = isDecrypting == true ? decryptedCount : bufferedCount;

				length = channel.Append(receiveBuffer, 0, length);

				if (isDecrypting)
					decryptedCount -= length;

				bufferedCount -= length;

				Array.Copy(receiveBuffer, length, receiveBuffer, 0, bufferedCount);
			}

			if (remoteClosed && bufferedCount == 0)
			{
				channel.FinishFilter(true);
			}
		}

		public void SendData(byte[] buffer, int offset, int count, int mode)
		{
			lock(sendLock)
			{
				ThrowPendingErrors();

				if (inHandshake)
				{
					throw new System.Net.Sockets.SocketException(10035);
				}

				if (isEncrypting)
				{
					while(count > 0)
					{
						int chunk = Math.Min(count, maxMessageSize);

						Array.Copy(buffer, offset, sendBuffer, headerSize, chunk);

						int length = 0;

						try
						{
							length = SspiBufferHelper.EncryptBuffers(sendBuffer, headerSize, trailerSize, chunk, context);
						}
						catch (CertificateException ex)
						{
							throw new ServerException(ex, 283, ex.Message);
						}

						channel.SendCounted(sendBuffer, 0, length, 1, chunk);

						if (mode == 2)
						{
							byte[] sent = new byte[chunk];

							Array.Copy(buffer, offset, sent, 0,
								chunk);

							channel.NotifySent(sent);
						}
						else if (mode == 3)
						{
							channel.NotifySent(null);
						}

						count -= chunk;
						offset += chunk;
					}
				}
				else
				{
					channel.SendCounted(buffer, offset, count, mode, count);
				}
			}
		}

		private void StartHandshake()
		{
			BufferInfo token = new BufferInfo();
			uint contextAttributes = 0u;
			ulong expiry = 0uL;
			uint flags = 4u;

			flags |= 8u;
			flags |= 16u;
			flags |= 256u;
			flags |= 16384u;
			flags |= 32768u;

			int status = SspiBufferHelper.InitializeContextCore(
				credentials,
				targetHost,
				flags,
				ref contextAttributes,
				ref expiry,
				ref context,
				ref token);

			if (status < 0)
			{
				throw new ServerException(276, string.Format(
					"Error during handshake: {0}",
					NativeMethods.GetErrorMessage(status)));
			}

			if (status == SEC_I_CONTINUE_NEEDED && token.Size != 0 &&
				SspiBufferHelper.GetBufferPointer(token) != IntPtr.Zero)
			{
				try
				{
					if (owner != null)
					{
						owner.SendText("Sending " + token.Size +
							" bytes of handshake data.");
					}

					SendToken(token);

					inHandshake = true;
				}
				finally
				{
					SspiBufferHelper.FreeBuffer(token);
				}
			}
		}

		private bool ContinueHandshake()
		{
			BufferInfo[] buffers = new BufferInfo[2];
			BufferInfo token = new BufferInfo();
			uint flags = 0u;
			uint contextAttributes = 0u;
			ulong expiry = 0uL;
			int status = 0;

			flags = 4u;
			flags |= 8u;
			flags |= 16u;
			flags |= 256u;
			flags |= 16384u;
			flags |= 32768u;

			bool isServer = !isClient;
			string peer = (isServer ? "client" : "server");

			if (isServer && verifyPeer)
			{
				flags |= 2u;
			}

			status = SspiBufferHelper.ProcessMessage(receiveBuffer, buffers, flags,
				credentials, isServer,
				bufferedCount, decryptedCount,
				ref token, ref context, ref contextAttributes,
				ref expiry);

			if (status == 0 || status == SEC_I_CONTINUE_NEEDED ||
				(status < 0 && (contextAttributes & 16384u) != 0))
			{
				if (token.Size != 0 &&
					SspiBufferHelper.GetBufferPointer(token) != IntPtr.Zero)
				{
					try
					{
						owner.SendText("Sending " + token.Size +
							" bytes of handshake data.");

						SendToken(token);
					}
					finally
					{
						SspiBufferHelper.FreeBuffer(token);
					}
				}
			}

			if (status == SEC_E_INCOMPLETE_MESSAGE)
			{
				return false;
			}
			else if (status < 0)
			{
				string message = string.Format(
					"Error during handshake: {0}",
					NativeMethods.GetErrorMessage(status));

				inHandshake = false;

				CompleteHandshake(new ServerException(276, message));

				Abort();

				return false;
			}

			bufferedCount = decryptedCount;

			SspiBufferHelper.CopyTrailerBuffer(receiveBuffer, buffers, ref bufferedCount);

			if (status == 0)
			{
				if (isClient || verifyPeer)
				{
					IntPtr remoteCertificate = IntPtr.Zero;
					string certificateStatus = null;
					string subject = null;
					string issuer = null;
					string pemChain = null;

					try
					{
						int result = SspiBufferHelper.QueryConnectionHandle(context, ref remoteCertificate);

						if (result != 0)
						{
							string message = "Can't find " + peer +
								" certificate. Error " +
								result.ToString("X8");

							owner.SendText(message);

							ReportError(new ServerException(280, message));
						}
						else
						{
							result = VerifyCertificate(remoteCertificate, (isServer ? "" : targetHost),
								(uint) (isServer ? 1 : 2),
								ref certificateStatus, ref subject,
								ref issuer, ref pemChain);

							if (result != 0)
							{
								string message = "Error verifying " + peer +
									" certificate: " + result.ToString("X8");

								owner.SendText(message);

								ReportError(new ServerException(280, message));
							}
						}

						bool[] accept = new bool[1];

						accept[0] = result == 0;

						owner.ValidateCertificateCore(ByteUtilities.StringToBytes(pemChain),
							subject,
							issuer,
							certificateStatus,
							accept);

						if (!accept[0])
						{
							owner.SendText(peer +
								" certificate verification failed. Aborting connection...");

							var ex = new System.SystemException(peer +
								" certificate verification failed. Connection aborted.");

							CompleteHandshake(ex);

							return false;
						}
					}
					finally
					{
						if (remoteCertificate != IntPtr.Zero)
						{
							CertContextFactory.FreeCertificateContext(remoteCertificate);
						}
					}
				}

				inHandshake = false;
				isDecrypting = isEncrypting = true;

				owner.SendText(GetConnectionInfoText());

				InitStreamSizes();

				CompleteHandshake(null);
			}

			if (status == SEC_I_INCOMPLETE_CREDENTIALS)
			{
				owner.SendText("Client certificate requested from server.");

				return true;
			}

			return bufferedCount > decryptedCount;
		}

		private string GetCertificatePem(IntPtr certificateContext)
		{
			byte[] encoded = PowerShellServer.core.CredentialFactory.GetEncodedCertificate(certificateContext);

			if (encoded == null || encoded.Length == 0)
				throw new Exception();

			byte[] pem = ByteUtilities.AddPemArmor(ByteUtilities.EncodeBase64(encoded), "CERTIFICATE");

			return ByteUtilities.BytesToString(pem);
		}

		private bool DecryptData()
		{
			BufferInfo[] buffers = new BufferInfo[4];
			int status = SspiBufferHelper.DecryptBuffers(buffers, context, receiveBuffer, decryptedCount, bufferedCount);

			if (status == SEC_E_INCOMPLETE_MESSAGE)
			{
				return false;
			}

			if (isWindowsXp || forceAlertCheck)
			{
				if (status == 0)
				{
					for (int i = 1; i < buffers.Length;
						i++)
					{
						if (buffers[i].BufferType == 1u &&
							buffers[i].Size == 0)
						{
							if (receiveBuffer[decryptedCount] == SSL3_RT_ALERT)
							{
								status = SEC_I_CONTEXT_EXPIRED;
							}

							break;
						}
					}
				}
			}

			if (status == SEC_I_CONTEXT_EXPIRED)
			{
				remoteClosed = true;
				isDecrypting = false;

				owner.SendText("Remote end signaled end of session.");

				if (isEncrypting)
				{
					SendShutdown();
				}
			}
			else if (status == SEC_I_RENEGOTIATE)
			{
				renegotiatePending = true;
			}
			else if (status != 0)
			{
				string str = "Error decrypting data: " + NativeMethods.GetErrorMessage(status);

				throw new ServerException(284, str);
			}

			SchannelApi.HandleDecryptedBuffers(receiveBuffer, buffers, ref decryptedCount, ref bufferedCount);

			return isDecrypting == true && bufferedCount > decryptedCount;
		}

		private int VerifyCertificate(IntPtr certificateContext, string serverName, uint authType, ref string statusText,
			ref string subject, ref string issuer, ref string pemChain)
		{
			IntPtr chain = IntPtr.Zero;
			pemChain = ConnectionBase.EmptyText;

			int result = 0;

			subject = PowerShellServer.core.CertificateUtilities.GetSubjectName(certificateContext);
			issuer = PowerShellServer.core.CertificateUtilities.GetIssuerName(certificateContext);

			try
			{
				try
				{
					chain = CertChainApi.GetChain(certificateContext, chainEngineFlags);
				}
				catch (CertificateException ex)
				{
					result = 274;

					Fail(new ServerException(ex));
					return result;
				}

				ProcessInfoBlock policyStatus = new ProcessInfoBlock();

				bool verified = SspiBufferHelper.VerifyCertificateChain(serverName, chain, authType, chainPolicyFlags, ref policyStatus);

				if (!verified)
				{
					result = 275;

					string str = "Cannot verify certificate chain: " + NativeMethods.GetLastErrorMessage();

					Fail(new ServerException(275, str));

					return result;
				}

				result = (int) policyStatus.Status;
				statusText = serverName + " [" + policyStatus.Status.ToString("X8") + "] ";

				switch (policyStatus.Status)
				{
					case 0u:
						statusText = "OK";
						break;

					case 2148081680u:
						statusText += "The certificate or signature has been revoked.";
						break;

					case 2148081683u:
						statusText += "Since the revocation server was offline, the called function was not able to complete the revocation check.";
						break;

					case 2148098052u:
						statusText += "The signature of the certificate cannot be verified.";
						break;

					case 2148098073u:
						statusText += "The certificate's basic constraints are invalid or missing.";
						break;

					default:
						switch (policyStatus.Status - 2148204801u)
						{
							case 0u:
								statusText += "A required certificate is not within its validity period.";
								break;

							case 1u:
								statusText += "The validity periods of the certification chain do not nest correctly.";
								break;

							case 2u:
								statusText += "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
								break;

							case 5u:
								statusText += "A certificate is being used for a non permitted purpose.";
								break;

							case 8u:
								statusText += "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
								break;

							case 9u:
								statusText += "A chain of certificates was not correctly created.";
								break;

							case 11u:
								statusText += "A certificate in the chain has been explicitly revoked by its issuer.";
								break;

							case 12u:
								statusText += "The root certificate is a testing certificate and policy settings disallow test certificates.";
								break;

							case 13u:
								statusText += "The revocation process could not continue. The certificates could not be checked.";
								break;

							case 14u:
								statusText += "The certificate's CN name does not match the passed value.";
								break;

							case 15u:
								statusText += "The certificate is not valid for the requested usage.";
								break;
							default:
								statusText += "(unknown status code)";
								break;
						}
						break;
				}

				if (checkChain && chain != IntPtr.Zero)
				{
					IntPtr simpleChain = CertChainApi.GetSimpleChains(chain);
					int chainCount = CertChainApi.GetSimpleChainCount(chain);
					int chainIndex = 0;

					while(chainIndex < chainCount)
					{
						IntPtr element = CertChainApi.GetFirstElement(simpleChain);
						int elementCount = CertChainApi.GetElementCount(simpleChain);
						int elementIndex = 0;

						while(elementIndex < elementCount &&
							CertChainApi.GetCertificate(element) != IntPtr.Zero)
						{
							IntPtr elementCertificate = CertChainApi.GetCertificate(element);

							if (pemChain.Length > 0)
								pemChain += "\r\n";

							pemChain += GetCertificatePem(elementCertificate);
							element = CertChainApi.NextElement(element);
							elementIndex++;
						}

						simpleChain = CertChainApi.NextSimpleChain(simpleChain);
						chainIndex++;
					}
				}
				else
				{
					pemChain = GetCertificatePem(certificateContext);
				}
			}
			finally
			{
				if (chain != IntPtr.Zero)
				{
					CertContextFactory.FreeCertificateChain(chain);
				}
			}

			return result;
		}

		private void InitStreamSizes()
		{
			SslStreamSizes sizes = new SslStreamSizes();
			int status = SspiBufferHelper.QueryStreamSizes(context, ref sizes);

			if (status != 0)
			{
				Fail(new System.SystemException(
					"Could not retrieve needed SSL parameters from the system: 0x" +
					status.ToString("x")));

				return;
			}

			headerSize = sizes.Header;
			maxMessageSize = sizes.MaximumMessage;
			trailerSize = sizes.Trailer;

			try
			{
				sendBuffer = new byte[headerSize + maxMessageSize + trailerSize];
			}
			catch (System.SystemException ex)
			{
				Fail(ex);
			}
		}

		private void ReportError(Exception error)
		{
			ServerException ex;

			if (error is ServerException)
				ex = (ServerException) error;
			else
				ex = new ServerException(error);

			if (channel != null)
				channel.OnAbort(ex);

			if (owner != null)
			{
				var connection = (owner as ConnectionBase);

				if (connection != null)
				{
					connection.Report(ex.ErrorCode(), error.Message);
				}
			}
		}

		private void SendToken(BufferInfo token)
		{
			byte[] data = SspiBufferHelper.CopyBufferBytes(token);

			if (channel != null)
			{
				channel.SendCounted(data, 0, data.Length, 1,
					data.Length);
			}
		}

		private void DeleteContext()
		{
			if (context != null)
			{
				CertContextFactory.DeleteSecurityContext(context);

				context = null;
			}
		}

		private void SendShutdown()
		{
			if (isEncrypting == false)
				return;

			BufferInfo token = new BufferInfo();
			uint contextAttributes = 0u;
			ulong expiry = 0uL;

			if (SspiBufferHelper.ApplySequenceNumber(ref token, ref context) < 0)
				return;

			uint flags = 4u;

			flags |= 8u;
			flags |= 16u;
			flags |= 256u;
			flags |= 16384u;
			flags |= 32768u;

			int status = SspiBufferHelper.InitializeContextCore(credentials,
				targetHost,
				flags,
				ref contextAttributes,
				ref expiry,
				ref context,
				ref token);

			if (status >= 0 &&
				SspiBufferHelper.GetBufferPointer(token) != IntPtr.Zero &&
				token.Size != 0)
			{
				try
				{
					SendToken(token);
				}
				finally
				{
					SspiBufferHelper.FreeBuffer(token);
				}
			}

			isEncrypting = false;
		}

		public void TryShutdown()
		{
			try
			{
				SendShutdown();
			}
			catch (Exception ex)
			{
				SetError(ex);
			}
		}

		private void Abort()
		{
			ProxiedSocket2 socket;

			TryShutdown();

			if (owner != null)
			{
				socket = (owner as ProxiedSocket2);

				if (socket != null)
				{
					socket.Disconnect();
				}
			}
		}

		private string GetConnectionInfoText()
		{
			ConnectionInfo info = new ConnectionInfo();

			if (SspiBufferHelper.QueryConnectionInfo(context, ref info) != 0)
				return "Connection info not available.";

			string text = "Negotiated SSL parameters:";

			text += " Protocol: ";

			switch (info.Protocol)
			{
				case 1u:
				case 2u:
					text += "PCT1";
					break;

				case 4u:
				case 8u:
					text += "SSL2";
					break;

				case 16u:
				case 32u:
					text += "SSL3";
					break;

				case 64u:
					text += "TLS1";
					break;

				case 128u:
					text += "TLS1";
					break;

				case 256u:
				case 512u:
					text += "TLS1.1";
					break;

				case 1024u:
				case 2048u:
					text += "TLS1.2";
					break;

				default:
					text += info.Protocol.ToString("X8");
					break;
			}

			text += " Cipher: ";

			switch (info.Cipher)
			{
				case 26113:
				case 26124:
					text += "DES";
					break;

				case 26114:
					text += "RC2";
					break;

				case 26115:
					text += "Triple DES";
					break;

				case 26126:
				case 26127:
				case 26128:
				case 26129:
					text += "AES";
					break;

				case 26625:
					text += "RC4";
					break;

				case 26122:
					text += "Skipjack";
					break;

				default:
					text += info.Cipher.ToString("X4");
					break;
			}

			text += " Cipher strength: " + info.CipherStrength;

			text += " Hash: ";

			switch (info.Hash)
			{
				case 32771:
					text += "MD5";
					break;

				case 32772:
					text += "SHA";
					break;

				case 32780:
					text += "SHA256";
					break;

				default:
					text += info.Hash.ToString("X4");
					break;
			}

			text += " Hash strength: " + info.HashStrength.ToString("X8");

			text += " Key exchange: ";

			switch (info.Exchange)
			{
				case 9216:
				case 41984:
					text += "RSA";
					break;

				case 43522:
					text += "DH Ephemeral";
					break;

				case 43524:
					text += "KEA";
					break;

				default:
					text += info.Exchange.ToString("X4");
					break;
			}

			text += " Key exchange strength: " + info.ExchangeStrength;

			return text;
		}

		private void Fail(Exception error)
		{
			throw error;
		}

		private void CompleteHandshake(Exception error)
		{
			ServerException ex = null;

			if (error != null)
			{
				if (error is ServerException)
					ex = (ServerException) error;
				else
					ex = new ServerException(error);
			}

			if (owner != null)
			{
				var socket = (owner as ProxiedSocket2);

				if (socket != null)
				{
					socket.OnSslNegotiated(ex);
				}
			}

			if (channel != null)
				channel.OnIdle();
		}
	}
}

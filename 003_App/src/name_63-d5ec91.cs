using System;
using System.IO;
using System.Security.Cryptography;

namespace App.Text {

	internal sealed class FileTransferClient : KerberosSession, XmlSink
	{
		public FileTransferClient(object owner, object settings) : base(owner, settings)
		{
			bool cond = owner is IProviderContext;
			if (cond)
			{
				this.providerContext = (IProviderContext)owner;
			}
		}

		public override void BindSink(object target)
		{
			bool cond = target is IProviderContext;
			if (cond)
			{
				this.providerContext = (IProviderContext)target;
			}
			base.BindSink(target);
		}

		public string GetHostName2()
		{
			string result = this.charset;
			return result;
		}

		public void IsValidHost(string value)
		{
			this.charset = value;
		}

		public SessionStore IsHandshaking()
		{
			bool flag = this.sessionIndex >= this.pendingSessions.CountItems();
			if (flag)
			{
				return null;
			}
			return (SessionStore)this.pendingSessions.GetElement(this.sessionIndex);
		}

		public void SetHostName(string value)
		{
			this.localPath = value;
		}

		public void SetPrincipalName(string value)
		{
			this.remotePath = value;
		}

		public void SetCompressionList(string value)
		{
			this.password = value;
		}

		public void SetRestartOffset(long value)
		{
			this.offset = ((value < 0L) ? 0L : value);
		}

		public void Connect(string host, int port)
		{
			bool cond = this.serverAddress != null && this.serverAddress.Length > 0;
			if (cond)
			{
				this.SetErrorMessage("<SOCKS SERVER NOT SET>" + this.serverAddress);
			}
			int mode = base.GetBufferSize();
			bool cond2 = mode == 1;
			if (cond2)
			{
				throw new CodecException(702, "<STARTTLS NOT ENABLED>");
			}
			bool cond3 = mode == 4;
			if (cond3)
			{
				throw new CodecException(702, "<STARTTLS NOT SANCTIONED>");
			}
			base.Connect(host, port);
			try
			{
				this.dataChannel = null;
				this.controlChannel = base.SetHashList("FTP");
				base.ForwardCredentials(this.controlChannel, "xyzzy", 80, 24, false, "");
				this.RequestTicket(this.controlChannel, "xyzzy", "");
			}
			catch (CodecException ex)
			{
				this.CloseSilently();
				throw ex;
			}
		}

		public override void Restart()
		{
			bool cond = this.controlChannel == null || this.controlChannel.Length <= 0;
			if (cond)
			{
				base.RestartCore();
			}
			else
			{
				byte[] bytes = new byte[]
				{
					3
				};
				try
				{
					this.SendToHost(this.controlChannel, bytes);
				}
				catch (Exception)
				{
				}
				this.completed = true;
			}
		}

		public void CloseSilently()
		{
			base.IsRetrying();
			this.controlChannel = (this.dataChannel = null);
		}

		public void GetBufferSize()
		{
			nsoftware.Sys.Internal.Public.SystemIPHlpAPI.X(this.pendingSessions, 293, 256);
			this.sessionIndex = 0;
		}

		public void SetCipherList(string command)
		{
			this.EnsureIdle();
			this.RunCommand(command);
		}

		private void RunCommand(string command)
		{
			bool connected = false;
			bool flag = !((TlsConnection)this).IsHandshaking();
			if (flag)
			{
				this.Connect(((SecureSocketBase)this).GetHostName2(), ((SecureSocketBase)this).IsHandshaking());
				connected = true;
			}
			try
			{
				this.SetState(1);
				this.SendCommandText(command);
			}
			finally
			{
				this.parser = null;
				this.SetState(1);
				if (connected)
				{
					this.CloseSilently();
				}
			}
			bool flag3 = this.LastError != null;
			if (flag3)
			{
				throw this.LastError;
			}
		}

		public void SetSourceStream(BufferedStreamBase stream)
		{
			this.sourceStream = stream;
		}

		public void IsEncrypted()
		{
			this.EnsureIdle();
			bool connected = false;
			bool flag = !((TlsConnection)this).IsHandshaking();
			if (flag)
			{
				this.Connect(((SecureSocketBase)this).GetHostName2(), ((SecureSocketBase)this).IsHandshaking());
				connected = true;
			}
			try
			{
				this.SetState(2);
				this.UploadFile();
				bool flag3 = this.LastError != null;
				if (flag3)
				{
					throw this.LastError;
				}
			}
			finally
			{
				this.SetState(1);
				if (connected)
				{
					this.CloseSilently();
				}
			}
		}

		private void UploadFile()
		{
			this.dataChannel = null;
			BufferedStreamBase fileStream = null;
			try
			{
				try
				{
					this.completed = false;
					fileStream = new FileReadStream(this.localPath);
					fileStream.Seek(this.offset);
					bool flag = this.password != null && this.password.Length > 0;
					if (flag)
					{
						try
						{
							byte[] rgbKey = new byte[32];
							byte[] rgbIV = new byte[16];
							AesEngine engine = new AesEngine();
							engine.b(this.password);
							engine.Q(0, rgbKey, rgbIV, false);
							BlockEncryptor symmetricAlgorithm = new BlockEncryptor(rgbKey, rgbIV, CipherMode.ECB, PaddingMode.PKCS7);
							fileStream = new CryptoReadStream(fileStream, symmetricAlgorithm);
						}
						catch (Exception)
						{
							throw new CodecException(2801, "<ENCRYPTION SETUP FAILED>");
						}
					}
					this.SetSourceStream(fileStream);
					this.OpenUploadChannel();
					bool flag2 = this.LastError == null;
					if (flag2)
					{
						byte[] array = new byte[4096];
						int count;
						while ((count = this.sourceStream.Read(array, 0, array.Length)) > 0)
						{
							this.SendToHost(this.dataChannel, BinaryCodec.Slice(array, 0, count));
						}
					}
				}
				catch (IOException ex)
				{
					throw new CodecException(ex);
				}
			}
			finally
			{
				bool flag3 = fileStream != null;
				if (flag3)
				{
					try
					{
						fileStream.Close();
					}
					catch (IOException)
					{
					}
					this.SetSourceStream(null);
				}
				bool flag4 = this.dataChannel != null;
				if (flag4)
				{
					try
					{
						this.CloseSession(this.dataChannel);
					}
					catch (Exception)
					{
					}
					this.dataChannel = null;
				}
			}
		}

		private void OpenUploadChannel()
		{
			this.dataChannel = base.SetHashList("STOR");
			this.RequestTicket(this.dataChannel, "ST", "");
			PacketBuffer stream = new PacketBuffer();
			stream.WriteByteValue(0);
			stream.WriteEncodedString(this.remotePath, BinaryCodec.DefaultKey);
			stream.WriteInt64(this.offset);
			this.awaitingStatus = true;
			this.SendToHost(this.dataChannel, stream.ToArray());
			while (this.awaitingStatus && !this.completed)
			{
				((LogWriter)this).ScheduleDelay();
				bool flag = !((TlsConnection)this).IsHandshaking();
				if (flag)
				{
					throw new CodecException(1502, "<STAT NOT SANCTIONED>");
				}
			}
		}

		public void SetDestinationStream(BufferedStreamBase stream)
		{
			this.destinationStream = stream;
		}

		public void GetBufferCount()
		{
			this.EnsureIdle();
			bool connected = false;
			bool flag = !((TlsConnection)this).IsHandshaking();
			if (flag)
			{
				this.Connect(((SecureSocketBase)this).GetHostName2(), ((SecureSocketBase)this).IsHandshaking());
				connected = true;
			}
			try
			{
				this.SetState(3);
				this.DownloadFile();
			}
			finally
			{
				this.SetState(1);
				if (connected)
				{
					this.CloseSilently();
				}
			}
		}

		private void DownloadFile()
		{
			this.dataChannel = null;
			BufferedStreamBase fileStream = null;
			try
			{
				try
				{
					this.completed = false;
					fileStream = new FileWriteStream(this.localPath, this.offset > 0L);
					bool flag = this.password != null && this.password.Length > 0;
					if (flag)
					{
						try
						{
							byte[] rgbKey = new byte[32];
							byte[] rgbIV = new byte[16];
							AesEngine engine = new AesEngine();
							engine.b(this.password);
							engine.Q(0, rgbKey, rgbIV, false);
							AesOptions symmetricAlgorithm = new AesOptions(rgbKey, rgbIV, CipherMode.ECB, PaddingMode.PKCS7);
							fileStream = new CryptoWriteStream(fileStream, symmetricAlgorithm);
						}
						catch (Exception)
						{
							throw new CodecException(2801, "<DECRYPTION SETUP FAILED>");
						}
					}
					this.SetDestinationStream(fileStream);
					this.OpenDownloadChannel();
					while (!this.completed)
					{
						((LogWriter)this).ScheduleDelay();
						bool flag2 = !((TlsConnection)this).IsHandshaking();
						if (flag2)
						{
							throw new CodecException(1502, "<FAT NOT SANCTIONED>");
						}
					}
					this.destinationStream.Flush();
				}
				catch (IOException ex)
				{
					throw new CodecException(ex);
				}
			}
			finally
			{
				bool flag3 = fileStream != null;
				if (flag3)
				{
					try
					{
						fileStream.Close();
					}
					catch (IOException)
					{
					}
					this.SetDestinationStream(null);
				}
				bool flag4 = this.dataChannel != null;
				if (flag4)
				{
					try
					{
						this.CloseSession(this.dataChannel);
					}
					catch (Exception)
					{
					}
					this.dataChannel = null;
				}
			}
		}

		private void OpenDownloadChannel()
		{
			this.dataChannel = base.SetHashList("APPE");
			this.RequestTicket(this.dataChannel, "AP", "");
			PacketBuffer fu = new PacketBuffer();
			fu.WriteByteValue(0);
			fu.WriteEncodedString(this.remotePath, BinaryCodec.DefaultKey);
			fu.WriteInt64(this.offset);
			this.awaitingStatus = true;
			this.SendToHost(this.dataChannel, fu.ToArray());
		}

		protected internal override string FormatTemplate(CommandLineParser parser)
		{
			bool flag = parser.MatchesPath("AllowAutoAborting");
			if (flag)
			{
				if (parser.HasNoArguments())
				{
					return "127.0.0.1" + this.clearOnQueue;
				}
				this.clearOnQueue = parser.CheckExecutable();
				return "";
			}
			bool flag2 = parser.MatchesPath("ExternalIP");
			if (flag2)
			{
				if (parser.HasNoArguments())
				{
					return this.GetHostName2();
				}
				this.IsValidHost(parser.GetArgumentString());
				return "";
			}
			bool flag3 = parser.MatchesPath("ListenPort");
			if (flag3)
			{
				if (parser.HasNoArguments())
				{
					return this.serverAddress;
				}
				this.serverAddress = parser.GetArgumentString();
				return "";
			}
			return base.FormatTemplate(parser);
		}

		private void SetState(int value)
		{
			this.state = value;
			bool flag = value == 1;
			if (flag)
			{
				this.LastError = null;
			}
		}

		private void EnsureIdle()
		{
			bool flag = this.state != 1;
			if (flag)
			{
				throw new CodecException(143, "<CLONE NOT SANCTIONED>");
			}
		}

		private void SendCommandText(string command)
		{
			this.GetBufferSize();
			this.completed = false;
			this.parser = new XmlParser(this, this);
			this.parser.SetSuppressed(false);
			bool flag = command != null && command.Length != 0;
			if (flag)
			{
				byte[] bytes = BinaryCodec.ReadProtectedFile(command + "SITE SPSMODE FXP", this.charset);
				this.SendToHost(this.controlChannel, bytes);
				while (!this.completed)
				{
					((LogWriter)this).ScheduleDelay();
					bool flag3 = !((TlsConnection)this).IsHandshaking();
					if (flag3)
					{
						throw new CodecException(1502, "<SITE SPSMODE FXP NOT SANCTIONED>");
					}
				}
			}
		}

		private void ReadRequiresReply(ObjectList nodes)
		{
			this.session = new SessionStore();
			for (int i = 0; i < nodes.CountItems(); i++)
			{
				ServerEndpoint node = (ServerEndpoint)nodes.GetElement(i);
				bool flag = node.GetHost() == "Requires";
				if (flag)
				{
					this.session.SetKey(node.GetScheme());
					return;
				}
			}
		}

		private void ReadPassiveReply(ObjectList nodes)
		{
			this.session = new SessionStore();
			for (int i = 0; i < nodes.CountItems(); i++)
			{
				ServerEndpoint node = (ServerEndpoint)nodes.GetElement(i);
				bool flag = node.GetHost() == "EnterPasssiveMode";
				if (flag)
				{
					this.session.SetKey(node.GetScheme());
				}
				else
				{
					bool flag2 = node.GetHost() == "FeatAddr";
					if (flag2)
					{
						this.session.SetName(node.GetScheme());
					}
				}
			}
		}

		private void ReadExtendedReply(ObjectList nodes)
		{
			SessionEntry entry = new SessionEntry();
			for (int i = 0; i < nodes.CountItems(); i++)
			{
				ServerEndpoint node = (ServerEndpoint)nodes.GetElement(i);
				bool flag = node.GetHost() == "EnterExtendedPassiveTcpInfo";
				if (flag)
				{
					entry.SetKey(node.GetScheme());
				}
				else
				{
					bool flag2 = node.GetHost() == "enterExtendedPassiveIPv6Info";
					if (flag2)
					{
						entry.SetName(node.GetScheme());
					}
					else
					{
						bool flag3 = node.GetHost() == "EnterExtendedPassiveUdpInfo";
						if (flag3)
						{
							entry.SetActive(BinaryCodec.TextEquals("EnterExtendedPassiveUdpInfo", node.GetScheme()));
						}
						else
						{
							bool flag4 = node.GetHost() == "EnterExtendedPassiveUdp6Info";
							if (flag4)
							{
								entry.SetValue(node.GetScheme());
							}
						}
					}
				}
			}
			this.session.Register(entry);
		}

		private void ReadErrorReply(ObjectList nodes)
		{
			string text = "";
			string text2 = "";
			for (int i = 0; i < nodes.CountItems(); i++)
			{
				ServerEndpoint node = (ServerEndpoint)nodes.GetElement(i);
				bool flag = node.GetHost() == "PassiveIsExtended";
				if (flag)
				{
					text = node.GetScheme();
				}
				else
				{
					bool flag2 = node.GetHost() == "ExtendedPassiveAddress";
					if (flag2)
					{
						text2 = node.GetScheme();
					}
				}
			}
			string str = text + "1" + text2;
			this.OnReport(1503, str);
			this.LastError = new CodecException(1503, str);
		}

		private void EnqueueSession(SessionStore session)
		{
			bool flag = this.clearOnQueue;
			if (flag)
			{
				this.GetBufferSize();
			}
			ListHelper.X(this.pendingSessions, session, 188, 148);
			this.SendCommandPair(session.GetKey(), session.GetName());
		}

		protected internal override void NotifyTicketEvent(string name, string value, string kind, string[] result, bool flag)
		{
			result[0] = "127.0.0.1";
		}

		protected internal override void LogEvent(string message)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.Xp(message);
			}
		}

		protected internal override void StoreTicket(byte[] data, string name, string kind, bool[] result)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.p(data, name, kind, result);
			}
		}

		public override void Notify(int code, string message)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.z(code, message);
			}
		}

		public override void Emit(string name, int code, string value, string extra)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.p(name, code, value);
			}
		}

		public override void OnStatus(int code, string message)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.JQ(code, message);
			}
			base.OnStatus(code, message);
		}

		public override void OnReport(int code, string message)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.s(code, message);
			}
		}

		protected internal override void HandleRecord(ChunkWriter record, PacketBuffer buffer)
		{
			try
			{
				if (this.completed)
				{
					return;
				}
				bool flag2 = this.state == 3;
				if (flag2)
				{
					if (this.awaitingStatus)
					{
						buffer.ReadInt32();
						int code = buffer.ReadByte();
						if (code == 99)
						{
							string message = "<DOWNLOAD FAILED> " + buffer.ReadString();
							this.LastError = new CodecException(1504, message);
							this.completed = true;
						}
						this.awaitingStatus = false;
					}
					else
					{
						byte[] data = buffer.ReadBlock();
						this.destinationStream.WriteBlock(data, 0, data.Length);
					}
					return;
				}
				bool flag3 = this.state == 2;
				if (flag3)
				{
					if (this.awaitingStatus)
					{
						buffer.ReadInt32();
						int code = buffer.ReadByte();
						if (code == 99)
						{
							string message = "<UPLOAD FAILED> " + buffer.ReadString();
							this.LastError = new CodecException(1504, message);
							this.completed = true;
						}
						this.awaitingStatus = false;
					}
					return;
				}
				byte[] reply = buffer.ReadBlock();
				if (reply == null || reply.Length == 0)
				{
					return;
				}
				string text = BinaryCodec.DecodeSafe(reply, this.charset);
				if (text == null || this.parser == null)
				{
					return;
				}
				this.parser.EmitString(text);
				if (BlockCipherBase.Q(text, "", 431, 394))
				{
					this.completed = true;
				}
			}
			catch (IOException ex)
			{
				this.LastError = new CodecException(ex);
			}
		}

		protected internal override void ProcessIncoming(ChunkWriter record)
		{
			this.awaitingStatus = false;
			this.completed = true;
		}

		public void SendCommandPair(string key, string name)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.JJ(key, name);
			}
		}

		public void DispatchReply(string name, string code, string text, bool isEmpty)
		{
			ObjectList nodes = this.parser.GetPendingNodes();
			if (code == ExtendedReplyCode)
			{
				this.ReadRequiresReply(nodes);
			}
			else if (code == IntReplyCode)
			{
				this.ReadPassiveReply(nodes);
			}
			else if (code == PassiveReplyCode)
			{
				this.ReadExtendedReply(nodes);
			}
			else if (code == ErrorReplyCode)
			{
				this.ReadErrorReply(nodes);
			}
		}

		public void HandleReply(string name, string code, string text, bool isEmpty)
		{
			if (code == ExtendedReplyCode || code == IntReplyCode)
			{
				this.EnqueueSession(this.session);
			}
			else if (code == FinalReplyCode)
			{
				this.completed = true;
			}
		}

		public void OnRawData(byte[] data)
		{
		}

		public void OnStatus(string message)
		{
		}

		public void OnMessage(string message)
		{
		}

		public void OnListing(string name, string[] values)
		{
		}

		public void OnDirectory(string message)
		{
		}

		public void OnError(string message)
		{
		}

		public void OnProgress(string message)
		{
		}

		public void OnResponse(string name, string value)
		{
		}

		public void OnNotice(string name, string value)
		{
		}

		private IProviderContext providerContext;

		private ObjectList pendingSessions = new ObjectList();

		private int sessionIndex = 0;

		private bool clearOnQueue = false;

		private string controlChannel;

		private string serverAddress = "127.0.0.1";

		private string charset = "0.0.0.0";

		private string localPath = "";

		private string remotePath = "";

		private string password = "";

		private long offset = 0L;

		private string dataChannel;

		private bool completed;

		private XmlParser parser;

		private SessionStore session;

		private BufferedStreamBase destinationStream;

		private BufferedStreamBase sourceStream;

		private bool awaitingStatus;

		private int state = 1;

		private static string FinalReplyCode = "*";

		private static string PassiveReplyCode = "227";

		private static string ExtendedReplyCode = "229";

		private static string IntReplyCode = "int";

		private static string ErrorReplyCode = "EPSV";
	}
}

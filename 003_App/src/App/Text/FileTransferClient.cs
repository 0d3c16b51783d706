using System;
using System.IO;
using System.Security.Cryptography;
using PowerShellServer.core;
using ServerEndpoint = PowerShellServer.core.Attribute;

namespace App.Text {

	internal sealed class FileTransferClient : SshClient, ParseHandler
	{
		public FileTransferClient(object owner, object settings) : base(owner, settings)
		{
			bool cond = owner is IProviderContext;
			if (cond)
			{
				this.providerContext = (IProviderContext)owner;
			}
		}

		public override void AttachListener(object target)
		{
			bool cond = target is IProviderContext;
			if (cond)
			{
				this.providerContext = (IProviderContext)target;
			}
			base.AttachListener(target);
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
			return (SessionStore)this.pendingSessions.GetAt(this.sessionIndex);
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
				this.SetLocalVersionString("SSH-2.0-" + this.serverAddress);
			}
			int mode = base.GetAuthMode();
			bool cond2 = mode == 1;
			if (cond2)
			{
				throw new CodecException(702, "Authentication mode not supported.");
			}
			bool cond3 = mode == 4;
			if (cond3)
			{
				throw new CodecException(702, "Authentication mode not supported.");
			}
			base.ConnectTo2(host, port);
			try
			{
				this.dataChannel = null;
				this.controlChannel = base.RunCommand("session");
				base.OpenTerminal(this.controlChannel, "PowerShellServerCmdlet", 80, 24, false, "");
				this.StartSubsystem(this.controlChannel, "shell", "");
			}
			catch (CodecException ex)
			{
				this.CloseSilently();
				throw ex;
			}
		}

		public override void Interrupt()
		{
			bool cond = this.controlChannel == null || this.controlChannel.Length <= 0;
			if (cond)
			{
				base.InterruptCore();
			}
			else
			{
				byte[] bytes = new byte[]
				{
					3
				};
				try
				{
					this.SendChannelBytesById(this.controlChannel, bytes);
				}
				catch (Exception)
				{
				}
				this.completed = true;
			}
		}

		public void CloseSilently()
		{
			base.Disconnect2();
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
			bool flag = !this.IsConnected();
			if (flag)
			{
				this.Connect(this.GetRemoteHost(), this.GetRemotePort());
				connected = true;
			}
			try
			{
				this.SetState(1);
				this.SendCommandText(command);
				bool flag3 = this.PendingError != null;
				if (flag3)
				{
					throw this.PendingError;
				}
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
		}

		public void SetSourceStream(BufferedStreamBase stream)
		{
			this.sourceStream = stream;
		}

		public void IsEncrypted()
		{
			this.EnsureIdle();
			bool connected = false;
			bool flag = !this.IsConnected();
			if (flag)
			{
				this.Connect(this.GetRemoteHost(), this.GetRemotePort());
				connected = true;
			}
			try
			{
				this.SetState(2);
				this.UploadFile();
				bool flag3 = this.PendingError != null;
				if (flag3)
				{
					throw this.PendingError;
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
							throw new CodecException(2801, "Cannot set up the file encryption.");
						}
					}
					this.SetSourceStream(fileStream);
					this.OpenUploadChannel();
					bool flag2 = this.PendingError == null;
					if (flag2)
					{
						byte[] array = new byte[4096];
						int count;
						while ((count = this.sourceStream.Read(array, 0, array.Length)) > 0)
						{
							this.SendChannelBytesById(this.dataChannel, ByteUtilities.k(array, 0, count));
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
						this.CloseChannelById(this.dataChannel);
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
			this.dataChannel = base.RunCommand("session");
			this.StartSubsystem(this.dataChannel, "ps-put-file", "");
			ByteWriter stream = new ByteWriter();
			stream.WriteByte(0);
			stream.a(this.remotePath, ByteUtilities.awm);
			stream.WriteLong(this.offset);
			this.awaitingStatus = true;
			this.SendChannelBytesById(this.dataChannel, stream.e());
			while (this.awaitingStatus && !this.completed)
			{
				this.WaitForTimeout();
				bool flag = !this.IsConnected();
				if (flag)
				{
					throw new CodecException(1502, "Connection lost.");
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
			bool flag = !this.IsConnected();
			if (flag)
			{
				this.Connect(this.GetRemoteHost(), this.GetRemotePort());
				connected = true;
			}
			try
			{
				this.SetState(3);
				this.DownloadFile();
				bool flag3 = this.PendingError != null;
				if (flag3)
				{
					throw this.PendingError;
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
							throw new CodecException(2801, "Cannot set up the file decryption.");
						}
					}
					this.SetDestinationStream(fileStream);
					this.OpenDownloadChannel();
					while (!this.completed)
					{
						this.WaitForTimeout();
						bool flag2 = !this.IsConnected();
						if (flag2)
						{
							throw new CodecException(1502, "Connection lost.");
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
						this.CloseChannelById(this.dataChannel);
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
			this.dataChannel = base.RunCommand("session");
			this.StartSubsystem(this.dataChannel, "ps-get-file", "");
			ByteWriter fu = new ByteWriter();
			fu.WriteByte(0);
			fu.a(this.remotePath, ByteUtilities.awm);
			fu.WriteLong(this.offset);
			this.awaitingStatus = true;
			this.SendChannelBytesById(this.dataChannel, fu.e());
		}

		protected internal override string GetConfigProperty(AuthOptions parser)
		{
			bool flag = parser.a("AllowAutoAborting");
			if (flag)
			{
				if (parser.b())
				{
					return "" + this.clearOnQueue;
				}
				this.clearOnQueue = parser.h();
				return "";
			}
			bool flag2 = parser.a("ExternalIP");
			if (flag2)
			{
				if (parser.b())
				{
					return this.GetHostName2();
				}
				this.IsValidHost(parser.f());
				return "";
			}
			bool flag3 = parser.a("ListenPort");
			if (flag3)
			{
				if (parser.b())
				{
					return this.serverAddress;
				}
				this.serverAddress = parser.f();
				return "";
			}
			return base.GetConfigProperty(parser);
		}

		private void SetState(int value)
		{
			this.state = value;
			bool flag = value == 1;
			if (flag)
			{
				this.PendingError = null;
			}
		}

		private void EnsureIdle()
		{
			bool flag = this.state != 1;
			if (flag)
			{
				throw new CodecException(143, "The component is busy.");
			}
		}

		private void SendCommandText(string command)
		{
			this.GetBufferSize();
			this.completed = false;
			this.parser = new XmlTextParser(this, this);
			this.parser.SetBuildDom(false);
			bool flag = command != null && command.Length != 0;
			if (flag)
			{
				byte[] bytes = ByteUtilities.EncodeCharset(command + "\n", this.charset);
				this.SendChannelBytesById(this.controlChannel, bytes);
				while (!this.completed)
				{
					this.WaitForTimeout();
					bool flag3 = !this.IsConnected();
					if (flag3)
					{
						throw new CodecException(1502, "Connection lost.");
					}
				}
			}
		}

		private void ReadRequiresReply(PowerShellServer.core.ObjectList nodes)
		{
			this.session = new SessionStore();
			for (int i = 0; i < nodes.CountItems(); i++)
			{
				ServerEndpoint node = (ServerEndpoint)nodes.GetAt(i);
				bool flag = node.GetHost() == "Type";
				if (flag)
				{
					this.session.SetKey(node.GetScheme());
					return;
				}
			}
		}

		private void ReadPassiveReply(PowerShellServer.core.ObjectList nodes)
		{
			this.session = new SessionStore();
			for (int i = 0; i < nodes.CountItems(); i++)
			{
				ServerEndpoint node = (ServerEndpoint)nodes.GetAt(i);
				bool flag = node.GetHost() == "Type";
				if (flag)
				{
					this.session.SetKey(node.GetScheme());
				}
				else
				{
					bool flag2 = node.GetHost() == "Value";
					if (flag2)
					{
						this.session.SetName(node.GetScheme());
					}
				}
			}
		}

		private void ReadExtendedReply(PowerShellServer.core.ObjectList nodes)
		{
			SessionEntry entry = new SessionEntry();
			for (int i = 0; i < nodes.CountItems(); i++)
			{
				ServerEndpoint node = (ServerEndpoint)nodes.GetAt(i);
				bool flag = node.GetHost() == "Name";
				if (flag)
				{
					entry.SetKey(node.GetScheme());
				}
				else
				{
					bool flag2 = node.GetHost() == "Type";
					if (flag2)
					{
						entry.SetName(node.GetScheme());
					}
					else
					{
						bool flag3 = node.GetHost() == "IsNull";
						if (flag3)
						{
							entry.SetActive(ByteUtilities.d("true", node.GetScheme()));
						}
						else
						{
							bool flag4 = node.GetHost() == "Value";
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

		private void ReadErrorReply(PowerShellServer.core.ObjectList nodes)
		{
			string text = "";
			string text2 = "";
			for (int i = 0; i < nodes.CountItems(); i++)
			{
				ServerEndpoint node = (ServerEndpoint)nodes.GetAt(i);
				bool flag = node.GetHost() == "Code";
				if (flag)
				{
					text = node.GetScheme();
				}
				else
				{
					bool flag2 = node.GetHost() == "Message";
					if (flag2)
					{
						text2 = node.GetScheme();
					}
				}
			}
			string str = text + ": " + text2;
			this.Report(1503, str);
			this.PendingError = new CodecException(1503, str);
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

		protected internal override void PromptKeyboardInteractive(string name, string value, string kind, string[] result, bool flag)
		{
			result[0] = base.GetPassword();
		}

		protected internal override void LogMessage(string message)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.WriteMessage(message);
			}
		}

		protected internal override void PromptHostKeyFingerprint(byte[] data, string name, string kind, bool[] result)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.TryDecrypt(data, name, kind, result);
			}
		}

		public override void FireStatus(int code, string message)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.WriteRecord(code, message);
			}
		}

		public override void FireLog(string name, int code, string value, string extra)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.WriteNamedValue(name, code, value);
			}
		}

		public override void FireDisconnect(int code, string message)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.WriteLabeledValue(code, message);
			}
			base.FireDisconnect(code, message);
		}

		public override void Report(int code, string message)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.WriteError(code, message);
			}
		}

		protected internal override void OnChannelData(SshChannel record, ByteWriter buffer)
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
						buffer.ReadInt();
						int code = buffer.ReadByte();
						if (code == 99)
						{
							string message = "Download failed: " + buffer.ReadString();
							this.PendingError = new CodecException(1504, message);
							this.completed = true;
						}
						this.awaitingStatus = false;
					}
					else
					{
						byte[] data = buffer.m();
						this.destinationStream.WriteBlock(data, 0, data.Length);
					}
					return;
				}
				bool flag3 = this.state == 2;
				if (flag3)
				{
					if (this.awaitingStatus)
					{
						buffer.ReadInt();
						int code = buffer.ReadByte();
						if (code == 99)
						{
							string message = "Upload failed: " + buffer.ReadString();
							this.PendingError = new CodecException(1504, message);
							this.completed = true;
						}
						this.awaitingStatus = false;
					}
					return;
				}
				byte[] reply = buffer.m();
				if (reply == null || reply.Length == 0)
				{
					return;
				}
				string text = ByteUtilities.DecodeCharset(reply, this.charset);
				if (text == null || this.parser == null)
				{
					return;
				}
				this.parser.AppendRawText(text);
				if (BlockCipherBase.Q(text, "</PSResult>", 431, 394))
				{
					this.completed = true;
				}
			}
			catch (IOException ex)
			{
				this.PendingError = new CodecException(ex);
			}
		}

		protected internal override void OnChannelClosed(SshChannel record)
		{
			this.awaitingStatus = false;
			this.completed = true;
		}

		public void SendCommandPair(string key, string name)
		{
			bool flag = this.providerContext != null;
			if (flag)
			{
				this.providerContext.WriteKeyValue(key, name);
			}
		}

		public void DispatchReply(string name, string code, string text, bool isEmpty)
		{
			PowerShellServer.core.ObjectList nodes = this.parser.CurrentAttributes();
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

		private string serverAddress = "";

		private string charset = "";

		private string localPath = "";

		private string remotePath = "";

		private string password = "";

		private long offset = 0L;

		private string dataChannel;

		private bool completed;

		private XmlTextParser parser;

		private SessionStore session;

		private BufferedStreamBase destinationStream;

		private BufferedStreamBase sourceStream;

		private bool awaitingStatus;

		private int state = 1;

		private static string FinalReplyCode = "PSResult";

		private static string PassiveReplyCode = "Property";

		private static string ExtendedReplyCode = "Object";

		private static string IntReplyCode = "Scalar";

		private static string ErrorReplyCode = "Error";
	}
}

/*
 * Socket connection classes built on ProxiedSocket2, plus byte-order, upload-record and
 * header-parameter helpers. ClientConnection tags every event it receives with its sessionKey and
 * hands it to the owning SshSessionBase, so one owner can serve many clients. BufferedConnection
 * runs a command/reply exchange: writes go to the socket or to a caller-supplied stream, incoming
 * bytes collect in buffer until the terminator from GetSendBuffer appears, and the text before it
 * becomes responseText. Its Flush methods wait on the base class until FireData sets that text.
 * Transfer bodies are read from fileStream or filePath and written to bodyStream or localPath,
 * with progress counted in bytesWritten.
 */
namespace PowerShellServer.core
{
	using System;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using System.Threading;

	/// <summary>
	/// Per-client connection whose overrides do no work themselves: each one forwards to owner
	/// along with sessionKey, so the owner can tell which client raised the event.
	/// </summary>
	internal class ClientConnection : ProxiedSocket2, System.ICloneable
	{
		private SshSessionBase owner = (SshSessionBase)null;

		/// <summary>
		/// Nonzero only right after construction, and only when sinkAttached was set then. FireData
		/// resets it to zero on the first packet, so at most one packet is ever checked against it.
		/// </summary>
		private int skipCounter = 0;

		protected internal bool isSuspended = false;

		protected internal string sessionKey = (string)null;

		internal ClientConnection(SshSessionBase A_0, Socket A_1, object A_2, string A_3)
			: base(null, A_1, A_2)
		{
			this.owner = A_0;
			// 16 when the base class already has sinkAttached set at construction, otherwise 0.
			// Only the zero/nonzero distinction is read later.
			this.skipCounter = (sinkAttached ? 16 : 0);
			this.sessionKey = A_3;
		}

		public override void SetCursorVisible(bool A_0)
		{
			this.isSuspended = A_0;
		}

		public override bool GetCursorVisible()
		{
			return this.isSuspended;
		}

		public void SendPacket(SourceStream A_0)
		{
			this.SendStream(A_0);
		}

		public string GetSessionKey()
		{
			return this.sessionKey;
		}

		public string GetPeerName()
		{
			return this.GetLocalHost();
		}

		public override void FireStatus(int A_0, string A_1)
		{
			this.owner.OnClientStatus(this.sessionKey, A_0, A_1);
		}

		public override void ByteArrayHelper()
		{
			this.owner.OnClientReady(this.sessionKey);
		}

		/// <summary>
		/// If skipCounter is still set and the first four bytes are 20, 0, 0, 12, that one packet
		/// is dropped and never reaches owner. Every other packet is forwarded. Both branches clear
		/// skipCounter, so the check runs at most once per connection. A_0 must hold at least four
		/// bytes whenever skipCounter is positive.
		/// </summary>
		public override void FireData(byte[] A_0, bool A_1)
		{
			if (this.skipCounter > 0 && A_0[0] == 20 && A_0[1] == 0 && A_0[2] == 0 && A_0[3] == 12)
			{
				this.skipCounter = 0;
			}
			else
			{
				this.skipCounter = 0;
				this.owner.OnClientData(this.sessionKey, A_0, A_1);
			}
		}

		public override void FireDisconnect(int A_0, string A_1)
		{
			this.owner.OnClientDisconnect(this.sessionKey, A_0, A_1);
		}

		public override void Report(int A_0, string A_1)
		{
			this.owner.OnClientReport(this.sessionKey, A_0, A_1);
		}

		public override void ValidateCertificateCore(byte[] A_0, string A_1, string A_2, string A_3, bool[] A_4)
		{
			this.owner.OnClientCertificate(this.sessionKey, A_0, A_1, A_2, A_3, A_4);
		}

		public override void SendText(string A_0)
		{
			this.owner.OnClientText(this.sessionKey, A_0);
		}

		/// <summary>
		/// Cloning always throws, so ClientConnection cannot be copied through ICloneable.
		/// </summary>
		public object Clone()
		{
			throw new ServerException(ConnectionBase.ErrorCode702, "Clone is not supported by Connection.");
		}
	}

	/// <summary>
	/// Writes and reads an integer over a byte range in a fixed byte order. Callers hold the
	/// abstract type, so the two subclasses below can be swapped to change byte order without
	/// changing call sites.
	/// </summary>
	internal abstract class ByteOperation
	{
		public abstract void WriteBlock(long A_0, byte[] A_1, int A_2, int A_3);

		public abstract long ReadBlock(byte[] A_0, int A_1, int A_2);
	}

	/// <summary>
	/// Big-endian strategy; every call delegates to ByteUtilities.
	/// </summary>
	internal class DirectByteOperation : ByteOperation
	{
		public override void WriteBlock(long A_0, byte[] A_1, int A_2, int A_3)
		{
			ByteUtilities.WriteBigEndian(A_0, A_1, A_2, A_3);
		}

		public override long ReadBlock(byte[] A_0, int A_1, int A_2)
		{
			return ByteUtilities.ReadBigEndian(A_0, A_1, A_2);
		}
	}

	/// <summary>
	/// Little-endian strategy with the same argument order as DirectByteOperation.
	/// </summary>
	internal class AlternateByteOperation : ByteOperation
	{
		public override void WriteBlock(long A_0, byte[] A_1, int A_2, int A_3)
		{
			ByteUtilities.WriteLittleEndian(A_0, A_1, A_2, A_3);
		}

		public override long ReadBlock(byte[] A_0, int A_1, int A_2)
		{
			return ByteUtilities.ReadLittleEndian(A_0, A_1, A_2);
		}
	}

	/// <summary>
	/// Plain record of one upload: fileName, contentType, the uploaded flag, size and filePath,
	/// each read back through its own getter.
	/// </summary>
	internal class UploadInfo : CloneableBase
	{
		protected internal string fileName;

		protected internal string contentType;

		protected internal bool uploaded;

		protected internal long size;

		protected internal string filePath;

		public UploadInfo(string A_0, string A_1, bool A_2, long A_3, string A_4)
		{
			this.fileName = A_0;
			this.contentType = A_1;
			this.uploaded = A_2;
			this.size = A_3;
			this.filePath = A_4;
		}

		/// <summary>
		/// Defaults are empty strings, false and 0 rather than null, so the getters never return
		/// null for an UploadInfo built this way.
		/// </summary>
		public UploadInfo()
		{
			this.fileName = "";
			this.contentType = "";
			this.uploaded = false;
			this.size = 0L;
			this.filePath = "";
		}

		public string GetFileName()
		{
			return this.fileName;
		}

		public string GetNewLine()
		{
			return this.contentType;
		}

		public bool GetFrameworkName()
		{
			return this.uploaded;
		}

		public long GetDotNetLabel()
		{
			return this.size;
		}

		public string GetOsMajorVersion()
		{
			return this.filePath;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy. Strings are immutable, so the copy and the
		/// original stay independent.
		/// </summary>
		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}

	/// <summary>
	/// Parses header-style parameter lists of the form name=value into an ObjectList of pairs, with
	/// quoting and split-and-encoded continuation parameters.
	/// </summary>
	internal class NameValuePair
	{
		private const int StateName = 0;

		private const int StateValue = 1;

		/// <summary>
		/// Returns chars [A_1, A_2). With A_3 set, whitespace is trimmed from both ends first. With
		/// A_4 set, at most one double quote is then stripped from each end. The A_1 &lt; A_2
		/// checks stop a lone quote from producing a negative length.
		/// </summary>
		private static string ExtractToken(char[] A_0, int A_1, int A_2, bool A_3, bool A_4)
		{
			if (A_3)
			{
				while (A_1 < A_0.Length && char.IsWhiteSpace(A_0[A_1]))
				{
					A_1++;
				}
				while (A_2 > A_1 && char.IsWhiteSpace(A_0[A_2 - 1]))
				{
					A_2--;
				}
			}
			if (A_4)
			{
				if (A_1 < A_2 && A_0[A_1] == '"')
				{
					A_1++;
				}
				if (A_1 < A_2 && A_0[A_2 - 1] == '"')
				{
					A_2--;
				}
			}
			return new string(A_0, A_1, A_2 - A_1);
		}

		public static ObjectList Parse(string A_0)
		{
			return NameValuePair.ParseDelimited(A_0, ';');
		}

		/// <summary>
		/// Two-state scan. State 0 collects a name up to '='. State 1 collects a value up to A_1,
		/// but not while inside double quotes. Example: a=1; b="x;y" yields a="1" and b="x;y",
		/// because the quote toggle hides the inner ';'. A value still open at the end of the input
		/// is kept. A name with no '=' is dropped. A null or empty input gives an empty list.
		/// </summary>
		public static ObjectList ParseDelimited(string A_0, char A_1)
		{
			ObjectList list = new ObjectList();
			int state = 0;
			int start = 0;
			int pos = 0;
			string name = "";
			string value = "";
			bool inQuotes = false;
			char[] chars = new char[0];
			char ch;
			int i;
			NameValuePair pair;
			int part;
			int j;
			NameValuePair other;
			int first;
			int second;
			string charset;
			string language;
			byte[] encoded;
			ByteBuffer decoded;
			byte b;
			if (A_0 != null && A_0.Length > 0)
			{
				chars = A_0.ToCharArray();
			}
			start = pos = 0;
			while (pos < chars.Length)
			{
				ch = chars[pos];
				switch (state)
				{
				case 0:
				{
					// In the name state a literal ';' restarts the name token, whatever A_1 is.
					if (ch == ';')
					{
						start = pos + 1;
					}
					else if (ch == '=')
					{
						name = NameValuePair.ExtractToken(chars, start, pos, true, false);
						start = pos + 1;
						state = 1;
					}
					break;
				}
				case 1:
				{
					if (ch == '"')
					{
						inQuotes = !inQuotes;
					}
					else if (ch == A_1 && !inQuotes)
					{
						value = NameValuePair.ExtractToken(chars, start, pos, true, true);
						list.Append(new NameValuePair(name, value));
						start = pos + 1;
						state = 0;
					}
					break;
				}
				}
				pos++;
			}
			// Saves the last value, which has no trailing delimiter.
			if (state == 1)
			{
				value = NameValuePair.ExtractToken(chars, start, pos, true, true);
				list.Append(new NameValuePair(name, value));
			}
			// Second pass: a name ending in *0* starts a continued, encoded value. Later parts
			// *1*, *2* and so on are appended and removed from the list, and the name loses its
			// *0* suffix. Example: t*0*=us-ascii'en'A%20 and t*1*=B merge into one pair named t
			// whose raw value is us-ascii'en'A%20B.
			for (i = 0; i < list.CountItems(); i++)
			{
				pair = (NameValuePair)list.GetAt(i);
				if (pair.GetName().EndsWith("*0*"))
				{
					name = pair.GetName();
					name = ByteUtilities.Substring(name, 0, name.Length - 3);
					value = pair.GetValue();
					part = 1;
					for (j = 0; j < list.CountItems(); j++)
					{
						other = (NameValuePair)list.GetAt(j);
						// Parts are found by case-insensitive name. Part numbers must follow each
						// other in this single j scan.
						if (other.MatchesName(name + "*" + part + "*"))
						{
							value += other.GetValue();
							list.RemoveAtIndex(j);
							// Removing an entry before i shifts the current pair down one slot, so
							// i is moved back to keep pointing at it. j-- re-checks the slot that
							// the removal filled.
							if (j < i)
							{
								i--;
							}
							j--;
							part++;
						}
					}
					// The merged value is charset'language'data. The text before the first
					// apostrophe sets the decoding charset, and everything after the second
					// apostrophe is the percent-encoded data.
					first = value.IndexOf('\'', 0);
					second = value.IndexOf('\'', first + 1);
					charset = ByteUtilities.Substring(value, 0, first);
					language = ByteUtilities.Substring(value, first + 1, second);
					encoded = ByteUtilities.ToAsciiBytes(ByteUtilities.Substring(value, second + 1));
					decoded = new ByteBuffer();
					decoded.SetEncoding(charset);
					for (first = 0; first < encoded.Length; decoded.Append((int)b))
					{
						b = encoded[first++];
						// A '%' (byte 37) plus the next two characters become one byte through
						// HexToByte. Other bytes are appended as they are.
						if (b == 37)
						{
							b = Base64Converter.HexToByte(encoded, first);
							first += 2;
						}
					}
					pair.SetName(name);
					pair.SetValue(decoded.GetText());
				}
			}
			return list;
		}

		public static bool ContainsName(ObjectList A_0, string A_1)
		{
			for (int i = 0; i < A_0.CountItems(); i++)
			{
				NameValuePair pair = (NameValuePair)A_0.GetAt(i);
				if (pair.MatchesName(A_1))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the first case-insensitive match, or "" when the name is absent. Use
		/// ContainsName to tell an absent name from an empty value.
		/// </summary>
		public static string FindValue(ObjectList A_0, string A_1)
		{
			for (int i = 0; i < A_0.CountItems(); i++)
			{
				NameValuePair pair = (NameValuePair)A_0.GetAt(i);
				if (pair.MatchesName(A_1))
				{
					return pair.GetValue();
				}
			}
			return "";
		}

		private string name = "";

		private string value = "";

		public NameValuePair(string A_0, string A_1)
		{
			this.name = A_0;
			this.value = A_1;
		}

		public void SetName(string A_0)
		{
			this.name = A_0;
		}

		public string GetName()
		{
			return this.name;
		}

		public void SetValue(string A_0)
		{
			this.value = A_0;
		}

		public string GetValue()
		{
			return this.value;
		}

		public bool MatchesName(string A_0)
		{
			return ByteUtilities.EqualsIgnoreCase(A_0, this.name);
		}

		public override string ToString()
		{
			return this.name + "=\"" + this.value + "\"";
		}
	}

	/// <summary>
	/// Synchronous command channel over ProxiedSocket2, plus file and stream transfer with progress
	/// reporting.
	/// </summary>
	internal class BufferedConnection : ProxiedSocket2
	{
		protected internal const int ModeFixed = 0;

		protected internal const int ModeStream = 1;

		protected internal int position;

		internal BufferedConnection(object A_0, object A_1)
			: this(A_0, (Socket)null, A_1)
		{
		}

		/// <summary>
		/// Receives bytes from FireData until the terminator is found. FillBuffer then removes the
		/// consumed bytes.
		/// </summary>
		protected internal ByteBuffer buffer = new ByteBuffer();

		/// <summary>
		/// Last complete reply. It is set to null before each wait, and a non-null value is what
		/// ends the wait.
		/// </summary>
		protected internal string responseText = (string)null;

		protected internal SourceStream fileStream = (SourceStream)null;

		protected internal string filePath = "";

		protected internal string localPath = "";

		protected internal int errorMode = 0;

		protected internal SourceStream bodyStream = (SourceStream)null;

		/// <summary>
		/// Opened by PrepareFile for localPath. WriteRaw writes to it and CloseStreams closes it.
		/// </summary>
		private RandomAccessFile outputFile = (RandomAccessFile)null;

		/// <summary>
		/// Running total of bytes sent to a target stream, passed to OnProgress by FireRaw.
		/// </summary>
		internal long bytesWritten = 0L;

		protected internal BufferSegment[] pendingChunks = new BufferSegment[2]
		{
			new BufferSegment(),
			new BufferSegment()
		};

		internal int expectedSize = 0;

		internal BufferedConnection(object A_0, Socket A_1, object A_2)
			: base(A_0, A_1, A_2)
		{
			this.SetElapsed(60);
			this.SetSyncEvents(true);
		}

		internal static string CombinePath(string A_0, string A_1)
		{
			return ByteUtilities.CombinePath(A_0, A_1);
		}

		internal override void ComputeConnectMode()
		{
			this.connectMode = this.GetConnectTimeout();
			if (this.connectMode == 0)
			{
				// A zero connect timeout picks a mode from the port: 2 when GetRemotePort equals
				// expectedSize, otherwise 1.
				this.connectMode = ((this.GetRemotePort() == this.expectedSize) ? 2 : 1);
			}
		}

		public int GetPosition2()
		{
			return this.position;
		}

		public virtual void SetPosition(int A_0)
		{
			this.position = A_0;
		}

		public string GetResponseText()
		{
			return (this.responseText != null) ? this.responseText : "";
		}

		public string GetLocalPath()
		{
			return this.localPath;
		}

		/// <summary>
		/// A non-empty local path clears bodyStream, so the path takes over. A null argument is
		/// stored as "".
		/// </summary>
		public void SetLocalPath(string A_0)
		{
			this.localPath = ByteUtilities.NullToEmpty(A_0);
			if (this.localPath.Length != 0)
			{
				this.bodyStream = null;
			}
		}

		public SourceStream GetBodyStream()
		{
			return this.bodyStream;
		}

		public void SetBodyStream(SourceStream A_0)
		{
			this.bodyStream = A_0;
		}

		public string GetFilePath()
		{
			return this.filePath;
		}

		/// <summary>
		/// Same rule for the upload source: a non-empty filePath clears fileStream.
		/// </summary>
		public void SetFilePath(string A_0)
		{
			this.filePath = ByteUtilities.NullToEmpty(A_0);
			if (this.filePath.Length != 0)
			{
				this.fileStream = null;
			}
		}

		public SourceStream GetFileStream()
		{
			return this.fileStream;
		}

		public void SetFileStream(SourceStream A_0)
		{
			this.fileStream = A_0;
		}

		internal new void ResetTimeout()
		{
			base.ResetTimeout();
			this.sslNegotiationState = 1;
		}

		/// <summary>
		/// Sends the bytes and then blocks in FlushBuffered until a reply is parsed.
		/// </summary>
		internal void SendBytes2(byte[] A_0)
		{
			this.WriteBuffer(A_0, 1);
			this.FlushBuffered();
		}

		internal void WriteLine(string A_0, string A_1)
		{
			this.WriteFormatted(A_0, (string)null, A_1);
		}

		/// <summary>
		/// Joins command, optional argument and line ending, for example ("LIST", "a", "\r\n")
		/// gives "LIST a\r\n". It waits for a reply even when A_0 is null and nothing is sent.
		/// </summary>
		internal void WriteFormatted(string A_0, string A_1, string A_2)
		{
			if (A_0 != null)
			{
				if (A_1 != null && A_1.Length > 0)
				{
					A_0 = A_0 + " " + A_1;
				}
				this.WriteText2(A_0 + A_2);
			}
			this.FlushBuffered();
		}

		internal void WriteEncoded(string A_0, int A_1)
		{
			this.WriteBuffer(this.Settings.GetBytes(A_0), A_1);
		}

		internal void WriteText2(string A_0)
		{
			this.WriteTextTo(A_0, (SourceStream)null);
		}

		internal void WriteTextTo(string A_0, SourceStream A_1)
		{
			this.WriteBufferTo(this.Settings.GetBytes(A_0), 1, A_1);
		}

		internal void WriteBytes(byte[] A_0)
		{
			this.WriteBuffer(A_0, 1);
		}

		private void WriteBuffer(byte[] A_0, int A_1)
		{
			this.WriteBufferRange(A_0, 0, A_0.Length, A_1, (SourceStream)null);
		}

		internal void WriteBufferTo(byte[] A_0, int A_1, SourceStream A_2)
		{
			this.WriteBufferRange(A_0, 0, A_0.Length, A_1, A_2);
		}

		/// <summary>
		/// When A_4 is given, the bytes go to that stream instead of the socket. Progress is
		/// reported through FireRaw unless mode A_3 is 1. IO errors become ServerException 304.
		/// </summary>
		internal void WriteBufferRange(byte[] A_0, int A_1, int A_2, int A_3, SourceStream A_4)
		{
			if (A_4 != null)
			{
				try
				{
					A_4.Write(A_0, A_1, A_2);
					if (A_3 != 1)
					{
						this.FireRaw(A_2, A_0);
					}
					return;
				}
				catch (System.IO.IOException ex)
				{
					throw new ServerException(304, ex.Message);
				}
			}
			base.WriteRawCount(A_0, A_1, A_2, A_3);
		}

		/// <summary>
		/// Runs under SyncRoot. When not connected, it clears stale buffered input before
		/// ConnectInternal, so old bytes are not read as part of a new reply.
		/// </summary>
		internal void Finish()
		{
			object syncRoot = this.SyncRoot;
			Monitor.Enter(syncRoot);
			try
			{
				if (!this.IsConnected())
				{
					this.SetKeepOpen(false);
					this.buffer.Reset();
					base.ConnectInternal(true, true);
				}
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Holds the lock and keeps waiting until the base reports that the connection is closed.
		/// </summary>
		internal void Drain()
		{
			object syncRoot = this.SyncRoot;
			Monitor.Enter(syncRoot);
			try
			{
				this.SetKeepOpen(true);
				do
				{
					this.WaitForTimeout();
				}
				while (this.IsConnected());
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Cuts the text at its first blank line and keeps one CRLF. Examples: "abc" gives
		/// "abc\r\n", "abc\r" gives "abc\r\n", and "a\r\n\r\nb" gives "a\r\n". Null or empty input
		/// gives EmptyText.
		/// </summary>
		protected internal static string StringToText(string A_0)
		{
			if (A_0 == null || !(A_0.Length > 0))
			{
				return ConnectionBase.EmptyText;
			}
			string padded = A_0.EndsWith("\r") ? (A_0 + "\n\r\n") : (A_0 + "\r\n\r\n");
			int end = padded.IndexOf("\r\n\r\n");
			return ByteUtilities.Substring(padded, 0, end + 2);
		}

		/// <summary>
		/// Decodes A_0 with the converter, computes an HMAC-MD5 over the result keyed with the
		/// bytes of A_2, and writes the MAC as lowercase hex. A single digit is zero-padded, so
		/// 0x0a becomes "0a". It returns the encoding of "A_1 hex".
		/// </summary>
		internal byte[] SignPayload(byte[] A_0, string A_1, string A_2)
		{
			Base64Converter converter = new Base64Converter(null, this.SyncRoot);
			converter.Format = 1;
			converter.SetLineBreaks(false);
			converter.SetEncodedData(A_0);
			converter.Decode();
			byte[] mac = new HmacMd52(ByteUtilities.ToBytes(A_2)).ComputeMac(converter.GetDecodedData());
			string hex = ConnectionBase.EmptyText;
			for (int i = 0; i < mac.Length; i++)
			{
				string digit = ByteUtilities.ToHex(mac[i] & 0xff).ToLower();
				hex += ((digit.Length == 1) ? ("0" + digit) : digit);
			}
			converter.SetDecodedData(ByteUtilities.ToBytes(A_1 + " " + hex));
			converter.Encode();
			return converter.GetEncodedData();
		}

		/// <summary>
		/// A download target exists when either bodyStream or a non-empty localPath is set.
		/// </summary>
		protected internal bool HasPendingData()
		{
			if (this.bodyStream == null)
			{
				return this.localPath.Length != 0;
			}
			return true;
		}

		/// <summary>
		/// Bytes left to send. For fileStream this is Length minus Position, or GetRemaining when
		/// the stream cannot report those, and 0 on any other failure. For filePath it is the file
		/// size, and a missing file throws 303. It is 0 when neither source is set.
		/// </summary>
		protected internal long GetContentLength()
		{
			if (this.fileStream != null)
			{
				try
				{
					try
					{
						System.IO.Stream stream = this.fileStream.BaseStream;
						return (long)stream.Length - stream.Position;
					}
					catch (System.IO.IOException)
					{
					}
					return this.fileStream.GetRemaining();
				}
				catch (Exception)
				{
					return 0L;
				}
			}
			if (this.filePath != null && this.filePath.Length > 0)
			{
				FileEntry file = new FileEntry(this.filePath);
				if (!file.Exists())
				{
					throw new ServerException(303, "Specified file does not exist.");
				}
				return file.GetSize();
			}
			return 0L;
		}

		/// <summary>
		/// Offset 0 deletes any existing file first. A positive offset truncates the file to that
		/// length and writes from there. After an IO error, errorMode 0 throws, 1 raises the error
		/// through RaiseError, and any other value ignores it.
		/// </summary>
		protected internal virtual void PrepareFile(long A_0)
		{
			try
			{
				if (A_0 == 0)
				{
					FileEntry file;
					if ((file = new FileEntry(this.localPath)).Exists())
					{
						file.Remove();
					}
				}
				this.outputFile = new RandomAccessFile(this.localPath, "w");
				this.outputFile.Seek(A_0);
				if (A_0 > 0)
				{
					this.outputFile.SetLength(A_0);
				}
			}
			catch (System.IO.IOException)
			{
				ServerException error = new ServerException(304, "Cannot open/write file \"" + this.localPath + "\".");
				switch (this.errorMode)
				{
				case 0:
					throw error;
				case 1:
					this.RaiseError(error);
					break;
				}
			}
		}

		protected internal void WriteBodyBytes(byte[] A_0, byte[] A_1)
		{
			this.WriteRaw(A_0, 0, A_0.Length, A_1);
		}

		/// <summary>
		/// bodyStream takes priority over outputFile. A non-empty A_3 trailer is written after the
		/// data. A write failure closes both targets before throwing 304. With neither target set,
		/// the data is discarded.
		/// </summary>
		protected internal void WriteRaw(byte[] A_0, int A_1, int A_2, byte[] A_3)
		{
			if (this.bodyStream != null)
			{
				try
				{
					this.bodyStream.Write(A_0, A_1, A_2);
					if (A_3.Length > 0)
					{
						this.bodyStream.Write(A_3);
					}
					return;
				}
				catch (System.IO.IOException)
				{
					this.CloseStreams();
					throw new ServerException(304, "Cannot write to local stream.");
				}
			}
			if (this.outputFile != null)
			{
				try
				{
					this.outputFile.Write(A_0, A_1, A_2);
					if (A_3.Length > 0)
					{
						this.outputFile.Write(A_3);
					}
					return;
				}
				catch (System.IO.IOException)
				{
					this.CloseStreams();
					throw new ServerException(304, "Cannot write file \"" + this.localPath + "\".");
				}
			}
		}

		/// <summary>
		/// bodyStream is flushed and released only when GetCloseStreamAfterTransfer allows it.
		/// outputFile is always closed and set to null, even if Close fails.
		/// </summary>
		protected internal void CloseStreams()
		{
			if (this.bodyStream != null && this.GetCloseStreamAfterTransfer())
			{
				try
				{
					this.bodyStream.Flush();
				}
				catch (System.IO.IOException)
				{
				}
				finally
				{
					this.bodyStream = (SourceStream)null;
				}
			}
			if (this.outputFile != null)
			{
				try
				{
					this.outputFile.Close();
				}
				catch (System.IO.IOException)
				{
				}
				finally
				{
					this.outputFile = null;
				}
			}
		}

		protected internal void SendFileChunk(string A_0, int A_1, int A_2, bool A_3)
		{
			this.SendFileChunkTo(A_0, A_1, A_2, A_3, (SourceStream)null);
		}

		/// <summary>
		/// Prefers a caller-set fileStream over opening the named file.
		/// </summary>
		protected internal void SendFileChunkTo(string A_0, int A_1, int A_2, bool A_3, SourceStream A_4)
		{
			if (this.fileStream == null)
			{
				this.WriteFileTo(A_0, A_1, A_2, A_3, A_4);
				return;
			}
			this.WriteStreamTo(this.fileStream, A_1, A_2, A_3, A_4);
		}

		protected internal void WriteFile(string A_0, int A_1, int A_2, bool A_3)
		{
			this.WriteFileTo(A_0, A_1, A_2, A_3, (SourceStream)null);
		}

		/// <summary>
		/// Mode 1 wraps the file in DotUnstuffStream before copying. A failure to open or read
		/// becomes ServerException 303.
		/// </summary>
		protected internal void WriteFileTo(string A_0, int A_1, int A_2, bool A_3, SourceStream A_4)
		{
			SourceStream stream = null;
			try
			{
				stream = new ReadOnlyFileStream(A_0);
				if (A_2 == 1)
				{
					stream = new DotUnstuffStream(stream);
				}
				this.WriteStreamTo(stream, A_1, A_2, A_3, A_4);
			}
			catch (System.IO.IOException)
			{
				throw new ServerException(303, "Cannot open file \"" + this.localPath + "\".");
			}
			finally
			{
				try
				{
					stream.Flush();
				}
				catch (Exception)
				{
				}
			}
		}

		protected internal void WriteStream(SourceStream A_0, int A_1, int A_2, bool A_3)
		{
			this.WriteStreamTo(A_0, A_1, A_2, A_3, (SourceStream)null);
		}

		/// <summary>
		/// The source is flushed afterwards unless it is a caller-owned fileStream and
		/// GetCloseStreamAfterTransfer is false.
		/// </summary>
		protected internal void WriteStreamTo(SourceStream A_0, int A_1, int A_2, bool A_3, SourceStream A_4)
		{
			try
			{
				this.CopyStream(A_0, A_1, A_4);
			}
			finally
			{
				if (this.fileStream == null || this.GetCloseStreamAfterTransfer())
				{
					try
					{
						A_0.Flush();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Copies in chunks of GetOutBufferSize bytes until Read returns -1, so SourceStream must
		/// signal end of data with -1. Read errors become ServerException 305.
		/// </summary>
		private void CopyStream(SourceStream A_0, int A_1, SourceStream A_2)
		{
			byte[] chunk = new byte[this.GetOutBufferSize()];
			while (true)
			{
				int count;
				try
				{
					count = A_0.Read(chunk, 0, chunk.Length);
				}
				catch (System.IO.IOException ex)
				{
					throw new ServerException(305, ex.Message);
				}
				if (count == -1)
				{
					break;
				}
				this.WriteBufferRange(chunk, 0, count, A_1, A_2);
			}
		}

		internal bool TryFillBuffer()
		{
			return this.FillBuffer(true);
		}

		/// <summary>
		/// Looks for the GetSendBuffer terminator in buffer. When A_0 is set and the terminator is
		/// found, the text before it becomes responseText and the text plus terminator are removed.
		/// With terminator "\r\n" and buffer "OK\r\nX", responseText becomes "OK" and "X" remains.
		/// The return value only says whether the terminator was present. An empty terminator never
		/// matches.
		/// </summary>
		internal bool FillBuffer(bool A_0)
		{
			int index = -1;
			int terminatorLength = 0;
			byte[] terminator = this.GetSendBuffer();
			if (terminator.Length > 0)
			{
				index = this.buffer.IndexOf(terminator);
				terminatorLength = terminator.Length;
			}
			if (index != -1 && A_0)
			{
				byte[] data = this.buffer.GetBuffer();
				this.responseText = this.DecodeText(data, 0, index);
				this.buffer.Remove(0, index + terminatorLength);
			}
			return index != -1;
		}

		/// <summary>
		/// Uses a reply already in buffer if there is one. Otherwise it waits until FireData sets
		/// responseText. If the connection drops first, it throws the pending error, or "Connection
		/// closed." when there is none.
		/// </summary>
		internal virtual void FlushBuffered()
		{
			this.ThrowPendingErrors();
			this.responseText = null;
			if (this.buffer.GetCount() <= 0 || !this.TryFillBuffer())
			{
				this.SetKeepOpen(true);
				this.WaitMilliseconds(0);
				while (this.responseText == null)
				{
					if (!this.IsConnected())
					{
						throw (this.PendingError == null) ? new ServerException(ProxiedSocket2.ErrorGeneralFailure, "Connection closed.") : this.PendingError;
					}
					this.WaitForTimeout();
				}
			}
		}

		/// <summary>
		/// Waits at most one timeout under the lock and does not loop, so responseText may still be
		/// null when it returns.
		/// </summary>
		internal virtual void FlushSync()
		{
			object syncRoot = this.SyncRoot;
			Monitor.Enter(syncRoot);
			try
			{
				this.ThrowPendingErrors();
				this.responseText = null;
				if (this.buffer.GetCount() <= 0 || !this.TryFillBuffer())
				{
					this.SetKeepOpen(true);
					this.WaitForTimeout();
					this.SetKeepOpen(false);
				}
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		protected internal virtual string DecodeText(byte[] A_0, int A_1, int A_2)
		{
			return ByteUtilities.GetString(A_0, A_1, A_2);
		}

		/// <summary>
		/// A complete chunk arriving on an empty buffer becomes the reply directly. Otherwise the
		/// chunk is appended, and when it is complete the terminator is appended too so FillBuffer
		/// can cut it. SetKeepOpen(false) runs only after a reply has been set, which releases the
		/// wait loops.
		/// </summary>
		public override void FireData(byte[] A_0, bool A_1)
		{
			if (this.buffer.GetCount() == 0 && A_1)
			{
				this.responseText = this.DecodeText(A_0, 0, A_0.Length);
			}
			else
			{
				this.buffer.Write(A_0);
				if (A_1)
				{
					this.buffer.Append(ByteUtilities.ToText(this.GetSendBuffer()));
				}
				if (!this.TryFillBuffer())
				{
					return;
				}
			}
			this.SetKeepOpen(false);
		}

		/// <summary>
		/// Progress stops counting once an error is pending.
		/// </summary>
		public override void FireRaw(int A_0, byte[] A_1)
		{
			if (this.PendingError == null)
			{
				this.bytesWritten += A_0;
				this.OnProgress(0, this.bytesWritten, A_1);
			}
		}

		/// <summary>
		/// Whole percent, rounded down: 50 of 200 gives 25. It returns -1 when the total is 0 or
		/// when the done count exceeds the total.
		/// </summary>
		internal static int ComputePercent(long A_0, long A_1)
		{
			if (A_0 > A_1 || A_1 == 0)
			{
				return -1;
			}
			return (int)(A_0 * 100 / A_1);
		}

		public override void Report(int A_0, string A_1)
		{
		}

		public virtual void OnWarning(int A_0, string A_1)
		{
		}

		public virtual void OnStart(int A_0)
		{
		}

		public virtual void ReportChunk(int A_0, long A_1, byte[] A_2, int A_3, int A_4)
		{
			this.OnProgress(A_0, A_1, ByteUtilities.CopyRange(A_2, A_3, A_4));
		}

		public virtual void OnProgress(int A_0, long A_1, byte[] A_2)
		{
		}

		public virtual void OnEnd(int A_0)
		{
		}

		protected internal static byte[] SpaceBytes = ByteUtilities.ToAsciiBytes(" ");

		protected internal static byte[] DashBytes = ByteUtilities.ToAsciiBytes("-");
	}
}

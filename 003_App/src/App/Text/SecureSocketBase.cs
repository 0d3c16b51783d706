/*
 * Implements a framed, encrypted record transport over a socket. WriteRecord builds each outgoing
 * record: it adds a five-byte header, optionally compresses the payload, pads it to the cipher
 * block size, appends a MAC over the send sequence number and record, then encrypts it. Deliver
 * reverses this byte by byte as a state machine and passes each decoded record to
 * ProcessStateMachine; records that it does not handle are queued in pendingPackets for GetState
 * and ReceiveRecord. Key exchange runs SendClientHello and ParseServerHello, then
 * BuildFinishedHash and DeriveKeyMaterial, whose output InitializeEncryption and
 * InitializeDecryption install. Multiplexed sessions are ChunkWriter objects in the sessions
 * table. Threads coordinate through sections guarded on Source and the sendInProgress,
 * awaitingReply, closing and sessionState fields.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

namespace App.Text
{
	internal abstract class SecureSocketBase : TlsConnection
	{
		/// <summary>
		/// Receives the value SetSessionKey computes from serverMacKey, sessionKey and
		/// clientMacKey.
		/// </summary>
		public abstract void SendBuffer(Descriptor value);

		public abstract void SendBufferFinal(Descriptor value);

		/// <summary>
		/// Receives the local identification line (lastError) at the start of GetFlags2, before it
		/// is written to the peer.
		/// </summary>
		public abstract void SendText(string text);

		/// <summary>
		/// Receives the peer's identification line once GetFlags2 has accepted it through
		/// IsValidHost.
		/// </summary>
		public abstract void SendLine(string text);

		/// <summary>
		/// Receives the local hello payload, without the five-byte record header, before
		/// SendClientHello writes the record.
		/// </summary>
		public abstract void SendBytes2(byte[] data);

		/// <summary>
		/// Receives the peer's complete hello record before ParseServerHello starts reading fields
		/// out of it.
		/// </summary>
		public abstract void SendRawBytes(byte[] data);

		/// <summary>
		/// Called first by BuildFinishedHash, before any hash input is assembled.
		/// </summary>
		public abstract void ResetState();

		/// <summary>
		/// Called when record type 21 is accepted, after OnSessionEstablished, but only when
		/// clientAuthRequired is set.
		/// </summary>
		protected internal abstract void OnHandshakeStart();

		/// <summary>
		/// Called when record type 21 arrives while sessionState is 3; sessionState becomes 4 right
		/// after.
		/// </summary>
		protected internal abstract void OnSessionEstablished();

		/// <summary>
		/// NegotiateAlgorithm relies on this to choose one name from the local and remote lists; a
		/// null return makes negotiation throw code 1003.
		/// </summary>
		protected internal abstract string ComposeHeader(string[] local, string[] remote);

		/// <summary>
		/// Called when the peer closes a session (record type 97), after the session has been
		/// released and removed from the sessions table.
		/// </summary>
		protected internal abstract void ProcessIncoming(ChunkWriter session);

		/// <summary>
		/// Receives data records (type 94) after GetSession has charged their length against the
		/// session's receive window.
		/// </summary>
		protected internal abstract void HandleRecord(ChunkWriter session, PacketBuffer packet);

		/// <summary>
		/// Called when the peer confirms an open request (type 91), after the session's range has
		/// been set from the reply.
		/// </summary>
		protected internal abstract void CompleteRecord(ChunkWriter session);

		/// <summary>
		/// Must set handled[0] to true when the request is accepted; ProcessStateMachine uses that
		/// flag to choose the reply type and to decide whether to call ProcessEnvelope.
		/// </summary>
		protected internal abstract void ProcessMessage(ChunkWriter session, string request, PacketBuffer packet, bool[] handled);

		protected internal abstract void ProcessEnvelope(ChunkWriter session, string request, PacketBuffer packet);

		protected internal abstract void LogEvent(string message);

		/// <summary>
		/// Checks an identification line against identificationPattern. SetErrorMessage uses it to
		/// validate the local line, and GetFlags2 uses it to filter lines read from the peer.
		/// </summary>
		public static bool IsValidHost(string value)
		{
			bool result = SecureSocketBase.identificationPattern.Jp(value);
			return result;
		}

		/// <summary>
		/// FIFO of received records that ProcessStateMachine returned false for. Deliver appends to
		/// it, GetState removes from index 0, and ResetFields clears it.
		/// </summary>
		private ObjectList pendingPackets = new ObjectList();
		/// <summary>
		/// GetFlags2 reads this: true makes a malformed peer identification line fatal, false
		/// reports the error and keeps reading lines.
		/// </summary>
		protected internal bool isOpen = true;
		/// <summary>
		/// Despite its name, holds the local identification line that GetFlags2 sends.
		/// SetErrorMessage only stores a value that passes IsValidHost.
		/// </summary>
		protected internal string lastError = null;
		protected internal string handshakeLabel = StringDecryptor.DecodeString4(748154502);
		protected internal string keyLabel = StringDecryptor.Decode(1153487716);
		/// <summary>
		/// Maps string keys to ChunkWriter sessions. GetOrCreateSession adds entries, type 97 and
		/// failed opens remove them, and ResetFields clears the table.
		/// </summary>
		protected internal Hashtable sessions = new Hashtable();
		/// <summary>
		/// Starting point for GetOrCreateSession's search for a free session number in 0..99; it is
		/// left at the last number handed out.
		/// </summary>
		protected internal int nonceCounter = 0;
		/// <summary>
		/// Each new session starts with this receive window, and SendSessionHeader tops the window
		/// back up to it. Deliver also allows declared packet lengths up to this size.
		/// </summary>
		private int initialWindowSize = 1048576;
		private int maxPacketSize = 32768;
		/// <summary>
		/// 0 after a hello is sent, 1 once the peer hello is parsed, and 4 after a type 21 record
		/// is accepted in state 3. Non-forced writes wait for 4, and byte counting for re-keying
		/// only runs in state 4.
		/// </summary>
		protected internal int sessionState = 0;
		protected internal bool clientAuthRequired = false;
		/// <summary>
		/// 1073741824 is 2^30 bytes. Once bytesSinceRekey reaches it, in either direction, a new
		/// hello is sent.
		/// </summary>
		private long rekeyLimit = 1073741824L;
		private long bytesSinceRekey = 0L;
		private bool dumpPackets = false;
		/// <summary>
		/// The five negotiable name lists. SendClientHello sends them and ParseServerHello matches
		/// the peer's lists against them; the cipher, MAC and compression lists are each sent
		/// twice, once per direction.
		/// </summary>
		private string[] keyExchangeAlgorithms = ResourceStrings.aki;
		private string[] hostKeyAlgorithms = ResourceStrings.akm;
		private string[] cipherAlgorithms = ResourceStrings.akj;
		private string[] macAlgorithms = ResourceStrings.akl;
		private string[] compressionAlgorithms = ResourceStrings.akk;
		/// <summary>
		/// Key used by SendEncryptedKey and ExportPublicKey. SetCertificateSource only accepts a
		/// key whose CheckFlag is true.
		/// </summary>
		private CryptoSession hostKey = null;
		protected internal Descriptor clientMacKey = null;
		protected internal Descriptor serverMacKey = null;
		protected internal Descriptor sessionKey = null;
		protected internal Descriptor clientWriteKey = null;
		protected internal Descriptor serverWriteKey = null;
		protected internal Descriptor clientIv = null;
		protected internal Descriptor serverIv = null;
		protected internal int outgoingSequence = 0;
		/// <summary>
		/// chunkSize and fragmentLimit are only written into the finished-hash input when
		/// useCompression is false and the exchange name matches ResourceStrings.IsMatchingKey.
		/// </summary>
		protected internal int chunkSize = 1024;
		protected internal int fragmentLimit = 8192;
		protected internal bool useCompression = false;
		protected internal HashAlgorithm macHasher = null;
		protected internal byte[] finishedHash = null;
		protected internal byte[] verifyData = null;
		protected internal string clientLabel = StringDecryptor.Decode(1153487716);
		protected internal string serverLabel = StringDecryptor.DecryptString(1421193919);
		protected internal byte[] clientFinished = null;
		protected internal byte[] serverFinished = null;
		protected internal byte[] pendingData = null;
		private bool sendInProgress = false;
		private bool awaitingReply = false;
		protected internal bool closing = false;
		protected internal string hashSeed = null;
		protected internal byte[] clientMacKeyBytes = null;
		protected internal byte[] clientKey = null;
		protected internal string serverSeed = null;
		protected internal byte[] serverKey = null;
		protected internal byte[] ivBlock = null;
		protected internal byte[] plainBlock = null;
		public string keyExchangeSuite = null;
		protected internal string clientSeed = null;
		protected internal byte[] serverMacKeyBytes = null;
		protected internal byte[] keyBlockBytes = null;
		protected internal string macSeed = null;
		protected internal byte[] keyBlockTail = null;
		public string compressionLabel = null;
		/// <summary>
		/// The cipher transforms stay null until InitializeEncryption or InitializeDecryption runs;
		/// while they are null, records pass through unencrypted and the block sizes only control
		/// framing.
		/// </summary>
		private ICryptoTransform outgoingCipher = null;
		private int outgoingBlockSize = 0;
		private ICryptoTransform incomingCipher = null;
		private int incomingBlockSize = 0;
		/// <summary>
		/// Holds one incoming record. It starts at 65536 bytes and Deliver replaces it with a
		/// larger array when a record declares a bigger length.
		/// </summary>
		private byte[] receiveBuffer = new byte[65536];
		/// <summary>
		/// Deliver's parser state: 0 resets the counters, 1 collects the first cipher block to
		/// learn the length, 2 collects the rest of the record, 3 waits for the trailing MAC bytes.
		/// </summary>
		private int receiveState = 0;
		private int packetLength = 0;
		/// <summary>
		/// bufferedBytes counts bytes copied into receiveBuffer; decryptedBytes counts the leading
		/// part of them that BufferIncoming has already decrypted in place.
		/// </summary>
		private int bufferedBytes = 0;
		private int decryptedBytes = 0;
		private KeyedHashAlgorithm outgoingMac = null;
		private KeyedHashAlgorithm incomingMac = null;
		private int outgoingMacLength = 0;
		private int incomingMacLength = 0;
		/// <summary>
		/// Sized to incomingMacLength by InitializeDecryption; Deliver fills it from the stream
		/// after each record body.
		/// </summary>
		private byte[] receivedMac = ComponentBase.EmptyBytes;
		private int macBytesRead = 0;
		/// <summary>
		/// Per-direction record counters fed into each MAC. They increase by one per record and
		/// ResetFields sets them back to 0.
		/// </summary>
		private int sendSequence = 0;
		private int receiveSequence = 0;
		private DeflateCompressor compressor = null;
		private byte[] compressBuffer = ComponentBase.EmptyBytes;
		/// <summary>
		/// Tracks whether the two ZlibHeader bytes have been emitted for the current compressor, so
		/// they go out once, in front of the first compressed record.
		/// </summary>
		private bool compressorStarted = false;
		private Decompressor decompressor = null;
		private byte[] decompressBuffer = ComponentBase.EmptyBytes;
		private bool decompressorStarted = false;
		/// <summary>
		/// When true, VerifySignature uses the whole signature as the raw signature bytes instead
		/// of reading a name and a block out of it.
		/// </summary>
		private bool rawSignature = false;
		/// <summary>
		/// Passed to ProcessCodeMapper.MapDialFlag when DeriveKeyBlock sizes the 'E' and 'F' key
		/// material.
		/// </summary>
		private bool alternateKeySizes = false;

		public SecureSocketBase(object owner, Socket socket, object state) : base(owner, socket, state)
		{
			((LogWriter)this).SetSuspended(false);
			base.SetBufferSize(65536);
			this.SetAwaiting(false);
			this.SetStrict(true);
			this.SetRetries(60);
			// Runs last, so an override sees the buffer size, strict mode and retry count already
			// applied.
			this.OnInitialized();
		}

		public string GetHostName2()
		{
			string result = this.GetHost();
			return result;
		}

		public int IsHandshaking()
		{
			int result = this.GetPort();
			return result;
		}

		/// <summary>
		/// This getter and the four after it each join one algorithm array with a separator string
		/// through BinaryCodec.JoinStrings. The array each one reads is the one named in its body,
		/// whatever the method name says.
		/// </summary>
		public string CloseSilently()
		{
			string result = BinaryCodec.JoinStrings(StringDecryptor.DecryptString3(1537393866), this.compressionAlgorithms);
			return result;
		}

		public string GetBufferSize()
		{
			string result = BinaryCodec.JoinStrings(StringDecryptor.DecryptString2(2062723265), this.cipherAlgorithms);
			return result;
		}

		public string IsEncrypted()
		{
			string result = BinaryCodec.JoinStrings(StringDecryptor.DecodeString4(748154622), this.keyExchangeAlgorithms);
			return result;
		}

		public string IsRetrying()
		{
			string result = BinaryCodec.JoinStrings(StringDecryptor.Decode(1153487671), this.macAlgorithms);
			return result;
		}

		public string GetKeepOpen()
		{
			string result = BinaryCodec.JoinStrings(StringDecryptor.DecryptString(1421193920), this.hostKeyAlgorithms);
			return result;
		}

		public string GetBufferCount()
		{
			string result = this.lastError;
			return result;
		}

		public Hashtable GetRecordCount()
		{
			Hashtable result = this.sessions;
			return result;
		}

		public void SetHostName(string value)
		{
			this.SetHost(value);
		}

		public void SetBufferSize(int value)
		{
			this.SetPort(value);
		}

		/// <summary>
		/// Each list setter splits the text with SplitStringIgnoreEmpty and hands the parts to an
		/// array setter, which stores them through a ResourceStrings wrapper.
		/// </summary>
		public void SetCompressionList(string value)
		{
			this.SetCompressionArray(BinaryCodec.SplitStringIgnoreEmpty(value, StringDecryptor.DecryptString2(2062723265), true));
		}

		public void SetKeyExchangeList(string value)
		{
			this.SetKeyExchangeArray(BinaryCodec.SplitStringIgnoreEmpty(value, StringDecryptor.DecodeString4(748154622), true));
		}

		public void SetCipherList(string value)
		{
			this.SetCipherArray(BinaryCodec.SplitStringIgnoreEmpty(value, StringDecryptor.Decode(1153487671), true));
		}

		public void SetHashList(string value)
		{
			this.SetHashArray(BinaryCodec.SplitStringIgnoreEmpty(value, StringDecryptor.DecryptString(1421193920), true));
		}

		public void SetMacList(string value)
		{
			this.SetMacArray(BinaryCodec.SplitStringIgnoreEmpty(value, StringDecryptor.DecodeString(1698793470), true));
		}

		public void SetCompressionArray(string[] values)
		{
			this.compressionAlgorithms = ResourceStrings.WrapListA(values);
		}

		public void SetKeyExchangeArray(string[] values)
		{
			this.cipherAlgorithms = ResourceStrings.WrapListB(values);
		}

		public void SetCipherArray(string[] values)
		{
			this.keyExchangeAlgorithms = ResourceStrings.WrapListC(values);
		}

		public void SetHashArray(string[] values)
		{
			this.macAlgorithms = ResourceStrings.WrapListD(values);
		}

		public void SetMacArray(string[] values)
		{
			this.hostKeyAlgorithms = ResourceStrings.WrapListE(values);
		}

		/// <summary>
		/// A null value is accepted and clears hostKey. A non-null key whose CheckFlag is false is
		/// rejected with code 223.
		/// </summary>
		public void SetCertificateSource(CryptoSession value)
		{
			bool flag = value != null && !value.CheckFlag();
			if (flag)
			{
				throw new CodecException(223, StringDecryptor.DecryptString2(2062723264));
			}
			this.hostKey = value;
		}

		/// <summary>
		/// Validates before storing, so a rejected line leaves the previous value in place and
		/// throws code 1002.
		/// </summary>
		public void SetErrorMessage(string value)
		{
			bool flag = !SecureSocketBase.IsValidHost(value);
			if (flag)
			{
				string message = FramedStage.Concat(StringDecryptor.DecryptString2(2062723271), value, 346, 351);
				throw new CodecException(1002, message);
			}
			this.lastError = value;
		}

		/// <summary>
		/// Configuration dispatcher. For each recognized path, no arguments means the current value
		/// is returned as text; with arguments the value is parsed, applied, and NullMarker is
		/// returned. Unrecognized paths go to the base class.
		/// </summary>
		protected internal override string FormatTemplate(CommandLineParser parser)
		{
			if (parser.MatchesPath(StringDecryptor.DecodeString4(748154381)))
			{
				if (parser.HasNoArguments())
				{
					return this.GetSessionKey();
				}
				this.SetSessionKeyFromString(parser.GetArguments());
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.DecodeString3(1452862149)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.DecodeString2(838501840), (object)this.IsClientAuth(), 54, 43);
				}
				this.SetClientAuth(parser.CheckExecutable());
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.DecodeString(1698793237)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.GetText(1768584998), (object)this.isOpen, 861, 832);
				}
				// Arguments are read through CheckExecutable, the same call used for every boolean
				// option here.
				this.isOpen = parser.CheckExecutable();
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.Decode(1153487859)))
			{
				if (parser.HasNoArguments())
				{
					return this.GetBufferCount();
				}
				this.SetErrorMessage(parser.GetArguments());
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.GetText(1768585143)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.DecryptText(226261343), (object)this.GetBytesLimit(), 892, 865);
				}
				this.SetBytesLimit(parser.ParseLongValue());
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.DecodeString3(1452862150)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.DecodeString2(838501840), (object)this.initialWindowSize, 756, 745);
				}
				this.initialWindowSize = parser.ParseIntValue();
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.DecryptString(1421193923)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.DecodeString3(1452862072), (object)this.maxPacketSize, 264, 277);
				}
				this.maxPacketSize = parser.ParseIntValue();
				return ComponentBase.NullMarker;
			}
			// Matches only with no arguments and then runs a full key exchange, blocking until
			// sessionState is 4. With arguments this path falls through to the checks below and
			// finally to the base class.
			if (parser.MatchesPath(StringDecryptor.DecodeString4(748154382)) && parser.HasNoArguments())
			{
				this.RequestRenegotiation();
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.DecodeString(1698793236)))
			{
				if (parser.HasNoArguments())
				{
					return this.GetBufferSize();
				}
				this.SetKeyExchangeList(parser.GetArguments());
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.DecryptText(226261287)))
			{
				if (parser.HasNoArguments())
				{
					return this.IsRetrying();
				}
				this.SetHashList(parser.GetArguments());
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.Decode(1153487856)))
			{
				if (parser.HasNoArguments())
				{
					return this.CloseSilently();
				}
				this.SetCompressionList(parser.GetArguments());
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.GetText(1768585136)))
			{
				if (parser.HasNoArguments())
				{
					return this.IsEncrypted();
				}
				this.SetCipherList(parser.GetArguments());
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.DecryptString2(2062723270)))
			{
				if (parser.HasNoArguments())
				{
					return this.GetKeepOpen();
				}
				this.SetMacList(parser.GetArguments());
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.DecodeString(1698793239)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(ComponentBase.NullMarker, (object)this.dumpPackets, 309, 296);
				}
				this.dumpPackets = parser.CheckExecutable();
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.Decode(1153487857)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.DecodeString(1698793354), (object)this.rawSignature, 391, 410);
				}
				this.rawSignature = parser.CheckExecutable();
				return ComponentBase.NullMarker;
			}
			if (parser.MatchesPath(StringDecryptor.DecodeString(1698793238)))
			{
				if (parser.HasNoArguments())
				{
					return string.Concat((object)StringDecryptor.GetText(1768584998), (object)this.alternateKeySizes);
				}
				this.alternateKeySizes = parser.CheckExecutable();
				return ComponentBase.NullMarker;
			}
			return base.FormatTemplate(parser);
		}

		/// <summary>
		/// FindSession throws code 1021 when no session is stored under name; otherwise the data is
		/// chunked by ProcessBody.
		/// </summary>
		public void SendToHost(string name, byte[] data)
		{
			this.ProcessChunk(this.FindSession(name), data);
		}

		public void CloseSession(string name)
		{
			this.ReleaseSession(this.FindSession(name));
		}

		public string EncodeToString(byte[] data)
		{
			string result = TextCodec.BytesToText(data);
			return result;
		}

		public byte[] DecodeFromString(string text)
		{
			byte[] result = TextCodec.TextToBytes(text);
			return result;
		}

		/// <summary>
		/// Reserves four bytes for the length and one for the padding length, which WriteRecord
		/// fills in, so the record type sits at offset 5 and the body follows it.
		/// </summary>
		public static PacketBuffer CreateRecord(byte type)
		{
			PacketBuffer packet = new PacketBuffer();
			packet.WriteInt32(0);
			packet.WriteByteValue(0);
			packet.WriteByte(type);
			return packet;
		}

		/// <summary>
		/// Hook run at the end of the constructor; empty here.
		/// </summary>
		protected internal virtual void OnInitialized()
		{
		}

		/// <summary>
		/// Non-forced write: it blocks until sessionState reaches 4, so it must not be used for
		/// handshake records.
		/// </summary>
		protected internal void SendRecord(PacketBuffer packet)
		{
			this.WriteRecord(packet, false);
		}

		/// <summary>
		/// Sends one record built by CreateRecord. It first claims sendInProgress, then compresses,
		/// pads, MACs and encrypts outside the lock, then writes under the lock. The send sequence
		/// only advances after a successful write.
		/// </summary>
		protected internal void WriteRecord(PacketBuffer packet, bool force)
		{
			byte[] record = null;
			int length;
			int paddedLength = 0;
			int paddingLength = 0;
			object sync;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(sync = this.Source, 514, 581);
			try
			{
				// Waits for any other sender, then claims sendInProgress inside the same guarded
				// block, so only one thread builds and writes a record at a time.
				while (this.sendInProgress)
				{
					((LogWriter)this).ScheduleDelay();
				}
				// force is true only from SendClientHello, which lets hello records go out before
				// the session reaches state 4.
				if (!force)
				{
					while (this.sessionState != 4)
					{
						((LogWriter)this).ScheduleDelay();
					}
				}
				this.sendInProgress = true;
			}
			finally
			{
				BufferFinalizer.Q(sync, 594, 612);
			}
			// The dump is taken before compression and encryption, so logs show the plain body.
			this.DumpPacket(packet, true);
			// length includes the five reserved header bytes, so the body is length - 5 bytes
			// starting at offset 5.
			length = packet.GetLength();
			try
			{
				// The compressor lives for the whole direction. The header is prepended only on
				// its first use, and each record's body is finished and flushed so it can be
				// decoded on its own.
				if (this.compressor != null)
				{
					int compressedLength = 0;
					if (!this.compressorStarted)
					{
						ArrayCopier.d(SecureSocketBase.ZlibHeader, 0, this.compressBuffer, 0, SecureSocketBase.ZlibHeader.Length);
						compressedLength += SecureSocketBase.ZlibHeader.Length;
						this.compressorStarted = true;
					}
					byte[] data = packet.GetBuffer();
					this.compressor.SetInput(data, 5, length - 5);
					do
					{
						((CompressionStreamBase)this.compressor).Finish();
						compressedLength += this.compressor.Transform(this.compressBuffer, compressedLength, this.compressBuffer.Length - compressedLength);
					}
					while (!this.compressor.IsFinished());
					compressedLength += this.compressor.Flush(this.compressBuffer, compressedLength, this.compressBuffer.Length - compressedLength);
					// From here on, length describes the compressed body plus the same five header
					// bytes.
					length = 5 + compressedLength;
				}
				// Pads to at least 4 bytes and at least 16 bytes in total, rounded up to the block
				// size. Example: length 15 with block 8 gives max(19,16)=19, rounded to 24, so the
				// padding is 9 bytes.
				paddedLength = BinaryCodec.RoundUpToMultiple(SecureSession.MaxOf(length + 4, 16, 709, 685), this.outgoingBlockSize);
				paddingLength = paddedLength - length;
				record = new byte[paddedLength + this.outgoingMacLength];
				// The length field excludes its own four bytes. In the example above it holds 20,
				// and record[4] holds 9.
				BinaryCodec.WriteLongBigEndian((long)(paddedLength - 4), record, 0, 4);
				record[4] = (byte)paddingLength;
				if (this.compressor == null)
				{
					packet.CopyOut(5, length - 5, record, 5);
				}
				else
				{
					ArrayCopier.d(this.compressBuffer, 0, record, 5, length - 5);
				}
				// Padding bytes are random and fill the tail of the padded area, from offset
				// length up to paddedLength.
				CryptoUtil.FillRandomSegment(record, paddedLength - paddingLength, paddingLength);
				// The MAC covers the 4-byte send sequence followed by the unencrypted record. It
				// is placed after the padded area and is not encrypted.
				if (this.outgoingMac != null)
				{
					HashHelperBase.J(this.outgoingMac, 754, 691);
					byte[] sequence = BinaryCodec.IntToFourBytes(this.sendSequence);
					HashHelper.X(this.outgoingMac, sequence, 0, sequence.Length, sequence, 0, 370, 280);
					HashHelper.X(this.outgoingMac, record, 0, paddedLength, record, 0, 247, 157);
					RecordSession.FinalizeHash(this.outgoingMac, new byte[0], 0, 0, 965, 1020);
					ArrayCopier.d(CryptoUtil.GetHashValue((HashAlgorithm)this.outgoingMac), 0, record, paddedLength, this.outgoingMacLength);
				}
				// Only paddedLength bytes are encrypted, in place. A non-null plainBlock means
				// counter mode, handled by TransformBlockWith.
				if (this.outgoingCipher != null)
				{
					this.TransformBlockWith(this.outgoingCipher, this.plainBlock, record, 0, paddedLength, record, 0);
				}
			}
			catch (Exception ex)
			{
				string message = FramedStage.Concat(StringDecryptor.DecryptString2(2062723269), CodecException.Jp(ex), 1017, 1020);
				try
				{
					this.RunStateMachine(false, false);
				}
				finally
				{
					nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(sync = this.Source, 642, 709);
					try
					{
						this.sendInProgress = false;
						HashtableAccessor.Jp(this.Source);
					}
					finally
					{
						BufferFinalizer.Q(sync, 910, 952);
					}
				}
				throw new CodecException(ex, 1014, message);
			}
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(sync = this.Source, 479, 408);
			try
			{
				try
				{
					// Writes the encrypted record and its MAC in one call.
					this.WriteBlock(record, 0, paddedLength + this.outgoingMacLength, 1);
				}
				catch (Exception ex)
				{
					try
					{
						// On a socket failure the state machine is run and sendInProgress is
						// cleared before the error is rethrown as code 1000, so the sequence
						// number is not advanced.
						this.RunStateMachine(false, false);
					}
					finally
					{
						this.sendInProgress = false;
					}
					string message = FramedStage.Concat(StringDecryptor.DecodeString3(1452862151), CodecException.Jp(ex), 1012, 1009);
					throw new CodecException(ex, 1000, message);
				}
				this.sendSequence++;
				this.sendInProgress = false;
				// Only sent bytes in state 4 count toward re-keying. When the total reaches
				// rekeyLimit, a new hello is sent while this lock is still held.
				if (this.sessionState == 4)
				{
					this.bytesSinceRekey += paddedLength;
					if (this.bytesSinceRekey >= this.rekeyLimit)
					{
						this.LogEvent(StringDecryptor.DecodeString2(838501805));
						this.SendClientHello();
					}
				}
				HashtableAccessor.Jp(this.Source);
			}
			finally
			{
				// Releases the monitor on Source that this final section holds.
				Monitor.Exit(sync);
			}
		}

		/// <summary>
		/// Does nothing when base.IsHandshaking is false. Otherwise it raises closing and waits for
		/// any in-flight send or reply wait before the base restart; a caller that finds closing
		/// already set skips the wait.
		/// </summary>
		internal override void RestartCore()
		{
			if (!base.IsHandshaking())
			{
				return;
			}
			object sync;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(sync = this.Source, 510, 441);
			try
			{
				if (!this.closing)
				{
					this.closing = true;
					while (this.sendInProgress || this.awaitingReply)
					{
						((LogWriter)this).ScheduleDelay();
					}
				}
				base.RestartCore();
				this.closing = false;
				HashtableAccessor.Jp(this.Source);
			}
			finally
			{
				BufferFinalizer.Q(sync, 833, 887);
			}
		}

		/// <summary>
		/// Blocks until a queued record exists and returns the oldest. It throws code 1001 if
		/// base.IsHandshaking becomes false while waiting.
		/// </summary>
		protected internal PacketBuffer GetState()
		{
			PacketBuffer result;
			object sync;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(sync = this.Source, 734, 665);
			try
			{
				while (this.pendingPackets.CountItems() == 0)
				{
					((LogWriter)this).ScheduleDelay();
					if (!base.IsHandshaking())
					{
						string text = StringDecryptor.GetText(1768585137);
						throw new CodecException(1001, text);
					}
				}
				try
				{
					result = (PacketBuffer)this.pendingPackets.GetAt(0);
				}
				finally
				{
					// Removal happens in finally, so the head entry is dropped even when the cast
					// to PacketBuffer fails.
					this.pendingPackets.RemoveAtIndex(0);
				}
			}
			finally
			{
				BufferFinalizer.Q(sync, 417, 407);
			}
			return result;
		}

		/// <summary>
		/// Unless rawSignature is set, the signature is read as a name followed by a block. The
		/// name is checked against algorithmName, and the block is verified over data with the
		/// key's RSA or DSA parameters.
		/// </summary>
		protected internal bool VerifySignature(CryptoSession key, string algorithmName, byte[] signature, byte[] data)
		{
			PacketBuffer reader = new PacketBuffer(signature);
			byte[] blob;
			if (this.rawSignature)
			{
				blob = signature;
			}
			else
			{
				string text = reader.ReadString();
				// The name check only runs when StringLengthHelper.Q of algorithmName is positive;
				// a mismatch found through SSLSockFilter.Q throws code 1010.
				if (StringLengthHelper.Q(algorithmName, 512, 517) > 0 && !nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithmName, text, 776, 835))
				{
					string message = ExceptionMessageBuilder.Q(new string[]
					{
						StringDecryptor.GetText(1768585138),
						text,
						StringDecryptor.DecryptString2(2062723268),
						algorithmName,
						StringDecryptor.DecodeString(1698793241)
					}, 277, 300);
					throw new CodecException(1010, message);
				}
				blob = reader.ReadBlock();
			}
			object keyInfo = SecureSocketBase.ExtractKeyParameters(key);
			return CryptoUtil.VerifyDataWithAlgorithm(keyInfo, blob, data, StringDecryptor.DecodeString4(748154558));
		}

		/// <summary>
		/// Drops one leading zero byte from the bytes returned by value.C(). Example: {0x00, 0xC3,
		/// 0x10} becomes {0xC3, 0x10}. A null Descriptor gives null.
		/// </summary>
		private static byte[] ToUnsignedBytes(Descriptor value)
		{
			if (value == null)
			{
				return null;
			}
			byte[] array = value.C();
			if (array[0] == 0)
			{
				array = BinaryCodec.Slice(array, 1, array.Length - 1);
			}
			return array;
		}

		/// <summary>
		/// Returns boxed RSAParameters when key.GetStatus() is 1 and DSAParameters otherwise;
		/// callers tell them apart with an "is RSAParameters" test. Returns null when neither half
		/// of the key is present.
		/// </summary>
		protected internal static object ExtractKeyParameters(CryptoSession key)
		{
			if (key.GetStatus() == 1)
			{
				IPathPair privateKey = (IPathPair)(object)key.GetRecord();
				IKeyPair publicKey = (IKeyPair)(object)key.GetResult();
				if (privateKey == null && publicKey == null)
				{
					return null;
				}
				RSAParameters rsa = default(RSAParameters);
				if (publicKey != null)
				{
					rsa.Modulus = SecureSocketBase.ToUnsignedBytes(publicKey.b());
					rsa.Exponent = SecureSocketBase.ToUnsignedBytes(publicKey.p());
				}
				// When both halves exist, the private half's modulus replaces the public one. The
				// exponent and CRT values are only set when the private half also implements
				// IPathSet.
				if (privateKey != null)
				{
					rsa.Modulus = SecureSocketBase.ToUnsignedBytes(privateKey.b());
					rsa.D = SecureSocketBase.ToUnsignedBytes(privateKey.w());
					if ((object)privateKey is IPathSet)
					{
						IPathSet crt = (IPathSet)(object)privateKey;
						rsa.Exponent = SecureSocketBase.ToUnsignedBytes(crt.u());
						rsa.P = SecureSocketBase.ToUnsignedBytes(crt.L());
						rsa.Q = SecureSocketBase.ToUnsignedBytes(crt.H());
						rsa.DP = SecureSocketBase.ToUnsignedBytes(crt.C());
						rsa.DQ = SecureSocketBase.ToUnsignedBytes(crt.T());
						rsa.InverseQ = SecureSocketBase.ToUnsignedBytes(crt.E());
					}
				}
				return rsa;
			}
			IDecodedEntry dsaPrivate = (IDecodedEntry)(object)key.GetRecord();
			IEncodedEntry dsaPublic = (IEncodedEntry)(object)key.GetResult();
			if (dsaPrivate == null && dsaPublic == null)
			{
				return null;
			}
			DSAParameters dsa = default(DSAParameters);
			IKeySet domain = null;
			if (dsaPublic != null)
			{
				dsa.Y = SecureSocketBase.ToUnsignedBytes(dsaPublic.m());
				domain = dsaPublic.K();
			}
			// Domain values come from the public half when present, and from the private half only
			// when there is no public half.
			if (dsaPrivate != null)
			{
				dsa.X = SecureSocketBase.ToUnsignedBytes(dsaPrivate.g());
				if (dsaPublic == null)
				{
					domain = dsaPrivate.K();
				}
			}
			if (domain != null)
			{
				dsa.P = SecureSocketBase.ToUnsignedBytes(domain.I());
				dsa.G = SecureSocketBase.ToUnsignedBytes(domain.v());
				dsa.Q = SecureSocketBase.ToUnsignedBytes(domain.N());
			}
			return dsa;
		}

		/// <summary>
		/// Signs data with hostKey and appends a length, the algorithm name and the signature.
		/// Cryptographic failures become code 1013.
		/// </summary>
		protected internal void SendEncryptedKey(PacketBuffer packet, byte[] data)
		{
			try
			{
				object keyInfo = SecureSocketBase.ExtractKeyParameters(this.hostKey);
				string text;
				if (keyInfo is RSAParameters)
				{
					text = ResourceStrings.Jo;
				}
				else
				{
					text = ResourceStrings.JF;
				}
				byte[] array = CryptoUtil.SignHashWithAlgorithm(keyInfo, data, StringDecryptor.DecodeString4(748154558));
				// The outer length covers two 4-byte length prefixes plus the name and signature.
				// Example: a 7-character name and a 40-byte signature give 55.
				packet.WriteInt32(StringLengthHelper.Q(text, 726, 723) + array.Length + 8);
				packet.WriteString(text);
				packet.WriteBlock(array);
			}
			catch (CryptographicException ex)
			{
				string message = FramedStage.Concat(StringDecryptor.Decode(1153487870), CodecException.Jp(ex), 374, 371);
				throw new CodecException(1013, message);
			}
		}

		/// <summary>
		/// Splits data into type 94 records. Each piece fits the session's packet limit minus 48
		/// bytes and its remaining total. The loop blocks while the session's total is 0 and throws
		/// code 1001 if base.IsHandshaking turns false.
		/// </summary>
		protected internal virtual void ProcessBody(ChunkWriter session, byte[] data, int start, int count)
		{
			int offset = 0;
			int chunk = 0;
			while (offset < count)
			{
				while (session.GetTotal() == 0L)
				{
					((LogWriter)this).ScheduleDelay();
					if (!base.IsHandshaking())
					{
						string text = StringDecryptor.DecryptText(226261284);
						throw new CodecException(1001, text);
					}
				}
				object sync;
				nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(sync = this.Source, 192, 135);
				try
				{
					// Example: count 100000, GetFlags() 32768 and total 50000 give a first chunk
					// of min(100000, 32720) = 32720, then it is bounded again by the total.
					chunk = nsoftware.Sys.Internal.Public.CSystemTime.SmallerOf(count - offset, session.GetFlags() - 48, 642, 662);
					chunk = (int)RangeRemover.Q(chunk, session.GetTotal(), 91, 19);
					PacketBuffer packet = SecureSocketBase.CreateRecord((byte)94);
					packet.WriteInt32(session.GetMode());
					packet.WriteBlockSegment(data, start + offset, chunk);
					this.SendRecord(packet);
					// The session's total drops by each chunk sent; ApplyOffset grows it again
					// when the peer sends a type 93 record.
					session.ShrinkTotal(chunk);
					offset += chunk;
				}
				finally
				{
					BufferFinalizer.Q(sync, 909, 955);
				}
			}
		}

		protected internal void ProcessChunk(ChunkWriter session, byte[] data)
		{
			this.ProcessBody(session, data, 0, data.Length);
		}

		/// <summary>
		/// Waits for a queued record whose type is in expected and returns it. Other records are
		/// passed to ProcessStateMachine while waiting. awaitingReply also lets RestartCore wait
		/// for this call to finish.
		/// </summary>
		protected internal PacketBuffer ReceiveRecord(byte[] expected)
		{
			this.awaitingReply = true;
			PacketBuffer packet = null;
			object sync;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(sync = this.Source, 709, 642);
			try
			{
				try
				{
					while (this.awaitingReply)
					{
						packet = this.GetState();
						if (packet == null)
						{
							continue;
						}
						// awaitingReply turns false at the first match, which stops the scan.
						for (int i = 0; i < expected.Length && this.awaitingReply; i++)
						{
							this.awaitingReply = SecureSocketBase.ReadRecordType(packet) != expected[i];
						}
						// An empty expected array accepts whatever record arrives first.
						if (expected.Length == 0)
						{
							this.awaitingReply = false;
						}
						if (this.awaitingReply)
						{
							this.ProcessStateMachine(packet);
						}
					}
				}
				finally
				{
					// Cleared in finally, so an exception from GetState cannot leave RestartCore
					// waiting on awaitingReply.
					this.awaitingReply = false;
					HashtableAccessor.Jp(this.Source);
				}
			}
			finally
			{
				BufferFinalizer.Q(sync, 365, 347);
			}
			return packet;
		}

		protected internal PacketBuffer AppendTypedRecord(PacketBuffer packet, byte type)
		{
			return this.ProcessRecordWith(packet, new byte[]
			{
				type
			});
		}

		/// <summary>
		/// Sends and waits inside one section guarded on Source, so another caller cannot
		/// interleave a request between this send and its reply.
		/// </summary>
		protected internal PacketBuffer ProcessRecordWith(PacketBuffer packet, byte[] expected)
		{
			PacketBuffer result;
			object sync;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(sync = this.Source, 862, 793);
			try
			{
				this.SendRecord(packet);
				result = this.ReceiveRecord(expected);
			}
			finally
			{
				BufferFinalizer.Q(sync, 764, 714);
			}
			return result;
		}

		/// <summary>
		/// Brings the transport back to plaintext framing. It rewraps the algorithm lists, drops
		/// ciphers, MACs, compressors, keys, sessions and queued records, then runs the
		/// identification exchange and a full key exchange. It returns only once sessionState is 4.
		/// </summary>
		protected internal virtual void ResetFields()
		{
			this.keyExchangeAlgorithms = ResourceStrings.WrapListC(this.keyExchangeAlgorithms);
			this.hostKeyAlgorithms = ResourceStrings.WrapListE(this.hostKeyAlgorithms);
			this.cipherAlgorithms = ResourceStrings.WrapListB(this.cipherAlgorithms);
			this.macAlgorithms = ResourceStrings.WrapListD(this.macAlgorithms);
			this.compressionAlgorithms = ResourceStrings.WrapListA(this.compressionAlgorithms);
			this.sendSequence = 0;
			this.receiveSequence = 0;
			this.outgoingCipher = null;
			this.incomingCipher = null;
			this.outgoingMac = null;
			this.incomingMac = null;
			this.outgoingMacLength = 0;
			this.incomingMacLength = 0;
			this.macBytesRead = 0;
			this.compressBuffer = ComponentBase.EmptyBytes;
			this.decompressBuffer = ComponentBase.EmptyBytes;
			this.receivedMac = ComponentBase.EmptyBytes;
			this.compressor = null;
			this.decompressor = null;
			this.compressorStarted = false;
			this.decompressorStarted = false;
			this.receiveState = 0;
			this.packetLength = 0;
			this.bufferedBytes = 0;
			this.decryptedBytes = 0;
			// Block size 8 is used while no cipher is installed: WriteRecord pads to a multiple of
			// 8, and Deliver reads the first 8 bytes to find the record length.
			this.outgoingBlockSize = 8;
			this.incomingBlockSize = 8;
			this.clientMacKey = null;
			this.serverMacKey = null;
			this.sessionKey = null;
			this.serverWriteKey = null;
			this.clientIv = null;
			this.clientWriteKey = null;
			this.macHasher = null;
			this.finishedHash = null;
			this.verifyData = null;
			// Restores both finished-hash labels, because BuildFinishedHash writes them into its
			// input.
			this.clientLabel = StringDecryptor.DecodeString3(1452862072);
			this.serverLabel = StringDecryptor.GetText(1768584998);
			this.clientFinished = null;
			this.serverFinished = null;
			this.pendingData = null;
			this.nonceCounter = 0;
			InteropHelpers.ClearTable(this.sessions, 159, 168);
			nsoftware.Sys.Internal.Public.SystemIPHlpAPI.X(this.pendingPackets, 538, 575);
			this.ResetRetry();
			this.GetFlags2();
			this.RequestRenegotiation();
		}

		/// <summary>
		/// Sends the local identification line, then reads lines until one passes IsValidHost, and
		/// hands that line to SendLine. The input is switched to CRLF line mode only for this
		/// exchange and set back to EmptyBytes afterwards.
		/// </summary>
		protected internal void GetFlags2()
		{
			this.SendText(this.lastError);
			this.LogEvent(HelperElement.Concatenate(StringDecryptor.DecodeString3(1452862136), this.lastError, StringDecryptor.GetText(1768585057), 551, 556));
			this.SendString(this.lastError);
			this.SetInput(ComponentBase.CrLfBytes);
			this.SetActive(true);
			string text;
			while (true)
			{
				// This ScheduleDelay overload returns the next received line, unlike the LogWriter
				// version used for waiting.
				text = this.ScheduleDelay();
				if (SecureSocketBase.IsValidHost(text))
				{
					break;
				}
				string message = FramedStage.Concat(StringDecryptor.DecryptString(1421193922), text, 365, 360);
				CodecException error = new CodecException(1002, message);
				// With isOpen true a malformed line ends the exchange with code 1002; otherwise
				// the error is reported and the next line is read.
				if (this.isOpen)
				{
					throw error;
				}
				((ComponentBase)this).Report(error);
			}
			this.LogEvent(HelperElement.Concatenate(StringDecryptor.DecryptString3(1537393877), text, StringDecryptor.DecodeString3(1452862137), 688, 699));
			this.SendLine(text);
			this.SetActive(false);
			this.SetInput(ComponentBase.EmptyBytes);
		}

		/// <summary>
		/// Builds and force-sends a type 20 record, since sessionState is not 4 yet. The order of
		/// fields here must match the order ParseServerHello reads them in.
		/// </summary>
		protected internal void SendClientHello()
		{
			this.LogEvent(StringDecryptor.DecryptString(1421193789));
			PacketBuffer packet = SecureSocketBase.CreateRecord((byte)20);
			// Sixteen bytes from WritePadding lead the body; ParseServerHello skips the same 16
			// bytes in the peer's hello.
			packet.WritePadding(16);
			packet.WriteString(BinaryCodec.JoinWithSeparator(this.keyExchangeAlgorithms, StringDecryptor.DecryptText(226261274)));
			packet.WriteString(BinaryCodec.JoinWithSeparator(this.hostKeyAlgorithms, StringDecryptor.DecodeString4(748154622)));
			// The cipher, MAC and compression lists each appear twice, one string per direction,
			// matching the two negotiations per kind in ParseServerHello.
			packet.WriteString(BinaryCodec.JoinWithSeparator(this.cipherAlgorithms, StringDecryptor.DecodeString(1698793470)));
			packet.WriteString(BinaryCodec.JoinWithSeparator(this.cipherAlgorithms, StringDecryptor.DecodeString2(838501823)));
			packet.WriteString(BinaryCodec.JoinWithSeparator(this.macAlgorithms, StringDecryptor.DecryptString2(2062723265)));
			packet.WriteString(BinaryCodec.JoinWithSeparator(this.macAlgorithms, StringDecryptor.DecryptString(1421193920)));
			packet.WriteString(BinaryCodec.JoinWithSeparator(this.compressionAlgorithms, StringDecryptor.GetText(1768585139)));
			packet.WriteString(BinaryCodec.JoinWithSeparator(this.compressionAlgorithms, StringDecryptor.DecryptString3(1537393866)));
			// Two more strings, a false flag and an empty block close the body. ParseServerHello
			// discards the peer's two strings and rejects a true flag.
			packet.WriteString(StringDecryptor.GetText(1768584998));
			packet.WriteString(StringDecryptor.DecryptText(226261343));
			packet.WriteBool(false);
			packet.WriteBlock(ComponentBase.EmptyBytes);
			// Passes the body without the five-byte header to the subclass before it is encrypted
			// or padded.
			this.SendBytes2(packet.GetBytesFrom(5));
			// Resets the state to 0, so a type 20 record that arrives next is parsed instead of
			// rejected.
			this.sessionState = 0;
			this.LogEvent(StringDecryptor.DecodeString4(748154383));
			this.WriteRecord(packet, true);
		}

		public void SetPendingData(byte[] data)
		{
			this.pendingData = data;
		}

		public Descriptor GetServerKey()
		{
			Descriptor result = this.serverWriteKey;
			return result;
		}

		/// <summary>
		/// The text is read as base 16, the same base GetSessionKey uses to print the key.
		/// </summary>
		public void SetSessionKeyFromString(string value)
		{
			this.SetSessionKey(new Descriptor(value, 16));
		}

		/// <summary>
		/// Returns the key in base 16, or a fixed default string when no key has been set.
		/// </summary>
		public string GetSessionKey()
		{
			string result = StringDecryptor.DecodeString4(748154502);
			if (this.sessionKey != null)
			{
				result = this.sessionKey.Jr(16);
			}
			return result;
		}

		/// <summary>
		/// Chooses one of two parameter sets by comparing handshakeLabel with two ResourceStrings
		/// names. Each set fixes clientMacKey, serverMacKey, a key size of 1024 or 2048 bits, and
		/// the hash for macHasher; a random key of that size is then installed.
		/// </summary>
		public void InitializeKeys()
		{
			int keyBits = 0;
			try
			{
				if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(this.handshakeLabel, ResourceStrings.akg, 329, 258))
				{
					this.clientMacKey = new Descriptor(ResourceStrings.X, 16);
					this.serverMacKey = new Descriptor(StringDecryptor.DecryptString2(2062723131), 10);
					keyBits = 1024;
					this.macHasher = CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecodeString(1698793444));
				}
				else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(this.handshakeLabel, ResourceStrings.u, 175, 228))
				{
					this.clientMacKey = new Descriptor(ResourceStrings.r, 16);
					this.serverMacKey = new Descriptor(StringDecryptor.DecodeString3(1452862138), 10);
					keyBits = 2048;
					this.macHasher = CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecryptString3(1537393876));
				}
			}
			catch (CryptographicException ex)
			{
				string message = FramedStage.Concat(StringDecryptor.DecryptString2(2062723130), CodecException.Jp(ex), 157, 152);
				throw new CodecException(1006, message);
			}
			// keyBits / 8 random bytes: 128 bytes for the 1024-bit set and 256 bytes for the
			// 2048-bit set.
			this.SetSessionKey(new Descriptor(CryptoUtil.GenerateRandomBytes(keyBits / 8)));
		}

		/// <summary>
		/// Stores the key and at once passes the value computed by serverMacKey.p from sessionKey
		/// and clientMacKey to SendBuffer.
		/// </summary>
		public void SetSessionKey(Descriptor value)
		{
			this.sessionKey = value;
			this.SendBuffer(this.serverMacKey.p(this.sessionKey, this.clientMacKey));
		}

		/// <summary>
		/// Reads the peer's hello in the same field order SendClientHello writes. Each peer list is
		/// matched against the local list through NegotiateAlgorithm, which throws code 1003 when
		/// nothing matches.
		/// </summary>
		protected internal virtual void ParseServerHello(PacketBuffer packet)
		{
			this.LogEvent(StringDecryptor.DecodeString2(838501806));
			// The whole peer record is handed off before any field is read, so the subclass gets
			// it unchanged.
			this.SendRawBytes(packet.ToArray());
			packet.ReadExactBytes(16);
			this.handshakeLabel = this.NegotiateAlgorithm(this.keyExchangeAlgorithms, BinaryCodec.SplitStringDefault(packet.ReadString(), StringDecryptor.DecodeString(1698793470)), StringDecryptor.DecodeString(1698793240));
			this.keyLabel = this.NegotiateAlgorithm(this.hostKeyAlgorithms, BinaryCodec.SplitStringDefault(packet.ReadString(), StringDecryptor.DecryptString(1421193920)), StringDecryptor.DecryptString(1421193788));
			// Names are stored in fields as they stand: hashSeed and clientSeed take the two
			// cipher choices, serverSeed and macSeed the two MAC choices, keyExchangeSuite and
			// compressionLabel the two compression choices.
			this.hashSeed = this.NegotiateAlgorithm(this.cipherAlgorithms, BinaryCodec.SplitStringDefault(packet.ReadString(), StringDecryptor.Decode(1153487671)), StringDecryptor.Decode(1153487871));
			this.clientSeed = this.NegotiateAlgorithm(this.cipherAlgorithms, BinaryCodec.SplitStringDefault(packet.ReadString(), StringDecryptor.DecodeString4(748154622)), StringDecryptor.DecodeString4(748154376));
			this.serverSeed = this.NegotiateAlgorithm(this.macAlgorithms, BinaryCodec.SplitStringDefault(packet.ReadString(), StringDecryptor.DecryptString2(2062723265)), StringDecryptor.DecryptString2(2062723129));
			this.macSeed = this.NegotiateAlgorithm(this.macAlgorithms, BinaryCodec.SplitStringDefault(packet.ReadString(), StringDecryptor.DecryptString3(1537393866)), StringDecryptor.DecryptString3(1537393879));
			this.keyExchangeSuite = this.NegotiateAlgorithm(this.compressionAlgorithms, BinaryCodec.SplitStringDefault(packet.ReadString(), StringDecryptor.DecryptText(226261274)), StringDecryptor.DecryptText(226261285));
			this.compressionLabel = this.NegotiateAlgorithm(this.compressionAlgorithms, BinaryCodec.SplitStringDefault(packet.ReadString(), StringDecryptor.DecodeString2(838501823)), StringDecryptor.DecodeString2(838501807));
			// The two strings after the lists are read only to advance past them.
			packet.ReadString();
			packet.ReadString();
			// A true flag here is rejected with code 1004.
			if (packet.ReadBool())
			{
				string text = StringDecryptor.Decode(1153487868);
				throw new CodecException(1004, text);
			}
			this.LogEvent(StringDecryptor.DecodeString4(748154377));
		}

		public void SetClientAuth(bool value)
		{
			this.clientAuthRequired = value;
		}

		public bool IsClientAuth()
		{
			bool result = this.clientAuthRequired;
			return result;
		}

		public void SetBytesLimit(long value)
		{
			this.rekeyLimit = value;
		}

		public long GetBytesLimit()
		{
			long result = this.rekeyLimit;
			return result;
		}

		/// <summary>
		/// Starts a key exchange and blocks until sessionState is 4. It throws code 1001 if
		/// base.IsHandshaking turns false while waiting.
		/// </summary>
		protected internal void RequestRenegotiation()
		{
			object sync;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(sync = this.Source, 473, 414);
			try
			{
				this.LogEvent(StringDecryptor.DecodeString2(838501712));
				this.SendClientHello();
				this.SetAwaiting(true);
				while (this.sessionState != 4)
				{
					if (!base.IsHandshaking())
					{
						string text = StringDecryptor.DecodeString2(838501713);
						throw new CodecException(1001, text);
					}
					((LogWriter)this).ScheduleDelay();
				}
			}
			finally
			{
				BufferFinalizer.Q(sync, 274, 292);
			}
		}

		/// <summary>
		/// Hashes the identification labels, both hello payloads, pendingData and the exchange
		/// values with macHasher to get finishedHash. The first result is also kept as verifyData.
		/// </summary>
		protected internal void BuildFinishedHash()
		{
			this.ResetState();
			PacketBuffer packet = new PacketBuffer();
			packet.WriteString(this.clientLabel);
			packet.WriteString(this.serverLabel);
			packet.WriteBlock(this.clientFinished);
			packet.WriteBlock(this.serverFinished);
			packet.WriteBlock(this.pendingData);
			// When handshakeLabel matches IsMatchingKey, the sizes and the group values
			// clientMacKey and serverMacKey are hashed before the three key values; otherwise only
			// the three key values are hashed.
			if (ResourceStrings.IsMatchingKey(this.handshakeLabel))
			{
				if (!this.useCompression)
				{
					packet.WriteInt32(this.chunkSize);
				}
				packet.WriteInt32(this.outgoingSequence);
				if (!this.useCompression)
				{
					packet.WriteInt32(this.fragmentLimit);
				}
				packet.WriteBlock(this.clientMacKey.C());
				packet.WriteBlock(this.serverMacKey.C());
				packet.WriteBlock(this.serverWriteKey.C());
				packet.WriteBlock(this.clientIv.C());
				packet.WriteBlock(this.clientWriteKey.C());
			}
			else
			{
				packet.WriteBlock(this.serverWriteKey.C());
				packet.WriteBlock(this.clientIv.C());
				packet.WriteBlock(this.clientWriteKey.C());
			}
			try
			{
				this.finishedHash = AesHelper.Q(this.macHasher, packet.ToArray(), 948, 905);
			}
			catch (CryptographicException ex)
			{
				string text = FramedStage.Concat(StringDecryptor.DecryptString(1421193791), CodecException.Jp(ex), 191, 186);
				throw new CodecException(1011, text);
			}
			// verifyData is only set while it is null, so later rebuilds keep the first value
			// until ResetFields clears it. DeriveKeyMaterial mixes it into every key.
			if (this.verifyData == null)
			{
				this.verifyData = this.finishedHash;
			}
		}

		/// <summary>
		/// Builds the hash on first use only; repeated calls return the same array.
		/// </summary>
		public byte[] GetClientFinished()
		{
			if (this.finishedHash == null)
			{
				this.BuildFinishedHash();
			}
			return this.finishedHash;
		}

		/// <summary>
		/// Also builds the hash on first use, because BuildFinishedHash sets verifyData only while
		/// it is null.
		/// </summary>
		public byte[] GetServerFinished()
		{
			if (this.verifyData == null)
			{
				this.BuildFinishedHash();
			}
			return this.verifyData;
		}

		/// <summary>
		/// Derives six byte arrays, one per letter A to F. Each length comes from
		/// ProtocolCodeMapper for the negotiated cipher or MAC name, and the letter keeps the
		/// arrays distinct.
		/// </summary>
		protected internal void DeriveKeyBlock()
		{
			this.clientKey = this.DeriveKeyMaterial('A', ProtocolCodeMapper.MapSslProtocol(this.hashSeed));
			this.clientMacKeyBytes = this.DeriveKeyMaterial('C', ProtocolCodeMapper.MapSslCipher(this.hashSeed));
			this.serverKey = this.DeriveKeyMaterial('E', ProtocolCodeMapper.MapDialFlag(this.serverSeed, this.alternateKeySizes));
			this.keyBlockBytes = this.DeriveKeyMaterial('B', ProtocolCodeMapper.MapSslProtocol(this.clientSeed));
			this.serverMacKeyBytes = this.DeriveKeyMaterial('D', ProtocolCodeMapper.MapSslCipher(this.clientSeed));
			this.keyBlockTail = this.DeriveKeyMaterial('F', ProtocolCodeMapper.MapDialFlag(this.macSeed, this.alternateKeySizes));
		}

		/// <summary>
		/// The first digest hashes the secret block, the exchange hash, the letter and verifyData.
		/// Each further digest hashes the secret, the exchange hash and all output so far, until
		/// length bytes are filled.
		/// </summary>
		public byte[] DeriveKeyMaterial(char letter, int length)
		{
			byte[] result;
			try
			{
				byte[] output = new byte[length];
				byte[] exchangeHash = this.GetClientFinished();
				byte[] secret = this.clientWriteKey.C();
				PacketBuffer buffer = new PacketBuffer();
				buffer.WriteBlock(secret);
				buffer.WriteAll(exchangeHash);
				buffer.WriteByte((byte)letter);
				buffer.WriteAll(this.verifyData);
				byte[] digest = AesHelper.Q(this.macHasher, buffer.ToArray(), 536, 549);
				// Example: length 32 with a 20-byte digest copies 20 bytes, then min(12, 20) = 12
				// bytes from the second digest. filled then becomes 40, which ends the loop.
				int filled = nsoftware.Sys.Internal.Public.CSystemTime.SmallerOf(digest.Length, length, 343, 323);
				ArrayCopier.d(digest, 0, output, 0, filled);
				while (filled < output.Length)
				{
					buffer = new PacketBuffer();
					buffer.WriteBlock(secret);
					buffer.WriteAll(exchangeHash);
					buffer.WriteData(output, 0, filled);
					digest = AesHelper.Q(this.macHasher, buffer.ToArray(), 443, 390);
					ArrayCopier.d(digest, 0, output, filled, nsoftware.Sys.Internal.Public.CSystemTime.SmallerOf(length - filled, digest.Length, 380, 360));
					filled += digest.Length;
				}
				result = output;
			}
			catch (CryptographicException ex)
			{
				string text = string.Concat(new object[]
				{
					StringDecryptor.DecryptString(1421193790),
					letter,
					StringDecryptor.Decode(1153487869),
					CodecException.Jp(ex)
				});
				throw new CodecException(1012, text);
			}
			return result;
		}

		/// <summary>
		/// Installs the outgoing cipher, MAC and compressor and resets compressorStarted.
		/// Cryptographic failures become code 1006.
		/// </summary>
		protected internal void InitializeEncryption(string cipherName, byte[] iv, byte[] key, string macName, byte[] macKey, string compressionName)
		{
			try
			{
				// Cleared first so CreateTransform can set it again only for counter-mode ciphers.
				this.plainBlock = null;
				this.outgoingCipher = this.CreateTransform(cipherName, 1, key, iv);
				this.outgoingBlockSize = CryptoUtil.GetOutputBlockSize(this.outgoingCipher);
				if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(macName, StringDecryptor.DecodeString4(748154378), 1004, 935))
				{
					this.outgoingMac = null;
					this.outgoingMacLength = 0;
				}
				else
				{
					// The MAC algorithm name is rebuilt from the first two parts of macName.
					this.outgoingMac = CryptoUtil.CreateKeyedHashAlgorithm(BinaryCodec.JoinStringsRange(StringDecryptor.DecryptText(226261343), BinaryCodec.SplitStringDefault(macName, StringDecryptor.DecodeString3(1452862139)), 0, 2));
					CryptoUtil.SetHashKey(this.outgoingMac, macKey);
					this.outgoingMacLength = CryptoUtil.GetHashSize((HashAlgorithm)this.outgoingMac);
					// The MAC length starts in bits and is set to 96 when macName contains the
					// marker text, then divided by 8. Example: a 160-bit hash gives 20 bytes, or
					// 12 bytes with the marker.
					int index = nsoftware.Sys.Internal.Public.SMIMECryptProv.IndexOfText(macName, StringDecryptor.DecodeString3(1452862140), 1010, 1019);
					if (index > -1)
					{
						this.outgoingMacLength = 96;
					}
					this.outgoingMacLength /= 8;
				}
				// Only the matching compression name creates a DeflateCompressor and a 65536-byte
				// work buffer; any other name disables compression.
				if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(compressionName, StringDecryptor.DecodeString(1698793243), 607, 532))
				{
					this.compressor = new DeflateCompressor();
					this.compressBuffer = new byte[65536];
				}
				else
				{
					this.compressor = null;
					this.compressBuffer = null;
				}
				this.compressorStarted = false;
			}
			catch (CryptographicException ex)
			{
				string text = StringDecryptor.DecryptString2(2062723128) + CodecException.Jp(ex);
				throw new CodecException(1006, text);
			}
		}

		/// <summary>
		/// Creates a transform with no padding. Names ending in the special suffix run in counter
		/// mode: that suffix is stripped, ECB is used, and the IV becomes the counter. Other names
		/// use CBC with the IV. Direction 0 gives a decryptor, any other value an encryptor.
		/// </summary>
		protected internal ICryptoTransform CreateTransform(string name, int direction, byte[] key, byte[] iv)
		{
			SymmetricAlgorithm algorithm;
			bool counterMode = false;
			byte[] initialVector = iv;
			if (!BlockCipherBase.Q(name, StringDecryptor.DecodeString2(838501714), 16, 53))
			{
				algorithm = CryptoUtil.CreateSymmetricAlgorithm(name);
				CryptoUtil.SetCipherMode(algorithm, CipherMode.CBC);
			}
			else
			{
				// Counter-mode names are refused with code 702 when ReadyFlag is set.
				if (ComponentBase.ReadyFlag)
				{
					throw new CodecException(702, HelperElement.Concatenate(StringDecryptor.DecodeString2(838501715), name, StringDecryptor.DecryptString(1421193785), 321, 330));
				}
				// Drops the last four characters. Example: a 10-character name keeps its first 6.
				name = BinaryCodec.SubstringRange(name, 0, StringLengthHelper.Q(name, 975, 970) - 4);
				algorithm = CryptoUtil.CreateSymmetricAlgorithm(name);
				CryptoUtil.SetCipherMode(algorithm, CipherMode.ECB);
				initialVector = null;
				counterMode = true;
			}
			// No padding mode is needed because WriteRecord already pads every record to a
			// multiple of the block size.
			CryptoUtil.SetPaddingMode(algorithm, PaddingMode.None);
			ICryptoTransform result;
			if (direction == 0)
			{
				// For decryption in counter mode, ivBlock is set from iv; BufferIncoming passes
				// ivBlock to TransformBlockWith.
				if (counterMode)
				{
					this.ivBlock = (byte[])Collection2.J(iv, 617, 538);
					result = TextAppender.J(algorithm, key, initialVector, 868, 807);
				}
				else
				{
					this.ivBlock = null;
					result = XteaBlockCodec.CreateDecryptorFrom(algorithm, key, initialVector, 684, 670);
				}
			}
			else
			{
				if (counterMode)
				{
					// For encryption in counter mode, plainBlock gets its own copy of iv, because
					// TransformBlockWith advances the counter in place.
					this.plainBlock = (byte[])iv.Clone();
				}
				else
				{
					this.plainBlock = null;
				}
				result = algorithm.CreateEncryptor(key, initialVector);
			}
			return result;
		}

		/// <summary>
		/// Mirrors InitializeEncryption for the incoming direction and also sizes receivedMac to
		/// the MAC length. Cryptographic failures become code 1006.
		/// </summary>
		protected internal void InitializeDecryption(string cipherName, byte[] iv, byte[] key, string macName, byte[] macKey, string compressionName)
		{
			try
			{
				this.ivBlock = null;
				this.incomingCipher = this.CreateTransform(cipherName, 0, key, iv);
				this.incomingBlockSize = CryptoUtil.GetOutputBlockSize(this.incomingCipher);
				if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(macName, StringDecryptor.DecodeString(1698793242), 906, 961))
				{
					this.incomingMac = null;
					this.incomingMacLength = 0;
				}
				else
				{
					this.incomingMac = CryptoUtil.CreateKeyedHashAlgorithm(BinaryCodec.JoinStringsRange(StringDecryptor.DecodeString4(748154502), BinaryCodec.SplitStringDefault(macName, StringDecryptor.DecryptText(226261313)), 0, 2));
					CryptoUtil.SetHashKey(this.incomingMac, macKey);
					this.incomingMacLength = CryptoUtil.GetHashSize((HashAlgorithm)this.incomingMac);
					int index = nsoftware.Sys.Internal.Public.SMIMECryptProv.IndexOfText(macName, StringDecryptor.DecryptText(226261282), 102, 111);
					if (index > -1)
					{
						this.incomingMacLength = 96;
					}
					this.incomingMacLength /= 8;
				}
				this.receivedMac = new byte[this.incomingMacLength];
				if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(compressionName, StringDecryptor.DecodeString(1698793243), 253, 182))
				{
					this.decompressor = new Decompressor();
					this.decompressBuffer = new byte[65536];
				}
				else
				{
					this.decompressor = null;
					this.decompressBuffer = null;
				}
				this.decompressorStarted = false;
			}
			catch (CryptographicException ex)
			{
				string text = StringDecryptor.DecryptString2(2062723135) + CodecException.Jp(ex);
				throw new CodecException(1006, text);
			}
		}

		/// <summary>
		/// With no counter it is a plain block transform. With a counter it encrypts the counter to
		/// get keystream, XORs that with the input, and advances the counter once per block.
		/// </summary>
		protected internal int TransformBlockWith(ICryptoTransform transform, byte[] counter, byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			if (counter == null)
			{
				return transform.TransformBlock(input, inputOffset, count, output, outputOffset);
			}
			// count must be a multiple of counter.Length. Example: 32 bytes with a 16-byte counter
			// takes two keystream blocks and advances the counter twice.
			int remaining = count;
			byte[] keystream = new byte[counter.Length];
			while (remaining > 0)
			{
				transform.TransformBlock(counter, 0, counter.Length, keystream, 0);
				for (int i = 0; i < counter.Length; i++)
				{
					output[outputOffset + i] = (byte)(keystream[i] ^ input[inputOffset + i]);
				}
				outputOffset += counter.Length;
				inputOffset += counter.Length;
				remaining -= counter.Length;
				this.IncrementCounter(counter);
			}
			return count;
		}

		/// <summary>
		/// Treats the counter as 4-byte big-endian words and adds one to the last word, carrying
		/// into the word before it. Example: a last word of 4294967295 becomes 0 and the word
		/// before it increases by one.
		/// </summary>
		private void IncrementCounter(byte[] counter)
		{
			int offset = counter.Length - 4;
			while (offset > 0)
			{
				long value = BinaryCodec.ReadBigEndianLong(counter, offset, 4);
				value++;
				if (value <= 4294967295L)
				{
					BinaryCodec.WriteLongBigEndian(value, counter, offset, 4);
					return;
				}
				value = 0L;
				BinaryCodec.WriteLongBigEndian(value, counter, offset, 4);
				offset -= 4;
			}
		}

		/// <summary>
		/// Returns hostKey's status (1 selects RSA in ExtractKeyParameters), or 0 when there is no
		/// key or its flag is not set.
		/// </summary>
		protected internal int CheckRenegotiation()
		{
			if (this.hostKey != null && this.hostKey.CheckFlag())
			{
				return this.hostKey.GetStatus();
			}
			return 0;
		}

		/// <summary>
		/// Writes the algorithm name, then the RSA exponent and modulus, or the DSA P, Q, G and Y
		/// values, each through a Descriptor built from the bytes in ExtractKeyParameters.
		/// </summary>
		protected internal byte[] ExportPublicKey()
		{
			PacketBuffer packet = new PacketBuffer();
			object keyInfo = SecureSocketBase.ExtractKeyParameters(this.hostKey);
			if (keyInfo is RSAParameters)
			{
				RSAParameters rsa = (RSAParameters)keyInfo;
				packet.WriteString(ResourceStrings.Jo);
				packet.WriteBlock(new Descriptor(1, rsa.Exponent).C());
				packet.WriteBlock(new Descriptor(1, rsa.Modulus).C());
			}
			else
			{
				DSAParameters dsa = (DSAParameters)keyInfo;
				packet.WriteString(ResourceStrings.JF);
				packet.WriteBlock(new Descriptor(1, dsa.P).C());
				packet.WriteBlock(new Descriptor(1, dsa.Q).C());
				packet.WriteBlock(new Descriptor(1, dsa.G).C());
				packet.WriteBlock(new Descriptor(1, dsa.Y).C());
			}
			return packet.ToArray();
		}

		/// <summary>
		/// Creates a session with a free number and sends its open request; FillRecord blocks until
		/// the peer answers.
		/// </summary>
		protected internal ChunkWriter CreateRequestRecord(string name, object[] arguments)
		{
			ChunkWriter session = this.GetOrCreateSession(name);
			this.FillRecord(session, arguments);
			ChunkWriter result = session;
			return result;
		}

		/// <summary>
		/// Sends a type 90 open record and waits for 91 (confirm) or 92 (refuse). On confirmation
		/// it sets the session's range and calls CompleteRecord; on refusal it removes the session
		/// and throws code 1020.
		/// </summary>
		public void FillRecord(ChunkWriter session, object[] arguments)
		{
			string name = session.GetName();
			PacketBuffer packet = SecureSocketBase.CreateRecord((byte)90);
			packet.WriteString(name);
			packet.WriteInt32(session.GetPosition());
			packet.WriteInt32(session.GetRemaining());
			packet.WriteInt32(session.GetLimit());
			// For the two names matched here, four more fields are appended, taken from
			// arguments[0..3] as string, int, string, int.
			if (BinaryCodec.TextEquals(name, StringDecryptor.DecryptString2(2062723134)) || BinaryCodec.TextEquals(name, StringDecryptor.DecryptString(1421193784)))
			{
				packet.WriteString((string)arguments[0]);
				packet.WriteInt32((int)arguments[1]);
				packet.WriteString((string)arguments[2]);
				packet.WriteInt32((int)arguments[3]);
			}
			PacketBuffer reply = this.ProcessRecordWith(packet, new byte[]
			{
				91,
				92
			});
			switch (SecureSocketBase.ReadRecordType(reply))
			{
			case 91:
				session = this.GetSession(reply, false);
				// The reply gives the values for SetRange, read in order after the session number.
				session.SetRange(reply.ReadInt32(), reply.ReadIntegerOfSize(4), reply.ReadInt32());
				this.LogEvent(ExceptionMessageBuilder.Q(new string[]
				{
					StringDecryptor.DecodeString(1698793245),
					session.GetName(),
					StringDecryptor.DecryptString(1421193787),
					session.GetKey(),
					StringDecryptor.Decode(1153487866)
				}, 87, 110));
				this.CompleteRecord(session);
				break;
			case 92:
				session = this.GetSession(reply, false);
				ContextEntry.RemoveFromTable(this.sessions, session.GetKey(), 808, 834);
				throw new CodecException(1020, StringDecryptor.DecodeString(1698793244));
			}
		}

		/// <summary>
		/// Searches from nonceCounter for a number with no session, wrapping at 100, and throws
		/// code 1020 once all 100 are taken. Example: nonceCounter 98 with 98 and 99 in use picks
		/// 0.
		/// </summary>
		public virtual ChunkWriter GetOrCreateSession(string name)
		{
			int number = this.nonceCounter;
			while (HashtableAccessor.H(this.sessions, EnvironmentProbe.JoinValues(StringDecryptor.DecodeString3(1452862072), (object)number, 726, 715)) != null)
			{
				number = (number + 1) % 100;
				if (number == this.nonceCounter)
				{
					throw new CodecException(1020, StringDecryptor.DecodeString2(838501716));
				}
			}
			this.nonceCounter = number;
			this.LogEvent(CodecException.X(new object[]
			{
				StringDecryptor.DecodeString3(1452862141),
				name,
				StringDecryptor.DecryptString3(1537393878),
				number,
				StringDecryptor.DecryptText(226261283)
			}, 435, 397));
			ChunkWriter session = new ChunkWriter(this, name, EnvironmentProbe.JoinValues(StringDecryptor.DecryptString3(1537393799), (object)number, 903, 922));
			// The new session starts with initialWindowSize and maxPacketSize as its layout.
			session.SetLayout(number, this.initialWindowSize, this.maxPacketSize);
			HashtableAccessor.r(this.sessions, string.Concat((object)StringDecryptor.DecodeString2(838501840), (object)number), session);
			return session;
		}

		protected internal ChunkWriter FindSession(string name)
		{
			if (!SocketSession.HasEntry(this.sessions, name, 396, 448))
			{
				throw new CodecException(1021, StringDecryptor.DecodeString4(748154379));
			}
			return (ChunkWriter)HashtableAccessor.H(this.sessions, name);
		}

		/// <summary>
		/// Reads a session number from the packet and looks it up, throwing code 1023 when it is
		/// unknown. With consume set, the packet length is charged against the session's receive
		/// window, and an empty window is topped up at once.
		/// </summary>
		protected internal ChunkWriter GetSession(PacketBuffer packet, bool consume)
		{
			string key = EnvironmentProbe.JoinValues(StringDecryptor.DecryptString2(2062723258), (object)packet.ReadInt32(), 199, 218);
			if (!SocketSession.HasEntry(this.sessions, key, 34, 110))
			{
				string text = StringDecryptor.DecodeString4(748154388);
				throw new CodecException(1023, text);
			}
			ChunkWriter session = (ChunkWriter)HashtableAccessor.H(this.sessions, key);
			if (consume)
			{
				int length = packet.GetLength();
				session.ShrinkRemaining(length);
				if (session.GetRemaining() <= 0)
				{
					this.SendSessionHeader(session);
				}
			}
			return session;
		}

		/// <summary>
		/// Sends a type 93 record that restores the receive window to initialWindowSize. Example:
		/// with 1048576 as the target and -100 remaining, the increment is 1048676.
		/// </summary>
		protected internal void SendSessionHeader(ChunkWriter session)
		{
			int increment = this.initialWindowSize - session.GetRemaining();
			PacketBuffer packet = SecureSocketBase.CreateRecord((byte)93);
			packet.WriteInt32(session.GetMode());
			packet.WriteInt32(increment);
			this.SendRecord(packet);
			session.GrowRemaining(increment);
		}

		public void ReleaseSession(ChunkWriter session)
		{
			session.Finish();
			session.FlushPending();
		}

		/// <summary>
		/// Sends a type 5 record carrying data and waits for a type 6 reply, logging before and
		/// after.
		/// </summary>
		protected internal void LogFormatted(string data)
		{
			this.LogEvent(HelperElement.Concatenate(StringDecryptor.DecodeString(1698793247), data, StringDecryptor.DecryptString2(2062723293), 168, 163));
			PacketBuffer packet = SecureSocketBase.CreateRecord((byte)5);
			packet.WriteString(data);
			this.AppendTypedRecord(packet, 6);
			this.LogEvent(HelperElement.Concatenate(StringDecryptor.DecodeString4(748154389), data, StringDecryptor.DecodeString2(838501717), 840, 835));
		}

		/// <summary>
		/// Picks a name through ComposeHeader and logs it. When nothing matches it throws code 1003
		/// with the peer's list in the message.
		/// </summary>
		private string NegotiateAlgorithm(string[] local, string[] remote, string label)
		{
			string text = this.ComposeHeader(local, remote);
			if (text == null)
			{
				string message = ExceptionMessageBuilder.Q(new string[]
				{
					StringDecryptor.GetText(1768585148),
					label,
					StringDecryptor.DecryptString2(2062723133),
					BinaryCodec.JoinWithSeparator(remote, StringDecryptor.DecryptString2(2062723265)),
					StringDecryptor.DecodeString(1698793241)
				}, 984, 993);
				throw new CodecException(1003, message);
			}
			this.LogEvent(ExceptionMessageBuilder.Q(new string[]
			{
				StringDecryptor.Decode(1153487867),
				label,
				StringDecryptor.GetText(1768585149),
				text,
				StringDecryptor.DecryptString2(2062723293)
			}, 518, 575));
			return text;
		}

		/// <summary>
		/// Returns the first local name found in the remote list, so local order decides. Example:
		/// local {a, b} and remote {b, a} give a. Null means no overlap.
		/// </summary>
		protected internal static string MatchNames(string[] local, string[] remote)
		{
			for (int i = 0; i < local.Length; i++)
			{
				for (int j = 0; j < remote.Length; j++)
				{
					if (BinaryCodec.TextEquals(local[i], remote[j]))
					{
						return local[i];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Peeks byte 0 without advancing the read position, so the caller can still read the body
		/// afterwards.
		/// </summary>
		public static int ReadRecordType(PacketBuffer packet)
		{
			int result = packet.PeekByte(0);
			return result;
		}

		/// <summary>
		/// Grows the session's send total by amount; ProcessBody waits on this total before
		/// sending.
		/// </summary>
		protected internal virtual void ApplyOffset(ChunkWriter session, int amount)
		{
			session.GrowTotal(amount);
		}

		/// <summary>
		/// Handles transport and session records and returns true for each one it consumed. Any
		/// other type returns false, and Deliver then queues it for ReceiveRecord.
		/// </summary>
		protected internal virtual bool ProcessStateMachine(PacketBuffer packet)
		{
			ChunkWriter session = null;
			int type = SecureSocketBase.ReadRecordType(packet);
			switch (type)
			{
			case 1:
			{
				// A type 1 record carries a code, a description and one more string that is read
				// only to advance. The transport is then stopped through RunStateMachine.
				int reason = packet.ReadInt32();
				string description = packet.ReadString();
				packet.ReadString();
				this.LogEvent(CodecException.X(new object[]
				{
					StringDecryptor.DecryptString2(2062723132),
					reason,
					StringDecryptor.DecryptString2(2062723123),
					description
				}, 509, 451));
				this.RunStateMachine(false, false);
				return true;
			}
			// Type 2 records are consumed and ignored.
			case 2:
				return true;
			// A type 20 record in state 4 means the peer started a new exchange, so the local
			// hello is sent first. In any state other than 0 or 4 it is rejected with code 13003.
			case 20:
				if (this.sessionState == 4)
				{
					this.LogEvent(StringDecryptor.DecodeString4(748154391));
					this.SendClientHello();
				}
				else if (this.sessionState != 0)
				{
					string text = StringDecryptor.DecryptText(226261280);
					throw new CodecException(13003, text);
				}
				this.ParseServerHello(packet);
				this.sessionState = 1;
				return true;
			case 21:
				// Type 21 is only accepted in state 3. Accepting it establishes the session and
				// restarts the byte count used for re-keying.
				if (this.sessionState != 3)
				{
					string text = StringDecryptor.DecodeString(1698793246);
					throw new CodecException(13003, text);
				}
				this.OnSessionEstablished();
				if (this.clientAuthRequired)
				{
					this.OnHandshakeStart();
				}
				this.LogEvent(StringDecryptor.GetText(1768585150));
				this.sessionState = 4;
				this.bytesSinceRekey = 0L;
				return true;
			case 93:
				session = this.GetSession(packet, false);
				this.ApplyOffset(session, packet.ReadInt32());
				return true;
			// Data records consume receive window through GetSession(packet, true) before being
			// handed on.
			case 94:
				this.HandleRecord(this.GetSession(packet, true), packet);
				return true;
			case 95:
				this.OnSessionRecord(this.GetSession(packet, true), packet);
				return true;
			case 96:
				session = this.GetSession(packet, false);
				this.LogEvent(HelperElement.Concatenate(StringDecryptor.DecodeString4(748154390), session.GetKey(), StringDecryptor.Decode(1153487866), 852, 863));
				this.OnSessionCreated(session);
				return true;
			// The peer closed the session: it is released, removed from the table, and
			// ProcessIncoming is called.
			case 97:
				session = this.GetSession(packet, false);
				this.ReleaseSession(session);
				ContextEntry.RemoveFromTable(this.sessions, EnvironmentProbe.JoinValues(StringDecryptor.DecryptString2(2062723258), (object)session.GetPosition(), 519, 538), 320, 298);
				this.LogEvent(HelperElement.Concatenate(StringDecryptor.DecryptText(226261281), session.GetKey(), StringDecryptor.DecryptString3(1537393873), 174, 165));
				this.ProcessIncoming(session);
				return true;
			// Reads the request name and a reply flag. When a reply is wanted, it sends type 99 if
			// the subclass set handled[0] and type 100 if not. ProcessEnvelope only runs for
			// handled requests.
			case 98:
			{
				session = this.GetSession(packet, false);
				string request = packet.ReadString();
				bool wantReply = packet.ReadBool();
				bool[] handled = new bool[1];
				this.ProcessMessage(session, request, packet, handled);
				if (wantReply)
				{
					PacketBuffer reply;
					if (handled[0])
					{
						reply = SecureSocketBase.CreateRecord((byte)99);
					}
					else
					{
						reply = SecureSocketBase.CreateRecord((byte)100);
					}
					reply.WriteInt32(session.GetMode());
					session.Emit(reply);
				}
				if (handled[0])
				{
					this.ProcessEnvelope(session, request, packet);
				}
				return true;
			}
			default:
				return false;
			}
		}

		/// <summary>
		/// Appends bytes to receiveBuffer and, once a cipher is installed, decrypts in place every
		/// complete block not yet decrypted. Example: 20 buffered, 8 decrypted and block size 8
		/// give 8 more bytes to decrypt now.
		/// </summary>
		private void BufferIncoming(byte[] data, int offset, int count)
		{
			try
			{
				ArrayCopier.d(data, offset, this.receiveBuffer, this.bufferedBytes, count);
			}
			catch (Exception ex)
			{
				string message = FramedStage.Concat(StringDecryptor.DecodeString2(838501718), CodecException.Jp(ex), 459, 462);
				throw new CodecException(ex, 1015, message);
			}
			this.bufferedBytes += count;
			if (this.incomingCipher == null)
			{
				return;
			}
			int available = (this.bufferedBytes - this.decryptedBytes) / this.incomingBlockSize * this.incomingBlockSize;
			if (available <= 0)
			{
				return;
			}
			try
			{
				this.decryptedBytes += this.TransformBlockWith(this.incomingCipher, this.ivBlock, this.receiveBuffer, this.decryptedBytes, available, this.receiveBuffer, this.decryptedBytes);
			}
			catch (Exception ex)
			{
				string message = FramedStage.Concat(StringDecryptor.DecodeString4(748154384), CodecException.Jp(ex), 576, 581);
				throw new CodecException(1015, message);
			}
		}

		/// <summary>
		/// Consumes socket data in arbitrary pieces. Bytes are split into header block, body and
		/// MAC; each complete record is verified, unpadded and decompressed, then dispatched. Any
		/// failure is stored through SetException rather than thrown.
		/// </summary>
		public override void Deliver(byte[] data, bool final)
		{
			try
			{
				if (!this.PopWorker())
				{
					return;
				}
				int remaining = data.Length;
				int offset = 0;
				while (remaining > 0)
				{
					int count = 0;
					if (this.receiveState == 0)
					{
						this.macBytesRead = 0;
						this.decryptedBytes = 0;
						this.bufferedBytes = 0;
						this.packetLength = 0;
						this.receiveState = 1;
					}
					if (this.receiveState == 1)
					{
						// Reads only up to one block, so the length field can be decrypted before
						// the rest of the record is known.
						count = nsoftware.Sys.Internal.Public.CSystemTime.SmallerOf(remaining, this.incomingBlockSize - this.bufferedBytes, 709, 721);
						this.BufferIncoming(data, offset, count);
						offset += count;
						remaining -= count;
						if (this.bufferedBytes < this.incomingBlockSize)
						{
							continue;
						}
						// Adds the four bytes of the length field itself. Example: a field of 20
						// gives a 24-byte record.
						this.packetLength = BinaryCodec.ReadUInt32(this.receiveBuffer, 0) + 4;
						// The declared length must cover the block already read and must not
						// exceed the largest of the buffer size, initialWindowSize and
						// maxPacketSize.
						if (this.packetLength < this.bufferedBytes || this.packetLength > Math.Max(this.receiveBuffer.Length, Math.Max(this.initialWindowSize, this.maxPacketSize)))
						{
							throw new CodecException(1015, "Invalid packet length: " + this.packetLength);
						}
						if (this.packetLength > this.receiveBuffer.Length)
						{
							byte[] larger = new byte[this.packetLength];
							ArrayCopier.d(this.receiveBuffer, 0, larger, 0, this.bufferedBytes);
							this.receiveBuffer = larger;
						}
						this.receiveState = 2;
					}
					if (this.receiveState == 2)
					{
						count = nsoftware.Sys.Internal.Public.CSystemTime.SmallerOf(remaining, this.packetLength - this.bufferedBytes, 809, 829);
						this.BufferIncoming(data, offset, count);
						offset += count;
						remaining -= count;
						if (this.bufferedBytes < this.packetLength)
						{
							continue;
						}
						this.receiveState = 3;
					}
					// MAC bytes are copied straight from the input, not through BufferIncoming,
					// because the MAC travels unencrypted after the record.
					if (this.incomingMacLength > 0)
					{
						count = nsoftware.Sys.Internal.Public.CSystemTime.SmallerOf(remaining, this.incomingMacLength - this.macBytesRead, 348, 328);
						ArrayCopier.d(data, offset, this.receivedMac, this.macBytesRead, count);
						this.macBytesRead += count;
						offset += count;
						remaining -= count;
					}
					if (this.macBytesRead < this.incomingMacLength)
					{
						continue;
					}
					// Recomputes the MAC over the receive sequence and the decrypted record and
					// compares it byte by byte; a mismatch throws code 1015 naming the sequence
					// number.
					if (this.incomingMac != null)
					{
						HashHelperBase.J(this.incomingMac, 944, 1009);
						byte[] sequence = BinaryCodec.IntToFourBytes(this.receiveSequence);
						HashHelper.X(this.incomingMac, sequence, 0, sequence.Length, sequence, 0, 706, 680);
						HashHelper.X(this.incomingMac, this.receiveBuffer, 0, this.packetLength, this.receiveBuffer, 0, 704, 682);
						RecordSession.FinalizeHash(this.incomingMac, ComponentBase.EmptyBytes, 0, 0, 806, 799);
						byte[] expected = CryptoUtil.GetHashValue((HashAlgorithm)this.incomingMac);
						for (int i = 0; i < this.incomingMacLength; i++)
						{
							if (expected[i] != this.receivedMac[i])
							{
								string message = ErrorHelper.J(StringDecryptor.DecryptText(226261470), (object)this.receiveSequence, StringDecryptor.DecodeString(1698793412), 227, 195);
								throw new CodecException(1015, message);
							}
						}
					}
					// Advances for every record, with or without a MAC, to stay in step with the
					// peer's send sequence.
					this.receiveSequence++;
					// The padding byte must leave room for a body. Example: packetLength 24 with
					// padding 9 gives a 10-byte body from offset 5.
					if (this.packetLength < 5 || this.receiveBuffer[4] > this.packetLength - 5)
					{
						throw new CodecException(1015, "Invalid padding length: " + this.receiveBuffer[4]);
					}
					byte[] payload = BinaryCodec.Slice(this.receiveBuffer, 5, this.packetLength - 5 - this.receiveBuffer[4]);
					if (this.decompressor != null)
					{
						int position = 0;
						// The first compressed record must start with a two-byte header: low
						// nibble 8 in the first byte, first byte at most 127, flag bit 32 clear,
						// and the two bytes read as a 16-bit number divisible by 31.
						if (!this.decompressorStarted)
						{
							string error = null;
							int method = payload[position++] & 255;
							int flags = payload[position++] & 255;
							if ((method & 15) != 8)
							{
								error = StringDecryptor.DecryptString2(2062723122);
							}
							else if (method > 127)
							{
								error = StringDecryptor.GetText(1768585151);
							}
							else if ((flags & 32) == 32)
							{
								error = StringDecryptor.DecodeString3(1452862142);
							}
							else if (((method << 8) + flags) % 31 != 0)
							{
								error = StringDecryptor.DecodeString3(1452862143);
							}
							if (error != null)
							{
								throw new CodecException(1016, error);
							}
							this.decompressorStarted = true;
						}
						// Feeds the body and drains output until Finish reports nothing more; the
						// result replaces the body.
						this.decompressor.ReadBytes(payload, position, payload.Length - position);
						int produced = 0;
						do
						{
							produced += this.decompressor.Flush(this.decompressBuffer, produced, this.decompressBuffer.Length - produced);
						}
						while (this.decompressor.Finish() > 0);
						payload = BinaryCodec.Slice(this.decompressBuffer, 0, produced);
					}
					// Reset before dispatch, so bytes left in data start a new record even if
					// dispatch takes time.
					this.receiveState = 0;
					PacketBuffer packet = new PacketBuffer(payload);
					packet.ReadByte();
					this.DumpPacket(packet, false);
					// Records not consumed by the state machine wait in pendingPackets for
					// ReceiveRecord.
					if (!this.ProcessStateMachine(packet))
					{
						this.pendingPackets.AppendItem(packet);
					}
					HashtableAccessor.Jp(this.Source);
					// Received bytes in state 4 count toward re-keying the same way sent bytes do
					// in WriteRecord.
					if (this.sessionState == 4)
					{
						this.bytesSinceRekey += this.packetLength;
						if (this.bytesSinceRekey >= this.rekeyLimit)
						{
							this.LogEvent(StringDecryptor.DecryptString(1421193786));
							this.SendClientHello();
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.SetException((object)ex is CodecException ? (CodecException)(object)ex : new CodecException(ex));
			}
		}

		/// <summary>
		/// Logs one record as a hex dump when dumpPackets is set, 16 bytes per row with printable
		/// characters alongside. Outgoing records skip the five reserved header bytes.
		/// </summary>
		private void DumpPacket(PacketBuffer packet, bool outgoing)
		{
			if (!this.dumpPackets)
			{
				return;
			}
			TextBuilder dump = new TextBuilder();
			TextBuilder text = new TextBuilder();
			dump.Append(outgoing ? StringDecryptor.Decode(1153487864) : StringDecryptor.DecodeString3(1452862128));
			dump.Append(StringDecryptor.DecodeString(1698793217));
			int start = outgoing ? 5 : 0;
			byte[] buffer = packet.GetBuffer();
			int length = packet.GetLength() - start;
			// Example: a 20-byte record rounds to 32, giving two rows; positions past the end are
			// filled with blank cells.
			int rounded = length + (16 - length % 16);
			dump.Append(buffer[start]);
			dump.Append(StringDecryptor.DecodeString(1698793395));
			int index = 0;
			while (index < rounded)
			{
				dump.Append(ComponentBase.CombinedPath);
				dump.Append(BinaryCodec.LongToTextWithOptions((long)index, 4, true));
				dump.Append(StringDecryptor.DecodeString(1698793216));
				text.SetLength(0);
				for (int column = 0; column < 16; column++)
				{
					char shown;
					if (index >= length)
					{
						dump.Append(StringDecryptor.DecryptString(1421193781));
						shown = ' ';
					}
					else
					{
						byte value = buffer[start + index];
						dump.Append(BinaryCodec.LongToTextWithOptions((long)value, 1, true));
						if (value < 32 || value > 126)
						{
							shown = '.';
						}
						else
						{
							shown = (char)value;
						}
					}
					dump.Append(' ');
					text.Append(shown);
					index++;
				}
				dump.Append(StringDecryptor.GetText(1768585144)).Append(text.ToText());
			}
			this.LogEvent(dump.ToText());
		}

		protected internal virtual void OnSessionCreated(ChunkWriter session)
		{
		}

		protected internal virtual void OnSessionRecord(ChunkWriter session, PacketBuffer packet)
		{
		}

		/// <summary>
		/// Prepended once to the compressed stream. The bytes pass Deliver's header checks: 120
		/// &amp; 15 = 8, 120 ≤ 127, 156 &amp; 32 = 0, and 120 × 256 + 156 = 30876 = 31 × 996.
		/// </summary>
		private static byte[] ZlibHeader = new byte[]
		{
			120,
			156
		};

		protected internal static string defaultLabel = StringDecryptor.GetText(1768585145);

		/// <summary>
		/// Pattern that IsValidHost applies to identification lines.
		/// </summary>
		private static AlgorithmInfo identificationPattern = new AlgorithmInfo(defaultLabel, 4);
	}
}

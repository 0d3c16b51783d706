/*
 * Runs the client side of a key-exchange handshake on top of SecureSocketBase, checks the server's
 * host key against a trusted session or an expected fingerprint, and then sends requests on open
 * sessions. Settings are read and written by path through FormatTemplate. Connect stores the host
 * and port, then calls SetAutoFlush2(true), which runs ResetFields to restart the exchange.
 * Incoming records go to ProcessStateMachine, which sends them through ProcessKeyExchange until
 * sessionState reaches 4. Events go to the owner when it is a uC (eventSink) and log text when it
 * is a uL (logSink); with neither bound, those callbacks do nothing.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	internal class KerberosSession : SecureSocketBase
	{
		/// <summary>
		/// When set, its certificate is compared with the first received host key in
		/// ValidateTicket, and that result replaces the acceptAnyKey default.
		/// </summary>
		private CryptoSession trustedSession;

		/// <summary>
		/// Starting value of the accept decision in ValidateTicket; GetHostName2 reads it and
		/// SetLoaded writes it.
		/// </summary>
		private bool acceptAnyKey;

		/// <summary>
		/// A non-empty value that matches the computed fingerprint forces acceptance of the first
		/// host key, even when the trusted-session check fails.
		/// </summary>
		private string expectedFingerprint = ComponentBase.NullMarker;

		private string hostNameValue = ComponentBase.NullMarker;

		private string principalNameValue = ComponentBase.NullMarker;

		/// <summary>
		/// Host key from the first key exchange since ResetFields; every later exchange must
		/// present an equal certificate or ValidateTicket throws.
		/// </summary>
		private CryptoSession hostKeySession;

		/// <summary>
		/// Only stored by SetMaxRetries and returned by GetBufferSize within this class.
		/// </summary>
		private int maxRetries = 2;

		private bool optionEnabled = true;

		private bool strictMode;

		private string configValue;

		private bool allowFallback = true;

		private int ticketLifetime;

		private uL logSink;

		private uC eventSink;

		/// <summary>
		/// An owner may match uC, uL, both or neither, and each match binds the matching sink. The
		/// sequence value starts at 1024 and is sent as the second integer of GetKeepOpen's record.
		/// </summary>
		public KerberosSession(object owner, object settings)
			: base(owner, null, settings)
		{
			if (owner is uC)
			{
				eventSink = (uC)owner;
			}
			if (owner is uL)
			{
				logSink = (uL)owner;
			}
			SetErrorMessage(StringDecryptor.GetText(1768585089));
			outgoingSequence = 1024;
		}

		/// <summary>
		/// Only replaces a sink whose type matches, so a sink of neither type keeps the current
		/// bindings and is only passed to the base.
		/// </summary>
		public override void BindSink(object sink)
		{
			if (sink is uC)
			{
				eventSink = (uC)sink;
			}
			if (sink is uL)
			{
				logSink = (uL)sink;
			}
			base.BindSink(sink);
		}

		public bool GetHostName2()
		{
			return acceptAnyKey;
		}

		public string IsHandshaking()
		{
			return hostNameValue;
		}

		public string CloseSilently()
		{
			return principalNameValue;
		}

		public int GetBufferSize()
		{
			return maxRetries;
		}

		public int IsEncrypted()
		{
			return ticketLifetime;
		}

		public void SetLoaded(bool value)
		{
			acceptAnyKey = value;
		}

		public void SetHostName(string value)
		{
			hostNameValue = value;
		}

		public void SetPrincipalName(string value)
		{
			principalNameValue = value;
		}

		public void SetMaxRetries(int value)
		{
			maxRetries = value;
		}

		public void SetTicketLifetime(int value)
		{
			ticketLifetime = value;
		}

		/// <summary>
		/// Each branch acts as a getter when the parser has no arguments, returning the current
		/// value as text. Otherwise it stores the argument and falls through to return NullMarker.
		/// Unmatched paths go to the base.
		/// </summary>
		protected internal override string FormatTemplate(CommandLineParser parser)
		{
			if (parser.MatchesPath(StringDecryptor.DecryptText(226261465)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.DecryptString2(2062723258), optionEnabled, 713, 724);
				}
				optionEnabled = parser.CheckExecutable();
			}
			else if (parser.MatchesPath(StringDecryptor.GetText(1768585090)) || parser.MatchesPath(StringDecryptor.DecryptString3(1537393701)))
			{
				// Two different paths both map to acceptAnyKey.
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(ComponentBase.NullMarker, GetHostName2(), 765, 736);
				}
				SetLoaded(parser.CheckExecutable());
			}
			else if (parser.MatchesPath(StringDecryptor.DecodeString4(748154397)))
			{
				if (parser.HasNoArguments())
				{
					return expectedFingerprint;
				}
				expectedFingerprint = parser.GetArguments();
			}
			else if (parser.MatchesPath(StringDecryptor.DecodeString(1698793278)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.GetText(1768584998), strictMode, 26, 7);
				}
				strictMode = parser.CheckExecutable();
			}
			else if (parser.MatchesPath(StringDecryptor.Decode(1153487808)))
			{
				// This setting has no field here; it is read through GetBufferCount and written
				// through SetErrorMessage on the base.
				if (parser.HasNoArguments())
				{
					return GetBufferCount();
				}
				SetErrorMessage(parser.GetArguments());
			}
			else if (parser.MatchesPath(StringDecryptor.GetText(1768585091)))
			{
				if (parser.HasNoArguments())
				{
					return configValue;
				}
				configValue = parser.GetArgumentString();
			}
			else if (parser.MatchesPath(StringDecryptor.DecryptString3(1537393700)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.DecodeString4(748154502), allowFallback, 293, 312);
				}
				allowFallback = parser.CheckExecutable();
			}
			else if (parser.MatchesPath(StringDecryptor.DecodeString2(838501725)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.DecryptString3(1537393799), IsEncrypted(), 985, 964);
				}
				SetTicketLifetime(parser.ParseIntValue());
			}
			else if (parser.MatchesPath(StringDecryptor.GetText(1768585100)))
			{
				// These two settings are held by the static Kerberos methods, not by this
				// instance.
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.DecryptText(226261343), nsoftware.Sys.Internal.Public.Kerberos.GetCacheCredentials(), 246, 235);
				}
				nsoftware.Sys.Internal.Public.Kerberos.SetCacheCredentials(parser.CheckExecutable());
			}
			else if (parser.MatchesPath(StringDecryptor.DecryptString(1421193778)))
			{
				if (parser.HasNoArguments())
				{
					return EnvironmentProbe.JoinValues(StringDecryptor.DecodeString3(1452862072), nsoftware.Sys.Internal.Public.Kerberos.GetCredentialExpiration(), 482, 511);
				}
				nsoftware.Sys.Internal.Public.Kerberos.SetCredentialExpiration(parser.ParseIntValue());
			}
			else if (parser.MatchesPath(StringDecryptor.DecodeString2(838501726)))
			{
				// This path has no getter form and releases cached credentials whether or not
				// arguments were given.
				nsoftware.Sys.Internal.Public.Kerberos.ReleaseCachedCredentials();
			}
			else if (parser.MatchesPath(StringDecryptor.DecodeString3(1452862135)))
			{
				if (parser.HasNoArguments())
				{
					return StringDecryptor.DecodeString2(838501840) + outgoingSequence;
				}
				// The value passes through ClampBufferSize before it is stored, so a later
				// GetKeepOpen sends the clamped number.
				outgoingSequence = ResourceStrings.ClampBufferSize(parser.ParseIntValue());
			}
			else
			{
				return base.FormatTemplate(parser);
			}
			return ComponentBase.NullMarker;
		}

		/// <summary>
		/// EnsureWorker sits in finally, so it runs even when SetAutoFlush2 throws.
		/// </summary>
		public void Connect(string host, int port)
		{
			lock (Source)
			{
				try
				{
					base.SetHostName(host);
					SetBufferSize(port);
					SetAutoFlush2(true);
				}
				finally
				{
					EnsureWorker();
				}
			}
		}

		/// <summary>
		/// With connect true, it throws code 104 if a handshake is already under way; otherwise it
		/// resets and restarts. With connect false, it clears the sessions table and marks the
		/// socket disconnected, but only while handshaking.
		/// </summary>
		public void SetAutoFlush2(bool connect)
		{
			string text = default(string);
			lock (Source)
			{
				// The cast selects oz's IsHandshaking, not this class's string-returning method of
				// the same name.
				if (connect && ((oz)this).IsHandshaking())
				{
					text = StringDecryptor.DecodeString2(838501727);
					throw new CodecException(104, text);
				}
				if (connect)
				{
					try
					{
						ResetFields();
					}
					catch (Exception ex)
					{
						// Any failure during the reset leaves the socket marked disconnected. A
						// CodecException is rewrapped as is, and other exceptions get code 1036
						// with their text from Jp.
						SetConnected(false);
						if (ex is CodecException)
						{
							throw new CodecException(ex);
						}
						text = FramedStage.Concat(StringDecryptor.DecryptText(226261462), CodecException.Jp(ex), 491, 494);
						throw new CodecException(ex, 1036, text);
					}
				}
				else if (((oz)this).IsHandshaking())
				{
					InteropHelpers.ClearTable(sessions, 233, 222);
					SetConnected(false);
				}
			}
		}

		/// <summary>
		/// Clearing hostKeySession here makes the next ValidateTicket treat the key as first seen,
		/// so the fingerprint and trust checks run again.
		/// </summary>
		protected internal override void ResetFields()
		{
			ResetRetry();
			hostKeySession = null;
			RunStateMachine(true, true);
			base.ResetFields();
			XN(StringDecryptor.DecodeString4(748154398));
			EnsureWorker();
		}

		/// <summary>
		/// Disconnects through the connect=false path of SetAutoFlush2.
		/// </summary>
		public void IsRetrying()
		{
			SetAutoFlush2(false);
		}

		public string SetHashList(string name)
		{
			// Creates a request record for the name and returns text holding that record's
			// position.
			ChunkWriter chunk = CreateRequestRecord(name, null);
			return EnvironmentProbe.JoinValues(StringDecryptor.DecodeString4(748154502), chunk.GetPosition(), 369, 364);
		}

		public void ForwardCredentials(string sessionName, string name, int columns, int rows, bool inPixels, string modes)
		{
			ExecuteRequest(FindSession(sessionName), name, columns, rows, inPixels, modes);
		}

		public void RequestTicket(string sessionName, string name, string value)
		{
			RequestDelegation(FindSession(sessionName), name, value);
		}

		/// <summary>
		/// Default port applied on initialization; Connect overrides it through SetBufferSize.
		/// </summary>
		protected internal override void OnInitialized()
		{
			SetPort(22);
		}

		protected internal override string ComposeHeader(string[] local, string[] remote)
		{
			return MatchNames(local, remote);
		}

		/// <summary>
		/// SendBuffer through SendRawBytes only store values in base fields for later handshake
		/// steps.
		/// </summary>
		public override void SendBuffer(Descriptor value)
		{
			serverWriteKey = value;
		}

		public override void SendBufferFinal(Descriptor value)
		{
			((SecureSocketBase)this).clientIv = value;
		}

		public override void ResetState()
		{
			// Derives clientWriteKey from clientIv, which SendBufferFinal sets in ValidateTicket,
			// and from clientMacKey, which ProcessTicketResponse sets; those must already be in
			// place.
			clientWriteKey = ((SecureSocketBase)this).clientIv.p(sessionKey, clientMacKey);
		}

		public override void SendText(string value)
		{
			clientLabel = value;
		}

		public override void SendLine(string value)
		{
			serverLabel = value;
		}

		public override void SendBytes2(byte[] value)
		{
			clientFinished = value;
		}

		public override void SendRawBytes(byte[] value)
		{
			serverFinished = value;
		}

		protected internal override void ParseServerHello(PacketBuffer packet)
		{
			base.ParseServerHello(packet);
			// The branch taken here must match the one in ProcessKeyExchange. A matching label
			// sends record 34 and later expects records 31 then 33; otherwise record 30 carries
			// the server key and record 31 goes straight to ValidateTicket.
			if (ResourceStrings.IsMatchingKey(handshakeLabel))
			{
				GetKeepOpen();
			}
			else
			{
				InitializeKeys();
				LogEvent(StringDecryptor.DecryptString2(2062723112));
				packet = SecureSocketBase.CreateRecord(30);
				packet.WriteBlock(GetServerKey().C());
				WriteRecord(packet, true);
			}
		}

		protected internal void GetKeepOpen()
		{
			LogEvent(StringDecryptor.GetText(1768585101));
			// Three integers in fixed order: 1024, the current outgoingSequence, then 8192.
			PacketBuffer request = SecureSocketBase.CreateRecord(34);
			request.WriteInt32(1024);
			request.WriteInt32(outgoingSequence);
			request.WriteInt32(8192);
			WriteRecord(request, true);
		}

		/// <summary>
		/// Reads two blocks, in that order, into clientMacKey and serverMacKey. A hash algorithm is
		/// chosen by the label test, and a CryptographicException becomes code 1034. The session
		/// key gets num/8 random bytes, so 2048 gives 256. The reply record 32 carries the value
		/// SendBuffer last stored in serverWriteKey.
		/// </summary>
		protected internal void ProcessTicketResponse(PacketBuffer packet)
		{
			clientMacKey = new Descriptor(1, packet.ReadBlock());
			serverMacKey = new Descriptor(1, packet.ReadBlock());
			int num = clientMacKey.L();
			try
			{
				if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(handshakeLabel, ResourceStrings.H, 579, 520))
				{
					macHasher = CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecryptString2(2062723119));
				}
				else
				{
					macHasher = CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecryptString2(2062723220));
				}
			}
			catch (CryptographicException ex)
			{
				string text = FramedStage.Concat(StringDecryptor.DecodeString4(748154399), CodecException.Jp(ex), 145, 148);
				throw new CodecException(1034, text);
			}
			SetSessionKey(new Descriptor(CryptoUtil.GenerateRandomBytes(num / 8)));
			LogEvent(ErrorHelper.J(StringDecryptor.Decode(1153487809), num, StringDecryptor.DecryptString(1421193773), 1009, 977));
			packet = SecureSocketBase.CreateRecord(32);
			packet.WriteBlock(serverWriteKey.C());
			WriteRecord(packet, true);
		}

		/// <summary>
		/// The packet is read in order: host key block, the block stored through SendBufferFinal,
		/// then the signature. Reordering these reads breaks the parse. A failed host-key check
		/// throws 1030, and a failed signature check throws 1031.
		/// </summary>
		protected internal void ValidateTicket(PacketBuffer packet)
		{
			LogEvent(StringDecryptor.DecryptText(226261463));
			byte[] array = packet.ReadBlock();
			SetPendingData(array);
			if (hostKeySession == null)
			{
				hostKeySession = new CryptoSession(10, array, StringDecryptor.DecryptString2(2062723258), StringDecryptor.DecodeString3(1452862072));
				// Held in a one-element array so StoreTicket, and through it logSink, can
				// overwrite the decision before it is tested.
				bool[] accepted = new bool[1] { acceptAnyKey };
				if (trustedSession != null)
				{
					Certificate2 trusted = trustedSession.GetResult();
					Certificate2 received = hostKeySession.GetResult();
					if (trusted != null && received != null)
					{
						accepted[0] = BufferFinalizer.J(trusted, received, 361, 376);
					}
				}
				// Fingerprint text takes two hash bytes per pass, each cast to a char, with a
				// separator between pairs. Four bytes a, b, c, d give "ab", the separator, then
				// "cd".
				byte[] hash = BinaryCodec.EncodeBytes(8, BinaryCodec.EncodeBytes(6, array));
				string fingerprint = StringDecryptor.DecodeString3(1452862072);
				int i = 0;
				while (i < hash.Length)
				{
					fingerprint = EnvironmentProbe.JoinValues(fingerprint, (char)hash[i++], 828, 801);
					fingerprint = EnvironmentProbe.JoinValues(fingerprint, (char)hash[i++], 922, 903);
					if (i < hash.Length)
					{
						fingerprint = FramedStage.Concat(fingerprint, StringDecryptor.GetText(1768585102), 188, 185);
					}
				}
				// This is an OR, so a fingerprint match can only turn acceptance on, never off.
				if (expectedFingerprint != null && StringLengthHelper.Q(expectedFingerprint, 639, 634) > 0)
				{
					accepted[0] |= BinaryCodec.TextEquals(fingerprint, expectedFingerprint);
				}
				StoreTicket(array, fingerprint, base.keyLabel, accepted);
				if (!accepted[0])
				{
					throw new CodecException(1030, StringDecryptor.DecodeString(1698793249));
				}
			}
			else
			{
				LogEvent(StringDecryptor.DecryptString2(2062723118));
				// On a later exchange there is no trust prompt; the new certificate must equal the
				// stored one, and if either certificate is null the check fails.
				Certificate2 received = new CryptoSession(10, array, StringDecryptor.DecodeString(1698793354), StringDecryptor.DecryptString3(1537393799)).GetResult();
				Certificate2 known = hostKeySession.GetResult();
				bool same = false;
				if (received != null && known != null)
				{
					same = BufferFinalizer.J(received, known, 757, 740);
				}
				if (!same)
				{
					throw new CodecException(1030, StringDecryptor.DecodeString4(748154392));
				}
				LogEvent(StringDecryptor.DecryptString(1421193772));
			}
			SendBufferFinal(new Descriptor(1, packet.ReadBlock()));
			byte[] signature = packet.ReadBlock();
			BuildFinishedHash();
			if (!VerifySignature(hostKeySession, base.keyLabel, signature, GetClientFinished()))
			{
				throw new CodecException(1031, StringDecryptor.DecodeString2(838501696));
			}
			LogEvent(StringDecryptor.DecryptString3(1537393703));
			DeriveKeyBlock();
			// When client authentication is required, OnHandshakeStart is left for a later step
			// instead of running here.
			if (!clientAuthRequired)
			{
				OnHandshakeStart();
			}
		}

		protected internal override void OnHandshakeStart()
		{
			LogEvent(StringDecryptor.DecryptString3(1537393702));
			// Sends record 21 first, then sets up encryption from the derived key material.
			WriteRecord(SecureSocketBase.CreateRecord(21), true);
			InitializeEncryption(hashSeed, ((SecureSocketBase)this).clientKey, clientMacKeyBytes, serverSeed, ((SecureSocketBase)this).serverKey, keyExchangeSuite);
		}

		protected internal override void OnSessionEstablished()
		{
			LogEvent(StringDecryptor.DecryptString2(2062723117));
			InitializeDecryption(clientSeed, keyBlockBytes, serverMacKeyBytes, macSeed, keyBlockTail, compressionLabel);
		}

		protected internal void ExecuteRequest(ChunkWriter chunk, string name, int columns, int rows, bool inPixels, string modes)
		{
			// Position is read once and used in both the log text and the failure message.
			int position = chunk.GetPosition();
			LogEvent(CodecException.X(new object[5]
			{
				StringDecryptor.DecryptString2(2062723111),
				name,
				StringDecryptor.DecodeString(1698793252),
				position,
				StringDecryptor.DecryptString(1421193761)
			}, 265, 311));
			PacketBuffer request = SecureSocketBase.CreateRecord(98);
			request.WriteInt32(chunk.GetMode());
			request.WriteString(StringDecryptor.DecodeString(1698793255));
			request.WriteBool(true);
			request.WriteString(name);
			// Only one size pair is sent; the other is zero. Columns 80 and rows 24 with inPixels
			// false write 80, 24, 0, 0.
			request.WriteInt32((!inPixels) ? columns : 0);
			request.WriteInt32((!inPixels) ? rows : 0);
			request.WriteInt32(inPixels ? columns : 0);
			request.WriteInt32(inPixels ? rows : 0);
			request.WriteString(modes);
			// Waits for record 99 or 100, and 100 is turned into code 1033.
			PacketBuffer reply = ProcessRecordWith(request, new byte[2] { 99, 100 });
			if (SecureSocketBase.ReadRecordType(reply) == 100)
			{
				throw new CodecException(1033, CodecException.X(new object[5]
				{
					StringDecryptor.DecryptString(1421193760),
					name,
					StringDecryptor.DecodeString2(838501701),
					position,
					StringDecryptor.GetText(1768585109)
				}, 105, 87));
			}
			LogEvent(string.Concat(new object[5]
			{
				StringDecryptor.DecodeString(1698793254),
				name,
				StringDecryptor.DecryptText(226261457),
				position,
				StringDecryptor.DecodeString2(838501702)
			}));
		}

		protected internal void RequestDelegation(ChunkWriter chunk, string name, string value)
		{
			string text = StringDecryptor.Decode(1153487716);
			// The value is put into the log label only for the one name that passes the text
			// check.
			if (BinaryCodec.TextEquals(name, StringDecryptor.DecryptString3(1537393706)) && value != null && StringLengthHelper.Q(value, 984, 989) > 0)
			{
				text = HelperElement.Concatenate(text, value, StringDecryptor.DecryptText(226261452), 644, 655);
			}
			text = FramedStage.Concat(text, name, 819, 822);
			int position = chunk.GetPosition();
			LogEvent(CodecException.X(new object[5]
			{
				StringDecryptor.DecodeString2(838501704),
				text,
				StringDecryptor.DecodeString4(748154403),
				position,
				StringDecryptor.DecryptString2(2062723109)
			}, 945, 911));
			PacketBuffer request = SecureSocketBase.CreateRecord(98);
			request.WriteInt32(chunk.GetMode());
			request.WriteString(name);
			request.WriteBool(true);
			// A null or empty value is left out of the record entirely, not written as an empty
			// string.
			if (value != null && StringLengthHelper.Q(value, 906, 911) > 0)
			{
				request.WriteString(value);
			}
			PacketBuffer reply = ProcessRecordWith(request, new byte[2] { 99, 100 });
			if (SecureSocketBase.ReadRecordType(reply) == 100)
			{
				throw new CodecException(1033, HelperElement.Concatenate(StringDecryptor.DecryptString2(2062723108), text, StringDecryptor.GetText(1768585057), 292, 303));
			}
			LogEvent(string.Concat(new object[5]
			{
				StringDecryptor.DecryptString(1421193757),
				text,
				StringDecryptor.DecodeString2(838501706),
				position,
				StringDecryptor.GetText(1768585109)
			}));
		}

		protected internal override bool ProcessStateMachine(PacketBuffer packet)
		{
			bool result = default(bool);
			// Any record before sessionState 4 counts as key exchange. After that, 53 logs a
			// message, 64 reports code 1032, and others go to the base.
			if (sessionState != 4)
			{
				return ProcessKeyExchange(packet);
			}
			int num = SecureSocketBase.ReadRecordType(packet);
			switch (num)
			{
			case 53:
				LogEvent(FramedStage.Concat(StringDecryptor.DecryptString(1421193756), packet.ReadEncodedString(BinaryCodec.DefaultKey), 13, 8));
				result = true;
				break;
			case 64:
			{
				// The array elements are evaluated in order, so the two integers and the string
				// are read from the packet in that order.
				string text = CodecException.X(new object[6]
				{
					StringDecryptor.DecryptString(1421193759),
					packet.ReadInt32(),
					StringDecryptor.DecodeString2(838501781),
					packet.ReadInt32(),
					StringDecryptor.DecodeString4(748154413),
					packet.ReadEncodedString(BinaryCodec.DefaultKey)
				}, 690, 652);
				OnReport(1032, text);
				result = true;
				break;
			}
			default:
				result = base.ProcessStateMachine(packet);
				break;
			}
			return result;
		}

		/// <summary>
		/// State moves from 1 through 2 to 3 on the matching-label path, or straight from 1 to 3 on
		/// the other path. A record arriving in the wrong state throws 13003.
		/// </summary>
		private bool ProcessKeyExchange(PacketBuffer packet)
		{
			bool result = default(bool);
			if (ResourceStrings.IsMatchingKey(handshakeLabel))
			{
				int num = SecureSocketBase.ReadRecordType(packet);
				switch (num)
				{
				case 31:
					if (sessionState != 1)
					{
						throw new CodecException(13003, StringDecryptor.DecryptString2(2062723098));
					}
					ProcessTicketResponse(packet);
					sessionState = 2;
					result = true;
					break;
				case 33:
					if (sessionState != 2)
					{
						throw new CodecException(13003, StringDecryptor.DecryptString3(1537393717));
					}
					ValidateTicket(packet);
					sessionState = 3;
					result = true;
					break;
				default:
					result = base.ProcessStateMachine(packet);
					break;
				}
			}
			else if (SecureSocketBase.ReadRecordType(packet) == 31)
			{
				if (sessionState != 1)
				{
					throw new CodecException(13003, StringDecryptor.GetText(1768585110));
				}
				ValidateTicket(packet);
				sessionState = 3;
				result = true;
			}
			else
			{
				result = base.ProcessStateMachine(packet);
			}
			return result;
		}

		/// <summary>
		/// Notify, Emit, OnReport and the ChunkWriter callbacks below forward to eventSink and do
		/// nothing when it is null.
		/// </summary>
		public override void Notify(int code, string message)
		{
			if (eventSink != null)
			{
				eventSink.Q(code, message);
			}
		}

		public override void Emit(string name, int code, string message, string detail)
		{
			if (eventSink != null)
			{
				eventSink.Q(name, code, message);
			}
		}

		public override void OnStatus(int code, string message)
		{
			if (eventSink != null)
			{
				eventSink.J(code, message);
			}
			// After notifying, removes each key in GetRecordCount's table.
			Hashtable table = GetRecordCount();
			IEnumerator enumerator = HashtableAccessor.Ju(table);
			while (enumerator.MoveNext())
			{
				string key = (string)enumerator.Current;
				ContextEntry.RemoveFromTable(table, key, 917, 1023);
			}
		}

		public override void OnReport(int code, string message)
		{
			if (eventSink != null)
			{
				eventSink.X(code, message);
			}
		}

		protected internal override void CompleteRecord(ChunkWriter chunk)
		{
			if (eventSink != null)
			{
				eventSink.J(EnvironmentProbe.JoinValues(StringDecryptor.DecryptString3(1537393799), chunk.GetPosition(), 190, 163));
			}
		}

		protected internal override void ProcessIncoming(ChunkWriter chunk)
		{
			if (eventSink != null)
			{
				eventSink.Q(EnvironmentProbe.JoinValues(StringDecryptor.DecryptString2(2062723258), chunk.GetPosition(), 399, 402));
			}
		}

		protected internal override void OnSessionCreated(ChunkWriter chunk)
		{
			if (eventSink != null)
			{
				eventSink.X(EnvironmentProbe.JoinValues(StringDecryptor.DecodeString4(748154502), chunk.GetPosition(), 980, 969));
			}
		}

		protected internal override void HandleRecord(ChunkWriter chunk, PacketBuffer packet)
		{
			if (eventSink != null)
			{
				// Passes the chunk's key with the next block read from the packet.
				eventSink.a(chunk.GetKey(), packet.ReadBlock());
			}
		}

		protected internal override void ProcessMessage(ChunkWriter chunk, string name, PacketBuffer packet, bool[] handled)
		{
			if (eventSink != null)
			{
				eventSink.Q(chunk.GetKey(), name, packet.ToArray(), handled);
			}
		}

		protected internal override void ProcessEnvelope(ChunkWriter chunk, string name, PacketBuffer packet)
		{
			if (eventSink != null)
			{
				eventSink.J(chunk.GetKey(), name, packet.ToArray());
			}
		}

		/// <summary>
		/// SetHashArray, StoreTicket, LogEvent and NotifyTicketEvent forward to logSink only, so
		/// with no uL bound, handshake logging is dropped and StoreTicket cannot change the accept
		/// decision.
		/// </summary>
		protected internal virtual void SetHashArray(string[] values)
		{
			if (logSink != null)
			{
				logSink.J(values);
			}
		}

		protected internal virtual void StoreTicket(byte[] key, string fingerprint, string algorithm, bool[] accepted)
		{
			if (logSink != null)
			{
				logSink.Q(key, fingerprint, algorithm, accepted);
			}
		}

		protected internal override void LogEvent(string message)
		{
			if (logSink != null)
			{
				logSink.Q(message);
			}
		}

		protected internal virtual void NotifyTicketEvent(string name, string instructions, string prompt, string[] responses, bool echo)
		{
			if (logSink != null)
			{
				logSink.Q(name, instructions, prompt, responses, echo);
			}
		}

		private static byte[] markerBytes = new byte[1] { 42 };
	}
}

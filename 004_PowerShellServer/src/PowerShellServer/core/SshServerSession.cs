/*
 * Holds the settings and shared state of an SSH server and sits between its per-connection objects
 * and a user event listener. Algorithm lists, the server certificate, version string, GSSAPI
 * mechanism and Kerberos SPN are set through setters or named `HandleRequest` entries, and
 * `CreateConnection` reads them when each connection is created. Channel ids have the form
 * "connection.channel", and the text before the first dot is the owning connection id. Connections
 * report channel and connection events through the `On`/`Notify` methods, which keep the shared
 * channel table current and pass each event on to the listener. The `ClientInfo` and
 * `CipherKeySizes` helpers sit beside it.
 */
using System;
using System.Collections;
using System.Net.Sockets;

namespace PowerShellServer.core
{
	#region ** class SshServerSession
	internal class SshServerSession : SshSessionBase
	{
		public const int ErrorInvalidRequest = 1300;
		/// <summary>
		/// Thrown by `SetSecureMode` when secure mode is turned on without a certificate that has a
		/// private key.
		/// </summary>
		public const int ErrorNoCertificate = 1301;

		/// <summary>
		/// Each list starts from the `AlgorithmNames` defaults and is replaced whole when the
		/// matching `Set...Names` or `Set...FromText` method runs.
		/// </summary>
		private string[] m_KeyExchangeAlgorithms = AlgorithmNames.DEFAULT_KEY_EXCHANGE_ALGORITHMS;
		private string[] m_PublicKeyAlgorithms = AlgorithmNames.DEFAULT_PUBLIC_KEY_ALGORITHMS;
		private string[] m_EncryptionAlgorithms = AlgorithmNames.DEFAULT_ENCRYPTION_ALGORITHMS;
		private string[] m_MacAlgorithms = AlgorithmNames.DEFAULT_MAC_ALGORITHMS;
		private string[] m_CompressionAlgorithms = AlgorithmNames.DEFAULT_COMPRESSION_ALGORITHMS;
		private Certificate m_Certificate = null;
		/// <summary>
		/// Maps a channel description (its id) to its `SshChannel`. `OnChannelAdded` and
		/// `OpenForwardedChannel` add entries. `OnChannelRemoved` removes one, and
		/// `OnConnectionClosed` removes every channel of that connection.
		/// </summary>
		private Hashtable m_Channels = new Hashtable();
		/// <summary>
		/// `CreateConnection` passes this value to each new connection as its local version string.
		/// </summary>
		private string m_RemoteVersion = "";
		/// <summary>
		/// When true, `OnChannelClosed` answers a closed channel by sending EOF and close through
		/// `CloseChannel`.
		/// </summary>
		private bool m_bShutdownOnEof = false;
		private ObjectList m_StateStore = new ObjectList();
		private string m_SessionLabel = ConnectionBase.EmptyText;
		private int m_GssapiMechanism = 0;
		private string m_KerberosSPN = ConnectionBase.EmptyText;
		/// <summary>
		/// Stays null when the constructor's listener does not implement `IFileOperations`. Every
		/// notify method then does nothing for the listener.
		/// </summary>
		private IFileOperations m_EventListener = null;

		public SshServerSession(object eventListener, object invoker) : base(eventListener, invoker)
		{
			if(eventListener is IFileOperations)
				m_EventListener = (IFileOperations)eventListener;

			SetLocalPort(22);
			SetDefaultTimeout(60);
			// Goes through the same format check as user values, so a rejected string would throw
			// code 1002 during construction.
			SetRemoteVersion("SSH-2.0-IP*Works! SSH Daemon v9.0");
		}

		#region ** public getter
		public Certificate GetServerCertificate()
		{
			return m_Certificate;
		}

		public string[] GetCompressionAlgorithms()
		{
			return m_CompressionAlgorithms;
		}

		public string[] GetEncryptionAlgorithms()
		{
			return m_EncryptionAlgorithms;
		}

		public string[] GetKeyExchangeAlgorithms()
		{
			return m_KeyExchangeAlgorithms;
		}

		public string[] GetMacAlgorithms()
		{
			return m_MacAlgorithms;
		}

		/// <summary>
		/// When a certificate is set, the configured list is ignored and exactly one host-key
		/// algorithm is returned. Key type 1 gives `SSH_RSA`, and any other key type gives
		/// `SSH_DSS`.
		/// </summary>
		public string[] GetPublicKeyAlgorithms()
		{
			if(m_Certificate == null)
				return m_PublicKeyAlgorithms;

			if(m_Certificate.GetKeyType() == 1)
				return new string[]{ AlgorithmNames.SSH_RSA };
			else
				return new string[]{ AlgorithmNames.SSH_DSS };
		}

		/// <summary>
		/// Joins the list with commas, so {"a","b"} becomes "a,b". `HandleRequest` returns this
		/// form for queries.
		/// </summary>
		public string GetCompressionList()
		{
			return ByteUtilities.Join(",", this.GetCompressionAlgorithms());
		}

		public string GetEncryptionList()
		{
			return ByteUtilities.Join(",", this.GetEncryptionAlgorithms());
		}

		public string GetKeyExchangeList()
		{
			return ByteUtilities.Join(",", this.GetKeyExchangeAlgorithms());
		}

		public string GetMacList()
		{
			return ByteUtilities.Join(",", this.GetMacAlgorithms());
		}

		public string GetPublicKeyList()
		{
			return ByteUtilities.Join(",", this.GetPublicKeyAlgorithms());
		}

		public string GetSessionLabel()
		{
			return m_SessionLabel;
		}

		public void SetSessionLabel(string label)
		{
			// A null label is stored as `ConnectionBase.EmptyText`, so `GetSessionLabel` never
			// returns null.
			m_SessionLabel = label != null ? label : ConnectionBase.EmptyText;
		}

		public ObjectList GetStateStore()
		{
			return m_StateStore;
		}

		public int GetGssapiMechanism()
		{
			return m_GssapiMechanism;
		}

		public void SetGssapiMechanism(int mechanism)
		{
			m_GssapiMechanism = mechanism;
		}

		public string GetKerberosSpn()
		{
			return m_KerberosSPN;
		}

		public void SetKerberosSpn(string spn)
		{
			m_KerberosSPN = spn;
		}
		#endregion

		#region ** configuration
		/// <summary>
		/// Each recognized name either returns the current value when the entry is a query, or
		/// applies the entry's value and returns "". Any other name goes to the base class. For
		/// example, a query for ShutdownChannelOutputOnEOF returns "True" or "False", because `"" +
		/// bool` uses `bool.ToString`.
		/// </summary>
		protected internal override string HandleRequest(AuthOptions entry)
		{
			if(entry.IsNamed("ServerSSHVersion"))
			{
				if(entry.IsQuery())
					return this.GetRemoteVersion();
				this.SetRemoteVersion(entry.GetValue());
			}
			else if(entry.IsNamed("ShutdownChannelOutputOnEOF"))
			{
				if(entry.IsQuery())
					return "" + m_bShutdownOnEof;
				m_bShutdownOnEof = entry.GetBoolValue();
			}
			else if(entry.IsNamed("SSHEncryptionAlgorithms"))
			{
				if(entry.IsQuery())
					return this.GetEncryptionList();
				// A comma-separated value goes through the same split-and-parse path as calling
				// `SetEncryptionFromText` directly.
				this.SetEncryptionFromText(entry.GetValue());
			}
			else if(entry.IsNamed("SSHMacAlgorithms"))
			{
				if(entry.IsQuery())
					return this.GetMacList();
				this.SetMacFromText(entry.GetValue());
			}
			else if(entry.IsNamed("SSHCompressionAlgorithms"))
			{
				if(entry.IsQuery())
					return this.GetCompressionList();
				this.SetCompressionFromText(entry.GetValue());
			}
			else if(entry.IsNamed("SSHKeyExchangeAlgorithms"))
			{
				if(entry.IsQuery())
					return this.GetKeyExchangeList();
				this.SetKeyExchangeFromText(entry.GetValue());
			}
			else if(entry.IsNamed("SSHPublicKeyAlgorithms"))
			{
				if(entry.IsQuery())
					return this.GetPublicKeyList();
				this.SetPublicKeyFromText(entry.GetValue());
			}
			else if(entry.IsNamed("GSSAPIMechanisms"))
			{
				if(entry.IsQuery())
					return "" + this.GetGssapiMechanism();
				this.SetGssapiMechanism(entry.GetIntValue());
			}
			else if(entry.IsNamed("KerberosSPN"))
			{
				if(entry.IsQuery())
					return this.GetKerberosSpn();
				this.SetKerberosSpn(entry.GetValue());
			}
			else
			{
				return base.HandleRequest(entry);
			}

			return "";
		}
		#endregion

		#region ** property setter
		public string GetRemoteVersion()
		{
			return m_RemoteVersion;
		}

		public void SetRemoteVersion(string value)
		{
			// The value is stored only if `SshTransport.StringToText` accepts it. Otherwise code
			// 1002 is thrown with the rejected text.
			if(!SshTransport.StringToText(value))
			{
				string strMessage;
				strMessage = "Unrecognized remote SSH version string format: " + value;
				throw new ServerException(1002, strMessage);
			}

			m_RemoteVersion = value;
		}

		public override void SetDefaultTimeout(int value)
		{
			// Zero or a negative value throws code 202 before the base class sees it.
			if(value <= 0)
			{
				string strMessage;
				strMessage = "DefaultTimeout must be a positive value.";
				throw new ServerException(202, strMessage);
			}
			base.SetDefaultTimeout(value);
		}

		public void SetServerCertificate(Certificate certificate)
		{
			m_Certificate = certificate;
		}

		public void SetCompressionFromText(string algorithms)
		{
			// Splits on commas (the third argument is passed as true) and hands the parts to
			// `SetCompressionNames`. The other `FromText` setters follow the same pattern.
			SetCompressionNames(ByteUtilities.Split(algorithms, ",", true));
		}

		public void SetEncryptionFromText(string algorithms)
		{
			SetEncryptionNames(ByteUtilities.Split(algorithms, ",", true));
		}

		public void SetKeyExchangeFromText(string algorithms)
		{
			SetKeyExchangeNames(ByteUtilities.Split(algorithms, ",", true));
		}

		public void SetMacFromText(string algorithms)
		{
			SetMacNames(ByteUtilities.Split(algorithms, ",", true));
		}

		public void SetPublicKeyFromText(string algorithms)
		{
			SetPublicKeyNames(ByteUtilities.Split(algorithms, ",", true));
		}

		public void SetCompressionNames(string[] algorithms)
		{
			// The parser's result replaces the stored list. A connection created earlier keeps
			// whatever list it received in `CreateConnection`.
			m_CompressionAlgorithms = AlgorithmNames.ParseCompressionAlgorithmList(algorithms);
		}

		public void SetEncryptionNames(string[] algorithms)
		{
			m_EncryptionAlgorithms = AlgorithmNames.ParseEncryptionAlgorithmList(algorithms);
		}

		public void SetKeyExchangeNames(string[] algorithms)
		{
			m_KeyExchangeAlgorithms = AlgorithmNames.ParseKeyExchangeAlgorithmList(algorithms);
		}

		public void SetMacNames(string[] algorithms)
		{
			m_MacAlgorithms = AlgorithmNames.ParseMacAlgorithmList(algorithms);
		}

		public void SetPublicKeyNames(string[] algorithms)
		{
			m_PublicKeyAlgorithms = AlgorithmNames.ParsePublicKeyAlgorithmList(algorithms);
		}

		public Hashtable GetChannels()
		{
			return m_Channels;
		}

		/// <summary>
		/// Setting the current mode again returns at once. Turning the mode on requires a
		/// certificate with a private key, or `ErrorNoCertificate` is thrown. Turning it off has no
		/// check.
		/// </summary>
		public override void SetSecureMode(bool value)
		{
			if(value == this.IsSecureMode())
				return;

			if(value)
			{
				if(m_Certificate == null || m_Certificate.GetPrivateKey() == null)
				{
					string strMessage;
					strMessage = "No server certificate specified or no private key found.";
					throw new ServerException(ErrorNoCertificate, strMessage);
				}
			}

			base.SetSecureMode(value);
		}
		#endregion

		#region ** public
		/// <summary>
		/// Only ids present in `m_Channels` resolve. Any other id throws code 1021.
		/// </summary>
		public SshChannel GetChannel(string channelID) 
		{
			if(!m_Channels.ContainsKey(channelID))
			{
				string strMessage;
				strMessage = "Invalid channel id.";
				throw new ServerException(1021, strMessage);
			}

			return (SshChannel)PlatformUtil.GetDictionaryValue(m_Channels, channelID);
		}

		public void CloseChannel(string channelID)
		{
			// EOF is sent before close on the same channel. An unknown id throws 1021 from
			// `GetChannel` before anything is sent.
			SshChannel channel = GetChannel(channelID);
			channel.SendEof();
			channel.SendClose();
		}

		/// <summary>
		/// Creates a "forwarded-tcpip" channel on the given connection, configures its endpoints,
		/// registers it under its description, and returns that description as the new channel id.
		/// An unknown connection id throws code 1021.
		/// </summary>
		public string OpenForwardedChannel(string connectionID, string address, int port, string originAddress, int originPort)
		{	
			SshServerConnection connection = (SshServerConnection)base.GetConnection(connectionID);

			if(connection != null)
			{
				SshChannel channel = connection.CreateChannel("forwarded-tcpip");

				connection.ConfigureDirectChannel(channel, 
					address, port, originAddress, originPort);

				PlatformUtil.SetDictionaryValue(m_Channels, channel.GetDescription(), channel);

				return channel.GetDescription();
			}
			else
			{
				string strMessage;
				strMessage = "Invalid connection id.";

				throw new ServerException(1021, strMessage);
			}
		}

		/// <summary>
		/// Accepts only a registered id that contains a dot, otherwise throws 1021. The result is
		/// the text before the first dot, so "12.3" gives "12".
		/// </summary>
		public string ParseChannelConnectionId(string channelID)
		{
			int dot = channelID.IndexOf('.');
			if(!m_Channels.ContainsKey(channelID) || dot == -1)
			{
				string strMessage;
				strMessage = "Invalid channel id.";
				throw new ServerException(1021, strMessage);
			}

			return ByteUtilities.SubString(channelID, 0, dot);
		}

		/// <summary>
		/// Same split as `ParseChannelConnectionId` but without the registration check, so any
		/// dotted string works. A string with no dot throws 1021.
		/// </summary>
		public string ParseConnectionId(string channelID)
		{
			int dot = channelID.IndexOf('.');
			if(dot == -1)
			{
				string strMessage;
				strMessage = "Invalid channel id.";
				throw new ServerException(1021, strMessage);
			}

			return ByteUtilities.SubString(channelID, 0, dot);
		}

		public byte[] DecodeRequestData(byte[] message, string template)
		{	
			return RequestParameterCodec.DecodeRequestParameter(message, template);
		}

		public string DecodeRequestText(byte[] message, string template)
		{	
			return RequestParameterCodec.DecodeRequestParameterText(message, template);
		}

		public byte[] EncodeRequestData(byte[] message, string template, string value)
		{	
			return RequestParameterCodec.EncodeRequestParameter(message, template, value);
		}

		public void SendChannelData(string channelID, byte[] buffer)
		{
			SshChannel channel = GetChannel(channelID);
			channel.SendData(buffer);
		}

		/// <summary>
		/// An id without a dot is treated as a connection id, and the packet is the type byte
		/// followed by the buffer. An id with a dot is treated as a channel id, and the channel's
		/// remote id is written as an int between the type byte and the buffer.
		/// </summary>
		public void SendConnectionData(string channelID, int type, byte[] buffer)
		{
			ByteWriter buf = SshTransport.CreateMessage((byte)type);
			if(channelID.IndexOf('.') == -1)
			{
				SshServerConnection connection = (SshServerConnection)base.GetConnection(channelID);

				buf.Write(buffer);
				
				connection.SendPacket(buf);
			}
			else
			{
				SshChannel channel = GetChannel(channelID);
				
				buf.WriteInt(channel.GetRemoteId());
				buf.Write(buffer);

				channel.SendPacket(buf);
			}
		}
		
		/// <summary>
		/// Starts a key exchange on the connection. An unknown connection id is silently ignored.
		/// </summary>
		public void FlushConnection(string connectionID)
		{
			SshServerConnection connection = (SshServerConnection)base.GetConnection(connectionID);
			if(connection != null)
				connection.PerformKeyExchange();
		}
		#endregion

		#region ** virtual protected callback
		/// <summary>
		/// Each new connection receives the session's current certificate, algorithm lists and
		/// version string. The host-key list comes from `GetPublicKeyAlgorithms`, so with a
		/// certificate set it holds only the algorithm that matches the key type.
		/// </summary>
		protected internal override ProxiedSocket2 CreateConnection(Socket socket, string strID)
		{
			SshServerConnection connection = 
				new SshServerConnection(this, socket, strID);

			connection.SetCertificate(m_Certificate);
			connection.SetCompressionAlgorithmList(this.GetCompressionAlgorithms());
			connection.SetEncryptionAlgorithmList(this.GetEncryptionAlgorithms());
			connection.SetKeyExchangeAlgorithmList(this.GetKeyExchangeAlgorithms());
			connection.SetMacAlgorithmList(this.GetMacAlgorithms());
			connection.SetHostKeyAlgorithmList(this.GetPublicKeyAlgorithms());
			connection.SetLocalVersionString(m_RemoteVersion);
			// These two calls hand the GSSAPI mechanism and the Kerberos SPN to the connection.
			connection.IntToText(this.GetGssapiMechanism());
			connection.StringToText(this.GetKerberosSpn());

			return connection;
		}

		/// <summary>
		/// Lets the connection reset its own state when the base class gives it back.
		/// </summary>
		protected internal override void ReleaseConnection(object connectionObject)
		{
			SshServerConnection connection = (SshServerConnection)connectionObject;
			connection.ResetSession();
		}
		#endregion

		#region ** sending callback to user
		/// <summary>
		/// The listener reports its decision by writing into `accept`. Without a listener, the
		/// array is left as the caller filled it.
		/// </summary>
		protected internal override void NotifyAuthAttempt(string connectionID, int type, bool[] accept)
		{	
			if(m_EventListener != null)
				m_EventListener.AuthAttempt(connectionID, type, accept);
		}

		/// <summary>
		/// `CloseChannel` looks the id up in `m_Channels`, so with the shutdown flag set, an id
		/// that has already been removed throws 1021 before the listener is told.
		/// </summary>
		public virtual void OnChannelClosed(string channelID)
		{
			if(m_bShutdownOnEof)
				CloseChannel(channelID);

			if(m_EventListener != null)
			{
				m_EventListener.ChannelClosed(channelID);
			}
		}

		/// <summary>
		/// `accept` and `reply` are out-arrays the listener may fill. With no listener, they come
		/// back unchanged.
		/// </summary>
		public virtual void NotifyPtyRequest(string connectionID, string userName, string service, 
											  string method, string data,
											  bool[] accept, string[] reply)
		{
			if(m_EventListener != null)
			{
				m_EventListener.PtyRequest(connectionID, userName, service, method, 
					data, accept, reply);
			}
		}

		public virtual void NotifyChannelData(string channelID, string channelType, byte[] data, bool[] accept)
		{
			if(m_EventListener != null)
			{
				m_EventListener.ChannelData(channelID, channelType, data, accept);
			}
		}

		public virtual void NotifyChannelMessage(string channelID, byte[] data)
		{
			if(m_EventListener != null)
			{
				m_EventListener.ChannelMessage(channelID, data);
			}
		}

		public virtual void NotifyExtendedData(string channelID, string channelType, byte[] data, bool[] accept)
		{
			if(m_EventListener != null)
			{
				m_EventListener.ExtendedData(channelID, channelType, data, accept);
			}
		}

		public virtual void NotifySignal(string channelID, string signal, byte[] data)
		{
			if(m_EventListener != null)
			{
				m_EventListener.Signal(channelID, signal, data);
			}
		}

		public virtual void NotifyRequestReply(string channelID, string requestType, bool[] accept)
		{
			if(m_EventListener != null)
			{
				m_EventListener.RequestReply(channelID, requestType, accept);
			}
		}

		public virtual void NotifyChannelEvent(string channelID, string eventType)
		{
			if(m_EventListener != null)
			{
				m_EventListener.ChannelEvent(channelID, eventType);
			}
		}

		/// <summary>
		/// The channel leaves the table before the listener is told, so `GetChannel` on its id
		/// already throws during the callback.
		/// </summary>
		public virtual void OnChannelRemoved(SshChannel channel)
		{
			m_Channels.Remove(channel.GetDescription());

			if(m_EventListener != null)
			{
				m_EventListener.ChannelRemoved(channel.GetDescription());
			}
		}

		/// <summary>
		/// The channel is registered before the listener is told, so the listener can use
		/// `GetChannel` with the id it receives.
		/// </summary>
		public virtual void OnChannelAdded(string connectionID, SshChannel channel)
		{
			PlatformUtil.SetDictionaryValue(m_Channels, channel.GetDescription(), channel);
				
			if(m_EventListener != null)
			{
				m_EventListener.ChannelAdded(channel.GetDescription());
			}
		}

		protected internal override void NotifyTunnelRequest(string connectionID, int code, string description)
		{
			if(m_EventListener != null)
			{
				m_EventListener.TunnelRequest(connectionID, code, description);
			}
		}

		/// <summary>
		/// Each id in the connection's channel table is dropped from the session's table, then the
		/// listener is told. This keeps `m_Channels` from holding channels of a closed connection.
		/// </summary>
		protected internal override void OnConnectionClosed(string connectionID, int code, string description)
		{
			SshServerConnection connection = (SshServerConnection)base.GetConnection(connectionID);
			IEnumerator channels = PlatformUtil.GetDictionaryEnumerator(connection.GetChannelTable());

			while(channels.MoveNext())
			{
				string channelID = (string)channels.Current;
				m_Channels.Remove(channelID);
			}

			if(m_EventListener != null)
			{
				m_EventListener.ConnectionClosed(connectionID, code, description);
			}
		}

		/// <summary>
		/// Empty hooks with no effect here. A subclass may override them to act on port requests
		/// and events.
		/// </summary>
		public virtual void OnPortRequest(string connectionID, string address, int[] port, bool[] accept)
		{
		}

		public virtual void OnPortEvent(string connectionID, string address, int port)
		{
		}
		#endregion
	}
	#endregion

	#region ** class ClientInfo
	/// <summary>
	/// Pairs a name with an enabled flag. `Clone` builds a new instance holding the same two
	/// values.
	/// </summary>
	class ClientInfo
	{
		string	m_Name = ConnectionBase.EmptyText;
		bool	m_bEnabled = false;

		public ClientInfo()
		{
		}

		public ClientInfo(string name, bool bEnabled)
		{
			m_Name = name;
			m_bEnabled = bEnabled;
		}

		public string GetName()
		{
			return m_Name;
		}

		public void SetName(string name)
		{
			m_Name = name;
		}

		public bool IsEnabled()
		{
			return m_bEnabled;
		}

		public void SetEnabled(bool bEnabled)
		{
			m_bEnabled = bEnabled;
		}

		public object Clone()
		{
			return new ClientInfo(m_Name, m_bEnabled); 
		}
	}
	#endregion

	#region ** class CipherKeySizes
	/// <summary>
	/// Static size lookups keyed by algorithm name. Any name not listed throws code 1005.
	/// </summary>
	class CipherKeySizes
	{
		/// <summary>
		/// Returns 16 for every AES variant, whatever its key length, and 8 for both triple-DES
		/// names.
		/// </summary>
		public static int GetCipherKeyBits(string algorithm)
		{
			if( algorithm.Equals(AlgorithmNames.AES256_CBC) ||
				algorithm.Equals(AlgorithmNames.AES256_CBC_OPENSSH_COM) ||
				algorithm.Equals(AlgorithmNames.AES192_CBC) ||
				algorithm.Equals(AlgorithmNames.AES192_CBC_OPENSSH_COM) ||
				algorithm.Equals(AlgorithmNames.AES128_CBC) ||
				algorithm.Equals(AlgorithmNames.AES128_CBC_OPENSSH_COM) )
				return 16;
			else if(algorithm.Equals(AlgorithmNames.TRIPLEDES_CBC) ||
					algorithm.Equals(AlgorithmNames.TRIPLEDES_CBC_OPENSSH_COM) )
				return 8;
			else
			{
				string strMessage;
				strMessage = "Cipher algorithm \"" + algorithm + "\" not supported."; 
				throw new ServerException(1005, strMessage);
			}
		}

		/// <summary>
		/// Key length in bytes: 32 for AES-256, 24 for AES-192, 16 for AES-128 and 24 for triple
		/// DES, with the same result for each name's OpenSSH-suffixed form.
		/// </summary>
		public static int GetCipherKeyBytes(string algorithm)
		{
			if( algorithm.Equals(AlgorithmNames.AES256_CBC) ||
				algorithm.Equals(AlgorithmNames.AES256_CBC_OPENSSH_COM))
				return 32;
			else if(algorithm.Equals(AlgorithmNames.AES192_CBC) ||
				algorithm.Equals(AlgorithmNames.AES192_CBC_OPENSSH_COM))
				return 24;
			else if(algorithm.Equals(AlgorithmNames.AES128_CBC) ||
				algorithm.Equals(AlgorithmNames.AES128_CBC_OPENSSH_COM))
				return 16;
			else if(algorithm.Equals(AlgorithmNames.TRIPLEDES_CBC) ||
				algorithm.Equals(AlgorithmNames.TRIPLEDES_CBC_OPENSSH_COM))
				return 24;
			else
			{
				string strMessage;
				strMessage = "Cipher algorithm \"" + algorithm + "\" not supported."; 
				throw new ServerException(1005, strMessage);
			}
		}

		/// <summary>
		/// Matches by prefix, so any name starting with the HMAC-SHA1 constant counts as SHA1. SHA1
		/// gives 20, or 16 when `bugCompatible` is true. MD5 gives 16 either way.
		/// </summary>
		public static int GetMacKeyLength(string algorithm, bool bugCompatible)
		{
			if( algorithm.StartsWith(AlgorithmNames.HMAC_SHA1) )
			{
				return bugCompatible ? 16 : 20;
			}
			else if( algorithm.StartsWith(AlgorithmNames.HMAC_MD5) )
			{
				return 16;
			}			
			else
			{
				string strMessage;
				strMessage = "HMAC algorithm \"" + algorithm + "\" not supported."; 
				throw new ServerException(1005, strMessage);
			}
		}

		public CipherKeySizes()
		{
		}
	}
	#endregion
}

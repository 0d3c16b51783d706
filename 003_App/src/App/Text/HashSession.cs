using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// One direction of a TLS connection (cipher suite, keys, sequence number): 004's SessionState under the names 003
	/// uses.
	/// </summary>
	internal class HashSession : SessionState
	{
		internal CipherSuite Engine
		{
			get { return ActiveTransport; }
		}

		internal void SelectEngine(int code)
		{
			OpenTransport(code);
		}

		internal void UseEngine(CipherSuite suite)
		{
			UseTransport(suite);
		}

		internal int GetMode()
		{
			return GetIndex();
		}

		internal void SetMode(int value)
		{
			SetIndex(value);
		}

		internal bool IsStarted()
		{
			return IsReady();
		}

		internal long NextCounter()
		{
			return NextSequence();
		}

		/// <summary>the MAC key</summary>
		internal void Write(byte[] key)
		{
			Send(key);
		}

		/// <summary>the cipher key and IV</summary>
		internal void WriteBlock(byte[] key, byte[] iv)
		{
			SendPair(key, iv);
		}
	}
}

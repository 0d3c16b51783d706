/*
 * Holds the ActiveTransport CipherSuite together with an index, a ready flag and a running
 * sequence counter. OpenTransport or UseTransport must set ActiveTransport before Send or
 * SendPair, which hand key material to it.
 */
namespace PowerShellServer.core
{
	internal class SessionState
	{
		public void OpenTransport(int code)
		{
			this.ActiveTransport = CipherSuite.FindByCode(code);
		}

		public void UseTransport(CipherSuite suite)
		{
			this.ActiveTransport = suite.Clone();
		}

		public int GetIndex()
		{
			return this.index;
		}

		public void SetIndex(int value)
		{
			this.index = value;
		}

		public void Reset()
		{
			this.ready = true;
			// Reset sets ready and restarts numbering, so the next NextSequence returns 0.
			this.sequence = 0L;
		}

		public bool IsReady()
		{
			return this.ready;
		}

		public long NextSequence()
		{
			// Returns the value before incrementing, giving 0, 1, 2 and so on; nothing here
			// synchronizes concurrent callers.
			long num = this.sequence;
			this.sequence = num + 1L;
			return num;
		}

		public void Send(byte[] key)
		{
			this.ActiveTransport.SetMacKey(key);
		}

		public void SendPair(byte[] key, byte[] iv)
		{
			this.ActiveTransport.SetKeyAndIv(key, iv);
		}

		public CipherSuite ActiveTransport;

		private int index;

		private bool ready = false;

		private long sequence = 0L;
	}
}

/*
 * Holds the state of one asynchronous operation: its callback and buffer, plus a window from
 * StartOffset to EndOffset that CurrentOffset moves through as bytes are copied in.
 */
using System;
using System.Net.Sockets;

namespace PowerShellServer.core
{
	internal class AsyncSendResult : AsyncResultBase
	{
		internal AsyncSendResult(object state) : base(state)
		{
		}

		internal AsyncSendResult(AsyncCallback callback, object state, byte[] buffer, int offset, int count) : base(state)
		{
			this.Callback = callback;
			this.Data = buffer;
			this.StartOffset = (this.CurrentOffset = offset);
			this.EndOffset = offset + count;
		}

		internal AsyncCallback Callback;

		internal byte[] Data;

		internal int StartOffset;

		internal int CurrentOffset;

		internal int EndOffset;
	}
}

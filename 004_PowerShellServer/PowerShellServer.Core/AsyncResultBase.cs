using System;
using System.Threading;

namespace PowerShellServer.core
{
	/// <summary>
	/// IAsyncResult of the recorded-socket operations (AsyncSendResult): the state, and the
	/// completed flags that SmtpSocket sets.
	/// </summary>
	internal class AsyncResultBase : IAsyncResult
	{
		private object state;

		internal bool CompletedSynchronouslyFlag;

		internal bool IsDone;

		internal AsyncResultBase(object state)
		{
			this.state = state;
		}

		public object AsyncState
		{
			get { return state; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get { return new ManualResetEvent(IsDone); }
		}

		public bool CompletedSynchronously
		{
			get { return CompletedSynchronouslyFlag; }
		}

		public bool IsCompleted
		{
			get { return IsDone; }
		}
	}
}

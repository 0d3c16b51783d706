/*
 * Tracks one asynchronous operation for the IAsyncResult pattern. The constructor creates an
 * unsignalled manual-reset event. SignalCompletion records the outcome once and then invokes the
 * optional callback with this object. WaitForCompletion waits on the event unless the operation is
 * already complete, then closes it, so it should come after the last wait.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace App.Text
{
	internal sealed class AsyncOperationResult : System.IAsyncResult
	{
		private bool completed = false;

		private ManualResetEvent waitHandle = null;

		private object state = null;

		private bool completedSynchronously = false;

		private System.AsyncCallback callback = null;

		public bool IsCompleted
		{
			get
			{
				bool result = completed;
				return result;
			}
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get
			{
				WaitHandle handle = waitHandle;
				return handle;
			}
		}

		public object AsyncState
		{
			get
			{
				object obj = state;
				return obj;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				bool result = completedSynchronously;
				return result;
			}
		}

		public AsyncOperationResult(object state, System.AsyncCallback callback)
		{
			this.state = state;
			this.callback = callback;
			waitHandle = new ManualResetEvent(false);
			this.completedSynchronously = false;
			this.completed = false;
		}

		public void SignalCompletion(bool synchronously)
		{
			// Completion may be recorded only once; a second call throws before any state changes.
			if (IsCompleted)
			{
				throw new System.InvalidOperationException(StringDecryptor.DecryptString(1421193848));
			}
			this.completed = true;
			this.completedSynchronously = synchronously;
			// A synchronous completion leaves the event unsignalled, but WaitForCompletion still
			// returns at once because it checks IsCompleted first.
			if (!this.completedSynchronously)
			{
				SspiHelper.SignalEvent(waitHandle, 140, 136);
			}
			if (callback != null)
			{
				callback(this);
			}
		}

		public void WaitForCompletion()
		{
			if (!IsCompleted)
			{
				WaitEventHelper.Wait(waitHandle, 67, 82);
			}
			// After this close, AsyncWaitHandle returns a disposed handle.
			waitHandle.Close();
		}

		internal static int GetSocketAddressSize(System.Net.SocketAddress address, int key1, int key2)
		{
			return address.Size;
		}

		internal static int GetTypeSize(System.Type type, int key1, int key2)
		{
			return System.Runtime.InteropServices.Marshal.SizeOf(type);
		}
	}
}

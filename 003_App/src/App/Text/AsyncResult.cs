using System;
using System.Collections.Generic;
using System.Threading;

namespace App.Text
{
	internal sealed class AsyncResult
	{
		public CallbackWrapper Operation;

		public object State;

		public Exception Error;

		public ManualResetEvent Completed = new ManualResetEvent(false);

		public AsyncResult() {}
	}

	internal class BoundedQueue<T>
		where T : class
	{
		private ManualResetEvent notFull;
		private ManualResetEvent itemsAvailable;
		private Queue<T> items;
		private object sync;
		private int capacity;

		public BoundedQueue()
			: this(5000)
		{
		}

		public BoundedQueue(int capacity)
		{
			this.notFull = new ManualResetEvent(true);
			this.itemsAvailable = new ManualResetEvent(false);
			this.items = new Queue<T>();
			this.sync = new object();
			this.capacity = capacity;
		}

		// Fore-thread enqueuing.
		public void Put(T item)
		{
			lock (this.sync)
			{
				this.items.Enqueue(item);
				if (this.items.Count == this.capacity)
				{
					this.notFull.Reset();
				}
			}
			this.itemsAvailable.Set();
			this.notFull.WaitOne();
		}

		// Back-thread dequeuing.
		public IList<T> TakeAll()
		{
			IList<T> result = new List<T>();
			lock (this.sync)
			{
				while (this.items.Count > 0)
				{
					result.Add(this.items.Dequeue());
				}
			}
			this.itemsAvailable.Reset();
			this.notFull.Set();
			return result;
		}

		public bool WaitForItems(int timeout)
		{
			return this.itemsAvailable.WaitOne(timeout, false);
		}
	}

	internal sealed class AsyncResultQueue : BoundedQueue<AsyncResult>
	{
		public AsyncResultQueue()
		{
		}
	}

	internal static partial class AsyncInvoker
	{
		public static IAsyncResult QueueWork(WaitCallback callback, object state)
		{
			WorkItem item = new WorkItem();
			item.Callback = callback;
			item.State = state;
			item.Result = new AsyncOperationResult(state, null);
			ThreadPool.QueueUserWorkItem(new WaitCallback(Run), item);
			return item.Result;
		}

		private static void Run(object state)
		{
			WorkItem item = state as WorkItem;
			if (item == null)
			{
				return;
			}
			try
			{
				item.Callback(item.State);
			}
			finally
			{
				item.Result.SignalCompletion(false);
			}
		}

		private sealed class WorkItem
		{
			public WaitCallback Callback;
			public object State;
			public AsyncOperationResult Result;

			public WorkItem()
			{
			}
		}
	}
}

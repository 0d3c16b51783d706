using System.Collections;

namespace App.Text
{
	/// <summary>
	/// The events a TlsConnection raises on a thread other than its master thread: each is queued (Prepare*) and raised
	/// again on the master thread when it waits (Dispatch); the raising thread waits until the queue is empty (IsIdle).
	/// </summary>
	internal class OutgoingDispatcher
	{
		private delegate void Raise();

		private TlsConnection connection;
		private Queue queue = new Queue();

		internal OutgoingDispatcher(TlsConnection connection)
		{
			this.connection = connection;
		}

		private void Enqueue(Raise raise)
		{
			lock (queue)
			{
				queue.Enqueue(raise);
			}
		}

		internal void Dispatch()
		{
			while (true)
			{
				Raise raise;
				lock (queue)
				{
					if (queue.Count == 0)
					{
						return;
					}
					raise = (Raise)queue.Peek();
				}
				try
				{
					raise();
				}
				finally
				{
					lock (queue)
					{
						queue.Dequeue();
					}
				}
			}
		}

		internal bool IsIdle()
		{
			lock (queue)
			{
				return queue.Count == 0;
			}
		}

		internal void PrepareText(string message)
		{
			Enqueue(delegate { connection.LogMessage(message); });
		}

		internal void PrepareData(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			Enqueue(delegate { connection.ValidateCertificate(certificate, subject, issuer, status, accept); });
		}

		internal void PrepareReset(CodecException error)
		{
			Enqueue(delegate { connection.OnError(error); });
		}

		internal void PrepareNamed(string message, CodecException error)
		{
			Enqueue(delegate { connection.ReportError(message, error); });
		}

		internal void PrepareRequest(CodecException error)
		{
			Enqueue(delegate { connection.SendAlert(error); });
		}

		internal void PrepareResponse(CodecException error)
		{
			Enqueue(delegate { connection.HandleAlert(error); });
		}
	}
}

/*
 * Replays a recorded conversation as a socket. Recorded sends become expected lines that the
 * caller's Send data is checked against, and recorded receives are released through BeginReceive
 * only after the sends recorded before them are matched. Send pairs whole lines from both sides,
 * carrying partial lines between calls. Receives that cannot be served yet are queued and retried
 * after each Send or when the flush timer stops.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PowerShellServer.core
{
	internal class SmtpSocket : SocketWrapper
	{
		internal SmtpSocket(MessageReader reader, bool strict) : base(null)
		{
			this.packets = reader.ReadDataChunks();
			this.strict = strict;
			this.LoadNextPackets();
		}

		public override void Bind(EndPoint endPoint)
		{
		}

		public override void Connect(EndPoint endPoint)
		{
		}

		/// <summary>
		/// Completes at once: it sets both done flags, marks the socket connected and runs the
		/// callback before returning.
		/// </summary>
		public override IAsyncResult BeginConnect(EndPoint endPoint, AsyncCallback callback, object state)
		{
			AsyncSendResult result = new AsyncSendResult(state);
			result.CompletedSynchronouslyFlag = (result.IsDone = true);
			this.connected = true;
			callback(result);
			return result;
		}

		public override void EndConnect(IAsyncResult asyncResult)
		{
		}

		public override bool IsConnected()
		{
			return this.connected;
		}

		/// <summary>
		/// Cuts data[start..end) into pieces that each end after an LF byte, and the last piece may
		/// lack one; "A\r\nB" yields "A\r\n" and "B", and an empty range yields none.
		/// </summary>
		private ArrayList SplitLines(byte[] data, int start, int end)
		{
			ArrayList arrayList = new ArrayList();
			for (int i = start; i < end; i++)
			{
				if (data[i] == 10 || i + 1 == end)
				{
					byte[] line = new byte[i + 1 - start];
					Array.Copy(data, start, line, 0, line.Length);
					start = i + 1;
					arrayList.Add(line);
				}
			}
			return arrayList;
		}

		private byte[] Concat(byte[] first, byte[] second)
		{
			byte[] array;
			if (first.Length != 0)
			{
				array = new byte[first.Length + second.Length];
				Array.Copy(first, 0, array, 0, first.Length);
				Array.Copy(second, 0, array, first.Length, second.Length);
			}
			else
			{
				array = second;
			}
			return array;
		}

		private bool AreEqual(byte[] first, byte[] second)
		{
			int length = this.CommonPrefixLength(first, second);
			return length == first.Length && length == second.Length;
		}

		private bool IsPrefixOf(byte[] prefix, byte[] data)
		{
			int length = this.CommonPrefixLength(prefix, data);
			return length == prefix.Length;
		}

		private bool EndsWith(byte[] suffix, byte[] data)
		{
			int shift = data.Length - suffix.Length;
			if (shift < 0)
			{
				return false;
			}
			for (int i = suffix.Length - 1; i >= 0; i--)
			{
				if (suffix[i] != data[shift + i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Counts the leading equal bytes, for example 2 for {1,2,3} against {1,2,4}; AreEqual and
		/// IsPrefixOf build on it.
		/// </summary>
		private int CommonPrefixLength(byte[] first, byte[] second)
		{
			int i;
			for (i = 0; i < first.Length && i < second.Length; i++)
			{
				if (first[i] != second[i])
				{
					break;
				}
			}
			return i;
		}

		private bool IsEmptyLine(byte[] line)
		{
			if (line[line.Length - 1] != 10)
			{
				return false;
			}
			return line.Length == 1 || (line.Length == 2 && line[0] == 13);
		}

		private string ToAscii(byte[] data)
		{
			return Encoding.ASCII.GetString(data, 0, data.Length);
		}

		/// <summary>
		/// Moves recorded send packets (kind 2) into expectedLines until it meets a receive packet
		/// (kind 1). That packet becomes the current response only if no expected lines are
		/// outstanding; otherwise it stays for a later call. Nothing loads while the response has
		/// unread bytes, expected lines remain or the flush timer runs.
		/// </summary>
		private bool LoadNextPackets()
		{
			if (this.packetIndex == this.packets.Count)
			{
				return false;
			}
			if (this.currentResponse != null && this.responseOffset != this.currentResponse.Payload.Length)
			{
				return false;
			}
			if (this.expectedLines.Count != 0)
			{
				return false;
			}
			if (this.flushTimer != null)
			{
				return false;
			}
			while (this.packetIndex != this.packets.Count)
			{
				Packet packet = (Packet)this.packets[this.packetIndex];
				if (packet.Kind == 1)
				{
					if (this.expectedLines.Count == 0)
					{
						this.responseOffset = 0;
						this.currentResponse = packet;
						this.packetIndex++;
					}
					break;
				}
				else
				{
					this.expectedLines.AddRange(this.SplitLines(packet.Payload, 0, packet.Payload.Length));
					this.packetIndex++;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies as much of the current response as fits into the result's remaining window,
		/// loading the next packet once the current one is used up. It returns true if bytes were
		/// copied or if nothing is awaited, so after the recording ends a receive completes with
		/// zero bytes.
		/// </summary>
		private bool FillReceive(AsyncSendResult result)
		{
			if (result.CurrentOffset != result.EndOffset)
			{
				if (this.currentResponse == null || this.responseOffset == this.currentResponse.Payload.Length)
				{
					this.LoadNextPackets();
				}
				if (this.currentResponse != null && this.responseOffset != this.currentResponse.Payload.Length)
				{
					int count = Math.Min(result.EndOffset - result.CurrentOffset, this.currentResponse.Payload.Length - this.responseOffset);
					Array.Copy(this.currentResponse.Payload, this.responseOffset, result.Data, result.CurrentOffset, count);
					this.responseOffset += count;
					result.CurrentOffset += count;
				}
			}
			return (this.flushTimer == null && this.expectedLines.Count == 0) || result.CurrentOffset != result.StartOffset;
		}

		public override IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
		{
			AsyncSendResult result = new AsyncSendResult(callback, state, buffer, offset, size);
			// A receive that can be served first lets the queued ones retry and then completes
			// synchronously; otherwise it waits in pendingReceives.
			if (this.FillReceive(result))
			{
				this.CompletePendingReceives();
				result.CompletedSynchronouslyFlag = (result.IsDone = true);
				callback(result);
			}
			else
			{
				this.pendingReceives.Enqueue(result);
			}
			return result;
		}

		public override int EndReceive(IAsyncResult asyncResult)
		{
			AsyncSendResult result = (AsyncSendResult)asyncResult;
			return result.CurrentOffset - result.StartOffset;
		}

		/// <summary>
		/// Ticks every 100 ms. After 30 ticks, or once the sent partial is at least as long as the
		/// expected partial, it stops the timer and retries the queued receives.
		/// </summary>
		private void OnTimer(object state)
		{
			this.timerTicks++;
			if (this.timerTicks == 30 || this.sentPending.Length >= this.expectedPending.Length)
			{
				this.flushTimer.Dispose();
				this.flushTimer = null;
				this.timerTicks = 0;
				this.CompletePendingReceives();
			}
		}

		/// <summary>
		/// Visits each queued receive at most once per call, using the count taken at the start, so
		/// re-queued ones are not retried in a loop; zero-length receives complete with no data.
		/// </summary>
		private void CompletePendingReceives()
		{
			int count = this.pendingReceives.Count;
			while (this.pendingReceives.Count != 0)
			{
				AsyncSendResult result = (AsyncSendResult)this.pendingReceives.Dequeue();
				if (result.EndOffset == result.StartOffset || this.FillReceive(result))
				{
					result.IsDone = true;
					result.Callback(result);
				}
				else
				{
					this.pendingReceives.Enqueue(result);
				}
				count--;
				if (count <= 0)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Checks the buffer line by line against the expected lines and returns the number of
		/// bytes taken, which can be fewer than size when no recorded send is left to compare with.
		/// </summary>
		public override int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			int start = offset;
			int end = offset + size;
			ArrayList sentLines = this.SplitLines(buffer, offset, end);
			while (offset != end)
			{
				// New expected data is loaded only when none is queued and the expected partial is
				// not a whole line; if nothing is expected even after loading, Send stops taking
				// bytes.
				bool flag;
				if (this.expectedLines.Count == 0)
				{
					flag = this.EndsWith(new byte[]
					{
						10
					}, this.expectedPending);
				}
				else
				{
					flag = true;
				}
				if (!flag)
				{
					this.LoadNextPackets();
					if (this.expectedLines.Count == 0 && this.expectedPending.Length == 0)
					{
						break;
					}
				}
				// Finishes the sent line from the carried partial plus new lines and moves offset
				// past them; the expected line below is built the same way.
				byte[] sent = this.sentPending;
				this.sentPending = new byte[0];
				while (sentLines.Count != 0 && !this.EndsWith(new byte[]
				{
					10
				}, sent))
				{
					sent = this.Concat(sent, (byte[])sentLines[0]);
					offset += ((byte[])sentLines[0]).Length;
					sentLines.RemoveAt(0);
				}
				byte[] expected = this.expectedPending;
				this.expectedPending = new byte[0];
				while (this.expectedLines.Count != 0 && !this.EndsWith(new byte[]
				{
					10
				}, expected))
				{
					expected = this.Concat(expected, (byte[])this.expectedLines[0]);
					this.expectedLines.RemoveAt(0);
				}
				if (!this.sentSawEmptyLine)
				{
					this.sentSawEmptyLine = this.IsEmptyLine(sent);
				}
				if (!this.expectedSawEmptyLine)
				{
					this.expectedSawEmptyLine = this.IsEmptyLine(expected);
				}
				// Two whole lines that differ still pass if, once lowercased, both start with the
				// same ignored prefix; for example, two different Date headers both start with
				// "date: ". In strict mode any other mismatch throws with both texts; otherwise
				// both lines are dropped.
				if (!this.AreEqual(sent, expected))
				{
					if (sent[sent.Length - 1] == 10 && expected[expected.Length - 1] == 10)
					{
						string sentText = this.ToAscii(sent);
						string expectedText = this.ToAscii(expected);
						sentText = sentText.ToLower();
						expectedText = expectedText.ToLower();
						foreach (string prefix in this.ignoredPrefixes)
						{
							if (sentText.StartsWith(prefix) && expectedText.StartsWith(prefix))
							{
								sentText = null;
								break;
							}
						}
						if (sentText != null && this.strict)
						{
							throw new Exception(string.Concat(new string[]
							{
								"Expected:  <",
								this.ToAscii(expected),
								">. Received:  <",
								this.ToAscii(sent),
								">."
							}));
						}
						continue;
					}
					// A partial line on either side is kept for the next Send. If the sent line is
					// already whole, it is the expected side that is partial, and the loop stops.
					this.sentPending = sent;
					this.expectedPending = expected;
					if (sent[sent.Length - 1] == 10)
					{
						break;
					}
				}
				if (offset == end)
				{
					break;
				}
			}
			// A running timer gets an extra tick here. Otherwise, a sent partial shorter than the
			// expected one starts the timer, which holds back receives until the rest is sent or
			// the timer runs out.
			if (this.flushTimer != null)
			{
				this.OnTimer(null);
			}
			else
			{
				if (this.sentPending.Length < this.expectedPending.Length)
				{
					this.flushTimer = new Timer(new TimerCallback(this.OnTimer), null, 100, 100);
				}
			}
			this.CompletePendingReceives();
			return offset - start;
		}

		public override bool GetBlocking()
		{
			return this.blocking;
		}

		public override void SetBlocking(bool value)
		{
			this.blocking = value;
		}

		public override object GetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName)
		{
			return null;
		}

		public override EndPoint GetLocalEndPoint()
		{
			return null;
		}

		public override bool Poll(int microSeconds, SelectMode mode)
		{
			return true;
		}

		public override EndPoint GetRemoteEndPoint()
		{
			return null;
		}

		public override void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue)
		{
		}

		public override void SetSocketOptionValue(SocketOptionLevel optionLevel, SocketOptionName optionName, object optionValue)
		{
		}

		public override void Close()
		{
			this.connected = false;
		}

		public override void Shutdown(SocketShutdown how)
		{
			this.connected = false;
		}

		private MessageReader reader;

		private bool connected;

		/// <summary>
		/// Index of the next packet not yet loaded.
		/// </summary>
		private int packetIndex;

		private ArrayList packets;

		private int responseOffset;

		private Packet currentResponse;

		private ArrayList expectedLines = new ArrayList();

		/// <summary>
		/// Partial lines carried from one Send call to the next, for the sent side and the expected
		/// side.
		/// </summary>
		private byte[] sentPending = new byte[0];

		private byte[] expectedPending = new byte[0];

		private Queue pendingReceives = new Queue(1);

		private Timer flushTimer;

		private int timerTicks = 0;

		/// <summary>
		/// Lowercase line starts whose remaining text may differ between sent and expected lines
		/// without failing the comparison.
		/// </summary>
		private string[] ignoredPrefixes = new string[]
		{
			" ",
			"--boundary",
			"message-id: ",
			"authorization: ",
			"date: ",
			"content-type: ",
			"content-length: ",
			"helo",
			"ehlo"
		};

		private bool strict = false;

		private bool sentSawEmptyLine = false;

		private bool expectedSawEmptyLine = false;

		private bool blocking = true;
	}
}

/*
 * Encrypts or otherwise transforms written bytes with an ICryptoTransform and writes the result to
 * an inner BufferedStreamBase. WriteByte and WriteBlock fill a buffer, and each time it fills,
 * FlushTransform runs it through TransformBlock. Close must be called to finish the output.
 */
namespace App.Text
{
	internal sealed class CryptoWriteStream : BufferedStreamBase
	{
		private BufferedStreamBase innerStream = null;

		private System.Security.Cryptography.ICryptoTransform transform = null;

		private byte[] buffer = null;

		private int bufferCount = 0;

		private int position = 0;

		private int length = 0;

		private int mark = -1;

		private bool closed = false;

		public CryptoWriteStream(BufferedStreamBase stream, System.Security.Cryptography.ICryptoTransform transform)
		{
			innerStream = stream;
			this.transform = transform;
			// Sized as 10000 input blocks, so a full buffer is a whole number of blocks; a 16-byte
			// block gives 160000 bytes.
			buffer = new byte[CryptoUtil.GetInputBlockSize(transform) * 10000];
		}

		public override void Flush()
		{
			// Only the inner stream is flushed; bytes still in buffer wait until it fills or Close
			// runs.
			this.innerStream.Flush();
		}

		public override void WriteByte(int value)
		{
			if (bufferCount >= buffer.Length)
			{
				this.FlushTransform(false);
			}
			buffer[bufferCount++] = (byte)value;
		}

		public override void Write(byte[] data)
		{
			this.WriteBlock(data, 0, data.Length);
		}

		public override void WriteBlock(byte[] data, int offset, int count)
		{
			int written = 0;
			while (written < count)
			{
				if (bufferCount >= buffer.Length)
				{
					this.FlushTransform(false);
				}
				int chunk = nsoftware.Sys.Internal.Public.CSystemTime.SmallerOf(count - written, buffer.Length - bufferCount, 457, 477);
				ArrayCopier.Copy(data, offset + written, buffer, bufferCount, chunk);
				written += chunk;
				bufferCount += chunk;
			}
		}

		public void FlushTransform(bool final)
		{
			if (bufferCount == 0)
			{
				return;
			}
			try
			{
				// A partly filled buffer is treated as the last data, so it is finished even when
				// final is false.
				bool finish = (bufferCount != buffer.Length) ? true : final;
				if (finish)
				{
					this.innerStream.Write(transform.TransformFinalBlock(buffer, 0, bufferCount));
				}
				else
				{
					byte[] output = new byte[CryptoUtil.GetOutputBlockSize(transform) * 10000];
					int outputCount = transform.TransformBlock(buffer, 0, bufferCount, output, 0);
					this.innerStream.WriteBlock(output, 0, outputCount);
				}
			}
			catch (System.Exception exception)
			{
				// Any transform or write failure is rethrown as CodecException, leaving
				// bufferCount unchanged.
				throw new CodecException(2801, FramedStage.Concat(StringDecryptor.DecodeString(1698793332), CodecException.FormatMessage(exception), 649, 652));
			}
			bufferCount = 0;
		}

		public override void Close()
		{
			// The final block must be written before the inner stream is flushed and closed.
			this.FlushTransform(true);
			this.Flush();
			this.innerStream.Close();
		}

		internal static string DecodeString(System.Text.Encoding encoding, byte[] bytes, int index, int count, int key1, int key2)
		{
			return encoding.GetString(bytes, index, count);
		}
	}
}

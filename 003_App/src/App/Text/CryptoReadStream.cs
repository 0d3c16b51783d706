/*
 * Transforms data read from an inner buffered stream in chunks of up to 10000 input blocks.
 * FillBuffer runs TransformBlock over all but a held-back tail and places the output at the front
 * of buffer. ReadByte and Read serve bytes from there and refill when readPosition reaches
 * available. When input runs out, FinishTransform passes the tail to TransformFinalBlock and sets
 * finished, after which reads report -1.
 */
namespace App.Text
{
	internal sealed class CryptoReadStream : BufferedStreamBase
	{
		private BufferedStreamBase innerStream = null;
		private System.Security.Cryptography.ICryptoTransform transform = null;
		private byte[] buffer = null;
		private int readPosition = 0;
		private int available = 0;
		/// <summary>
		/// Length of the tail kept back for the final block; it starts at offset blockLength.
		/// </summary>
		private int remainder = 0;
		private int blockLength = -1;
		private int blockSize = 0;
		private bool finished = false;

		public CryptoReadStream(BufferedStreamBase stream, System.Security.Cryptography.ICryptoTransform transform)
		{
			innerStream = stream;
			this.transform = transform;
			blockSize = CryptoUtil.GetInputBlockSize(transform);
			buffer = new byte[CryptoUtil.GetInputBlockSize(transform) * 10000];
		}

		public void FinishTransform()
		{
			try
			{
				buffer = transform.TransformFinalBlock(buffer, blockLength, remainder);
				available = buffer.Length;
				finished = true;
			}
			catch (System.Exception)
			{
				throw new CodecException(2803, StringDecryptor.DecryptString(1421193849));
			}
		}

		private void FillBuffer()
		{
			readPosition = available = 0;
			if (finished)
			{
				available = -1;
				return;
			}
			if (blockLength <= -1)
			{
				available = innerStream.Read(buffer, 0, buffer.Length);
				// A whole last block is still held back so that TransformFinalBlock receives it.
				// With blockSize 16, 100 bytes give remainder 4 and blockLength 96, while 96 bytes
				// give remainder 16 and blockLength 80.
				remainder = available % blockSize;
				if (remainder == 0)
				{
					remainder = blockSize;
				}
				blockLength = available - remainder;
			}
			else
			{
				// Moves the held-back tail to the front and reads new input after it.
				ArrayCopier.Copy(buffer, blockLength, buffer, 0, remainder);
				available = innerStream.Read(buffer, remainder, buffer.Length - remainder);
				if (available < 0)
				{
					available = 0;
				}
				available += remainder;
				remainder = available % blockSize;
				if (remainder == 0)
				{
					remainder = blockSize;
				}
				blockLength = (available == 0) ? 0 : (available - remainder);
			}
			if (available <= 0 || blockLength <= 0)
			{
				FinishTransform();
				return;
			}
			byte[] decoded = new byte[blockLength];
			try
			{
				available = transform.TransformBlock(buffer, 0, blockLength, decoded, 0);
			}
			catch (System.Exception exception)
			{
				throw new CodecException(2801, FramedStage.Concat(StringDecryptor.GetText(1768585215), CodecException.FormatMessage(exception), 289, 292));
			}
			ArrayCopier.Copy(decoded, 0, buffer, 0, decoded.Length);
			// A transform that took input but has emitted nothing yet returns 0, so the next chunk
			// is read at once.
			if (available == 0)
			{
				FillBuffer();
			}
		}

		public override int ReadByte()
		{
			if (readPosition >= available)
			{
				FillBuffer();
				if (available <= 0)
				{
					return -1;
				}
			}
			return buffer[readPosition++];
		}

		public override int Read(byte[] data, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				if (readPosition >= available)
				{
					FillBuffer();
				}
				if (available <= 0)
				{
					break;
				}
				int chunk = nsoftware.Sys.Internal.Public.CSystemTime.SmallerOf(count - total, available - readPosition, 36, 48);
				ArrayCopier.Copy(buffer, readPosition, data, offset + total, chunk);
				total += chunk;
				readPosition += chunk;
			}
			return (total == 0) ? -1 : total;
		}

		public override int GetRemaining()
		{
			int remaining = available - readPosition + innerStream.GetRemaining();
			// Rounds up to the next whole block, and adds one block when the count is already
			// aligned. With a block of 16, 20 becomes 32 and 32 becomes 48.
			int excess = remaining % CryptoUtil.GetInputBlockSize(transform);
			if (excess <= 0)
			{
				remaining += CryptoUtil.GetInputBlockSize(transform);
			}
			else
			{
				remaining = remaining - excess + CryptoUtil.GetInputBlockSize(transform);
			}
			return (remaining > 0) ? remaining : 0;
		}

		public override long Seek(long offset)
		{
			return this.innerStream.Seek(offset);
		}

		public override void Close()
		{
			innerStream.Close();
		}
	}
}

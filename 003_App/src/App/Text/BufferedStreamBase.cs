using System.IO;

namespace App.Text
{
	/// <summary>
	/// The client library's stream: a byte stream over an inner Stream (Q) that the file streams open
	/// and the encrypting streams wrap (read, seek, write, flush, close).
	/// </summary>
	internal class BufferedStreamBase
	{
		protected internal Stream Q = null;

		public virtual int ReadByte()
		{
			return Q.ReadByte();
		}

		/// <summary>Reads up to count bytes; -1 at the end.</summary>
		public virtual int Read(byte[] data, int offset, int count)
		{
			int read = Q.Read(data, offset, count);
			return read == 0 && count > 0 ? -1 : read;
		}

		public virtual int GetRemaining()
		{
			return (int)(Q.Length - Q.Position);
		}

		public virtual long Seek(long offset)
		{
			return Q.Seek(offset, SeekOrigin.Begin);
		}

		public virtual void WriteByte(int value)
		{
			Q.WriteByte((byte)value);
		}

		public virtual void Write(byte[] data)
		{
			Q.Write(data, 0, data.Length);
		}

		public virtual void WriteBlock(byte[] data, int offset, int count)
		{
			Q.Write(data, offset, count);
		}

		public virtual void Flush()
		{
			Q.Flush();
		}

		public virtual void Close()
		{
			Q.Close();
		}
	}
}

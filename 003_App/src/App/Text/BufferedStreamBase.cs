using System.IO;

namespace App.Text
{
	/// <summary>
	/// Base of the client library's streams (files, memory, encryption; the BER writer's target): a Java-style
	/// stream over the .NET stream Q (a MemoryStream unless a subclass sets one). Reads give -1 at the end.
	/// </summary>
	internal class BufferedStreamBase
	{
		protected internal Stream Q;

		public BufferedStreamBase() : this(new MemoryStream())
		{
		}

		public BufferedStreamBase(Stream stream)
		{
			Q = stream;
		}

		public virtual int ReadByte()
		{
			return Q.ReadByte();
		}

		public virtual int Read(byte[] buffer)
		{
			return ReadBuffer(buffer, 0, buffer.Length);
		}

		public virtual int Read(byte[] buffer, int offset, int count)
		{
			return ReadBuffer(buffer, offset, count);
		}

		public virtual int ReadBuffer(byte[] buffer, int offset, int count)
		{
			int read = Q.Read(buffer, offset, count);
			return (read == 0 && count > 0) ? -1 : read;
		}

		/// <summary>bytes left to read</summary>
		public virtual int GetRemaining()
		{
			return Q.CanSeek ? (int)(Q.Length - Q.Position) : 0;
		}

		public virtual int Available()
		{
			return GetRemaining();
		}

		public virtual long Seek(long position)
		{
			return Q.Seek(position, SeekOrigin.Begin);
		}

		public virtual bool CanRead()
		{
			return Q.CanRead;
		}

		public virtual void Flush()
		{
			Q.Flush();
		}

		public virtual void Close()
		{
			Q.Close();
		}

		public virtual void WriteByte(int value)
		{
			Q.WriteByte((byte)value);
		}

		public void Write(int value)
		{
			WriteByte(value);
		}

		public void Write(long value)
		{
			WriteByte((int)value);
		}

		public virtual void Write(byte[] data)
		{
			WriteBlock(data, 0, data.Length);
		}

		public virtual void WriteBlock(byte[] data, int offset, int count)
		{
			Q.Write(data, offset, count);
		}

		public int JY(byte[] buffer)
		{
			return Read(buffer);
		}

		public int X(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		public void JK()
		{
			Close();
		}

		public void Jb(byte[] data)
		{
			Write(data);
		}

		/// <summary>the bytes of a memory stream</summary>
		public byte[] Jm()
		{
			return ((MemoryStream)Q).ToArray();
		}
	}
}

using System.IO;

namespace PowerShellServer.core
{
	/// <summary>
	/// A stream handed to the engine (upload/download source or target).
	/// </summary>
	internal class SourceStream
	{
		internal Stream InnerStream;

		internal SourceStream()
		{
		}

		internal SourceStream(Stream stream)
		{
			InnerStream = stream;
		}

		internal static Stream ToStream(SourceStream stream)
		{
			return stream.InnerStream;
		}

		internal static Stream GetStream(SourceStream stream)
		{
			return stream.InnerStream;
		}

		internal virtual long GetLength()
		{
			return InnerStream.Length;
		}

		internal void ed(int value)
		{
			InnerStream.WriteByte((byte)value);
		}

		internal void bi(uint value)
		{
			InnerStream.WriteByte((byte)value);
		}

		internal void ee(byte[] data)
		{
			InnerStream.Write(data, 0, data.Length);
		}

		internal void eh(byte[] data, int offset, int count)
		{
			InnerStream.Write(data, offset, count);
		}

		/// <summary>Reads up to count bytes; -1 at the end of the stream.</summary>
		internal int eq(byte[] buffer, int offset, int count)
		{
			int read = InnerStream.Read(buffer, offset, count);
			return read == 0 && count > 0 ? -1 : read;
		}

		/// <summary>Reads up to buffer.Length bytes; -1 at the end of the stream.</summary>
		internal int cq(byte[] buffer)
		{
			return eq(buffer, 0, buffer.Length);
		}

		internal Stream BaseStream
		{
			get { return InnerStream; }
		}

		/// <summary>Bytes left to read.</summary>
		internal long GetRemaining()
		{
			return InnerStream.Length - InnerStream.Position;
		}

		/// <summary>Reads up to count bytes; -1 at the end of the stream.</summary>
		public virtual int Read(byte[] buffer, int offset, int count)
		{
			return eq(buffer, offset, count);
		}

		/// <summary>The next byte; -1 at the end of the stream.</summary>
		public virtual int ReadByte()
		{
			return InnerStream.ReadByte();
		}

		internal void Write(byte[] data, int offset, int count)
		{
			InnerStream.Write(data, offset, count);
		}

		internal void Write(byte[] data)
		{
			InnerStream.Write(data, 0, data.Length);
		}

		/// <summary>Ends the stream: the callers call it once a transfer is done with it.</summary>
		public virtual void Flush()
		{
			InnerStream.Close();
		}
	}

	/// <summary>
	/// A SourceStream in memory.
	/// </summary>
	internal class MemoryBuffer : SourceStream
	{
		internal MemoryBuffer() : base(new MemoryStream())
		{
		}

		internal byte[] ToArray()
		{
			return ((MemoryStream)InnerStream).ToArray();
		}

		internal long GetSize()
		{
			return InnerStream.Length;
		}
	}

	/// <summary>
	/// A file or directory path.
	/// </summary>
	internal class FileEntry
	{
		private string path;

		internal FileEntry(string path)
		{
			this.path = path;
		}

		internal bool Exists()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		internal long GetSize()
		{
			return new FileInfo(path).Length;
		}

		internal void Remove()
		{
			File.Delete(path);
		}
	}
}

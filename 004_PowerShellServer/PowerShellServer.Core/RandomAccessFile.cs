using System.IO;

namespace PowerShellServer.core
{
	/// <summary>
	/// The local file a BufferedConnection downloads into, opened for writing ("w") at a position.
	/// </summary>
	internal class RandomAccessFile
	{
		private FileStream stream;

		internal RandomAccessFile(string path, string mode)
		{
			stream = new FileStream(path, mode == "w" ? FileMode.OpenOrCreate : FileMode.Open, mode == "w" ? FileAccess.Write : FileAccess.Read);
		}

		internal void Seek(long position)
		{
			stream.Seek(position, SeekOrigin.Begin);
		}

		internal void SetLength(long length)
		{
			stream.SetLength(length);
		}

		internal void Write(byte[] data, int offset, int count)
		{
			stream.Write(data, offset, count);
		}

		internal void Write(byte[] data)
		{
			stream.Write(data, 0, data.Length);
		}

		internal void Close()
		{
			stream.Close();
		}
	}
}

using System.IO;

namespace PowerShellServer.core
{
	/// <summary>
	/// Output file of a session's RecordToFile setting.
	/// </summary>
	internal class RecordWriter
	{
		private FileStream stream;

		internal RecordWriter(string path, bool append)
		{
			stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
		}

		internal void ee(byte[] data)
		{
			stream.Write(data, 0, data.Length);
		}

		internal void bj(char value)
		{
			stream.WriteByte((byte)value);
		}

		internal void er()
		{
			stream.Close();
		}
	}
}

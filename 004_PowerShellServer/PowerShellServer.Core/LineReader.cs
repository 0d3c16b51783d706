using System.IO;
using System.Text;

namespace PowerShellServer.core
{
	/// <summary>
	/// Reads text lines from a stream byte by byte, so that the stream stands right after the
	/// line for the data that follows it (MessageReader).
	/// </summary>
	internal class LineReader
	{
		private Stream stream;

		internal LineReader(Stream stream)
		{
			this.stream = stream;
		}

		/// <summary>The next line without its CR LF; null at the end of the stream.</summary>
		internal string ReadLine()
		{
			StringBuilder line = new StringBuilder();
			int c;
			while ((c = stream.ReadByte()) != -1)
			{
				if (c == '\n')
					return line.ToString().TrimEnd('\r');
				line.Append((char)c);
			}
			return line.Length > 0 ? line.ToString() : null;
		}
	}
}

namespace App.Text
{
	/// <summary>
	/// The client library's growing byte buffer: 004's ByteBuffer under the names 003 uses.
	/// </summary>
	internal class ByteBuffer : PowerShellServer.core.ByteBuffer
	{
		internal void Allocate()
		{
			Reset();
		}

		internal ByteBuffer AppendAllBytes(byte[] data)
		{
			Append(data);
			return this;
		}

		internal ByteBuffer AppendEncodedText(string text)
		{
			Append(text);
			return this;
		}

		internal void AppendBytes(byte[] data)
		{
			Append(data);
		}

		internal void AppendOrSet(byte[] data)
		{
			Append(data);
		}

		internal void AppendRange(byte[] data, int offset, int length)
		{
			Append(data, offset, length);
		}

		internal void AppendText(string text)
		{
			Append(text);
		}

		internal byte ByteAt(int index)
		{
			return GetByte(index);
		}

		internal int GetLength()
		{
			return GetCount();
		}

		internal int IndexOfBytes(byte[] data)
		{
			return IndexOf(data);
		}

		internal int IndexOfFrom(byte[] data, int offset)
		{
			return IndexOf(data, offset);
		}

		internal static bool SequenceEquals(byte[] first, byte[] second)
		{
			return ContentEquals(first, second);
		}

		internal string ToEncodedText()
		{
			return GetText();
		}

		internal string ToText()
		{
			return GetText2();
		}
	}
}

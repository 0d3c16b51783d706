/*
 * Wraps a whole byte array, or the slice given by offset and count, in a MemoryStream handed to
 * BufferedStreamBase.
 */
using System.IO;

namespace App.Text
{
	internal sealed class ByteArrayStream : BufferedStreamBase
	{
		internal ByteArrayStream(byte[] data) : base(new MemoryStream(data))
		{
		}

		internal ByteArrayStream(byte[] data, int offset, int count) : base(new MemoryStream(data, offset, count))
		{
		}
	}
}

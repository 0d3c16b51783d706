/*
 * Keeps an empty CRYPT_BLOB, with a null data pointer and zero length, and GetBlob returns it by
 * value.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	internal sealed partial class BlobHolder
	{
		private CRYPT_BLOB blob;

		private byte[] data = new byte[0];

		internal BlobHolder()
		{
			this.blob = default(CRYPT_BLOB);
			this.blob.pbData = IntPtr.Zero;
			this.blob.cbData = 0;
		}

		internal CRYPT_BLOB GetBlob()
		{
			CRYPT_BLOB result = this.blob;
			return result;
		}

		/// <summary>
		/// Spins until second XOR first equals 22, then formats value with the given format string.
		/// </summary>
		internal static string FormatUInt(ref uint value, string format, int first, int second)
		{
			while ((second ^ first) != 22)
			{
			}
			return value.ToString(format);
		}
	}
}

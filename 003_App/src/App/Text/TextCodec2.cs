/*
 * Two static passthroughs to BinaryCodec: one turns a string and key into bytes, the other bytes
 * and key back into a string.
 */
namespace App.Text
{
	internal sealed class TextCodec2
	{
		public static byte[] EncodeString(string text, string key)
		{
			byte[] array = BinaryCodec.ReadProtectedFile(text, key);
			return array;
		}

		public static string DecodeBytes(byte[] data, string key)
		{
			string text = BinaryCodec.DecodeSafe(data, key);
			return text;
		}
	}
}

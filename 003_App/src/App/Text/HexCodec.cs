using System.Text;

namespace App.Text
{
	/// <summary>
	/// The text codec of a TlsConnection's command lines and replies (UTF-8, as its other texts).
	/// </summary>
	internal static class HexCodec
	{
		internal static string Jz()
		{
			return "utf-8";
		}

		internal static byte[] Ju(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}
	}
}

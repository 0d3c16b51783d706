namespace PowerShellServer.core
{
	/// <summary>Text helpers of XmlTextParser: substrings of strings and text buffers, characters, case-insensitive equality, encoding.</summary>
	internal static class TextCodec
	{
		public static string Substring(string value, int start)
		{
			return value.Substring(start);
		}

		public static string Substring(string value, int start, int end)
		{
			return value.Substring(start, end - start);
		}

		public static string Substring(TextBuilder value, int start)
		{
			return value.ToText().Substring(start);
		}

		public static string Substring(TextBuilder value, int start, int end)
		{
			return value.ToText().Substring(start, end - start);
		}

		public static char CharAt(TextBuilder value, int index)
		{
			return value.ToText()[index];
		}

		public static bool EqualsIgnoreCase(string first, string second)
		{
			return string.Compare(first, second, System.StringComparison.OrdinalIgnoreCase) == 0;
		}

		public static byte[] GetBytes(string value, string charset)
		{
			return ByteUtilities.a(value, charset);
		}
	}
}

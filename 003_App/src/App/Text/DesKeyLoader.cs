using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// Single-DES operations of the client library's Triple-DES: 004's KeyWordPacker (Q loads a key, a encrypts, o decrypts a block).
	/// </summary>
	internal class DesKeyLoader
	{
		internal static void Q(byte[] key, int offset, uint[] schedule)
		{
			KeyWordPacker.a(key, offset, schedule);
		}

		internal static void a(uint[] block, uint[] schedule)
		{
			KeyWordPacker.b(block, schedule);
		}

		internal static void o(uint[] block, uint[] schedule)
		{
			KeyWordPacker.a(block, schedule);
		}
	}
}

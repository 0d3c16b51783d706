using System.Security.Cryptography;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// Single DES, the "DES" cipher of the managed crypto factory (the BCL's DES inside), whose statics are the DES
	/// block operations of the Triple-DES: 004's KeyWordPacker (Q loads a key, a encrypts, o decrypts a block).
	/// </summary>
	internal class DesKeyLoader : DesAlgorithm
	{
		public DesKeyLoader()
		{
			LegalKeySizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
			KeySizeValue = 64;
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return Des().CreateEncryptor(rgbKey, rgbIV);
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return Des().CreateDecryptor(rgbKey, rgbIV);
		}

		private DES Des()
		{
			DES des = DES.Create();
			des.Mode = Mode;
			des.Padding = Padding;
			return des;
		}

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

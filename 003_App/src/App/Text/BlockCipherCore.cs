using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// AES, the "AES" cipher of the managed crypto factory (the BCL's Aes inside).
	/// </summary>
	internal class BlockCipherCore : Aes
	{
		private Aes aes = Aes.Create();

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			aes.Mode = Mode;
			aes.Padding = Padding;
			return aes.CreateEncryptor(rgbKey, rgbIV);
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			aes.Mode = Mode;
			aes.Padding = Padding;
			return aes.CreateDecryptor(rgbKey, rgbIV);
		}

		public override void GenerateKey()
		{
			KeyValue = RandomBytes(KeySizeValue / 8);
		}

		public override void GenerateIV()
		{
			IVValue = RandomBytes(BlockSizeValue / 8);
		}

		private static byte[] RandomBytes(int length)
		{
			byte[] bytes = new byte[length];
			RandomNumberGenerator.Create().GetBytes(bytes);
			return bytes;
		}
	}
}

using System.Security.Cryptography;

namespace PowerShellServer.core
{
	internal class AesCipher : BlockCipherBase
	{
		public AesCipher()
		{
			// Only 128-bit or 192-bit keys (16 or 24 bytes) are allowed, and 128 is the default.
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(128, 192, 64)
			};
			this.KeySizeValue = 128;
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new AesDecryptor2(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new AesEncryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
		}

		public override void ApplyKey(byte[] key)
		{
			base.ApplyKey(key);
			// Each 8-byte segment of the key goes through c. A third segment exists only for
			// 24-byte keys.
			BlockCipherBase.c(this.KeyValue, 0);
			BlockCipherBase.c(this.KeyValue, 8);
			if (this.KeyValue.Length == 24)
			{
				BlockCipherBase.c(this.KeyValue, 16);
			}
		}
	}
}

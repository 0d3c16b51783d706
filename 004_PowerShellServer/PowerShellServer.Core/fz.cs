using System.Security.Cryptography;

namespace PowerShellServer.core
{
	/// <summary>
	/// RC2 of Rc2Cipher, over the BCL's RC2 with the key size as its effective key size.
	/// </summary>
	internal class fz : RC2
	{
		private RC2 CreateInner()
		{
			RC2 inner = new RC2CryptoServiceProvider();
			inner.KeySize = KeySize;
			inner.EffectiveKeySize = KeySize;
			inner.Mode = Mode;
			inner.Padding = Padding;
			return inner;
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return CreateInner().CreateEncryptor(rgbKey, rgbIV);
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return CreateInner().CreateDecryptor(rgbKey, rgbIV);
		}

		public override void GenerateKey()
		{
			KeyValue = CryptoHelper.a(KeySizeValue / 8);
		}

		public override void GenerateIV()
		{
			IVValue = CryptoHelper.a(BlockSizeValue / 8);
		}
	}
}

using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// Base of KeyedBlockCipher, the "RC2" cipher of the managed crypto factory: a 64-bit block cipher whose transforms
	/// are the BCL's RC2 (KeyedBlockCipher's own RC2 tables, substitutionTable and rotationCounts, are never filled in
	/// the decompiled source).
	/// </summary>
	internal partial class BlockCipherBase : SymmetricAlgorithm
	{
		public BlockCipherBase()
		{
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
			LegalKeySizesValue = new KeySizes[] { new KeySizes(40, 1024, 8) };
			KeySizeValue = 128;
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return Rc2(rgbKey).CreateEncryptor(rgbKey, rgbIV);
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return Rc2(rgbKey).CreateDecryptor(rgbKey, rgbIV);
		}

		public override void GenerateKey()
		{
			KeyValue = new byte[KeySizeValue / 8];
			RandomNumberGenerator.Create().GetBytes(KeyValue);
		}

		public override void GenerateIV()
		{
			IVValue = new byte[8];
			RandomNumberGenerator.Create().GetBytes(IVValue);
		}

		private RC2 Rc2(byte[] key)
		{
			RC2 rc2 = RC2.Create();
			rc2.Mode = Mode;
			rc2.Padding = Padding;
			rc2.KeySize = key.Length * 8;
			rc2.EffectiveKeySize = key.Length * 8;
			return rc2;
		}
	}
}

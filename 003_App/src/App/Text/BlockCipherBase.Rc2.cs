using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// Base of KeyedBlockCipher, the "RC2" cipher of the managed crypto factory: a 64-bit block cipher whose
	/// ECB/CBC transforms run KeyedBlockCipher's RC2 block operations (004's BlockTransformBase).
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
			return new Rc2Transform(rgbKey, rgbIV, Mode, false);
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new Rc2Transform(rgbKey, rgbIV, Mode, true);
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

		private sealed class Rc2Transform : PowerShellServer.core.BlockTransformBase
		{
			private int[] keys;
			private bool decrypt;

			internal Rc2Transform(byte[] key, byte[] iv, CipherMode mode, bool decrypt) : base(iv, 8, mode, decrypt)
			{
				keys = KeyedBlockCipher.ExpandKey(key);
				this.decrypt = decrypt;
				Reusable = true;
				MultiBlock = true;
			}

			protected override void ProcessBlock()
			{
				if (decrypt)
				{
					KeyedBlockCipher.DecryptBlock(WorkBlock, keys);
				}
				else
				{
					KeyedBlockCipher.EncryptBlock(WorkBlock, keys);
				}
			}
		}
	}
}

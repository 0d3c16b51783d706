using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>The AES encryptor of Send-PowerShellServerFile -EncryptionPassword (key, IV, mode, padding).</summary>
	internal sealed class BlockEncryptor : ICryptoTransform
	{
		private ICryptoTransform transform;

		internal BlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
		{
			Aes aes = Aes.Create();
			aes.Mode = mode;
			aes.Padding = padding;
			transform = aes.CreateEncryptor(key, iv);
		}

		public int InputBlockSize { get { return transform.InputBlockSize; } }
		public int OutputBlockSize { get { return transform.OutputBlockSize; } }
		public bool CanTransformMultipleBlocks { get { return transform.CanTransformMultipleBlocks; } }
		public bool CanReuseTransform { get { return transform.CanReuseTransform; } }

		public int TransformBlock(byte[] input, int offset, int count, byte[] output, int outputOffset)
		{
			return transform.TransformBlock(input, offset, count, output, outputOffset);
		}

		public byte[] TransformFinalBlock(byte[] input, int offset, int count)
		{
			return transform.TransformFinalBlock(input, offset, count);
		}

		public void Dispose()
		{
			transform.Dispose();
		}
	}
}

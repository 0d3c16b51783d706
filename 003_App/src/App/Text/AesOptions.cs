using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>The AES decryptor of Get-PowerShellServerFile -EncryptionPassword (key, IV, mode, padding).</summary>
	internal partial class AesOptions : ICryptoTransform
	{
		private ICryptoTransform transform;

		internal AesOptions(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : this(key, iv, mode, padding, false)
		{
		}

		protected AesOptions(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, bool encrypt)
		{
			Aes aes = Aes.Create();
			aes.Mode = mode;
			aes.Padding = padding;
			transform = encrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv);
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

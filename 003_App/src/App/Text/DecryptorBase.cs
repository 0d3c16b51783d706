using System.Security.Cryptography;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// Decrypting transform of the client library's block ciphers: 004's DecryptTransformBase, with DecryptBuffer
	/// working on BlockBuffer.
	/// </summary>
	internal abstract class DecryptorBase : DecryptTransformBase
	{
		protected DecryptorBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding)
			: base(iv, blockSize, feedbackSize, mode, padding)
		{
		}

		protected byte[] BlockBuffer
		{
			get { return WorkBlock; }
		}

		protected abstract void DecryptBuffer();

		protected override void ProcessBlock()
		{
			DecryptBuffer();
		}
	}
}

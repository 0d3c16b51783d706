using System.Security.Cryptography;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// Encrypting transform of the client library's block ciphers: 004's EncryptTransformBase, with EncryptBuffer
	/// working on BlockBuffer.
	/// </summary>
	internal abstract partial class EncryptorBase : EncryptTransformBase
	{
		protected EncryptorBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding)
			: base(iv, blockSize, feedbackSize, mode, padding)
		{
		}

		protected byte[] BlockBuffer
		{
			get { return WorkBlock; }
		}

		protected abstract void EncryptBuffer();

		protected override void ProcessBlock()
		{
			EncryptBuffer();
		}
	}
}

using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>The AES encryptor of Send-PowerShellServerFile -EncryptionPassword (key, IV, mode, padding).</summary>
	internal sealed class BlockEncryptor : AesOptions
	{
		internal BlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(key, iv, mode, padding, true)
		{
		}
	}
}

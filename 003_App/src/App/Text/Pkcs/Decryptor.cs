using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>The PKCS#12 writer's 3-key Triple-DES CBC encryption with PKCS#7 padding (the name is the obfuscator's).</summary>
	internal static class Decryptor
	{
		public static byte[] DecryptAes(byte[] data, byte[] key, byte[] iv)
		{
			TripleDES cipher = TripleDES.Create();
			cipher.Mode = CipherMode.CBC;
			cipher.Padding = PaddingMode.PKCS7;
			ICryptoTransform encryptor = cipher.CreateEncryptor(key, iv);
			return encryptor.TransformFinalBlock(data, 0, data.Length);
		}
	}
}

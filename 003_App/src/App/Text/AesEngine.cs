using System.Security.Cryptography;
using System.Text;

namespace App.Text
{
	/// <summary>
	/// Derives a key and an IV from a password the way OpenSSL's EVP_BytesToKey does with MD5 and a salt (none unless p sets it):
	/// D1 = MD5(password), Di = MD5(Di-1 + password + salt), concatenated (the -EncryptionPassword of the file cmdlets).
	/// </summary>
	internal sealed class AesEngine
	{
		private byte[] password = new byte[0];
		private byte[] salt = new byte[0];

		internal void b(string value)
		{
			password = Encoding.UTF8.GetBytes(value);
		}

		/// <summary>The salt: the first 8 bytes of value (a PEM file's IV), or none.</summary>
		internal void p(byte[] value)
		{
			salt = value == null ? new byte[0] : BinaryCodec.Slice(value, 0, System.Math.Min(8, value.Length));
		}

		/// <summary>Fills key and iv (either may be null) from the password.</summary>
		internal void Q(int start, byte[] key, byte[] iv, bool derive)
		{
			int needed = (key == null ? 0 : key.Length) + (iv == null ? 0 : iv.Length);
			byte[] material = new byte[needed];
			byte[] block = new byte[0];
			int filled = 0;
			using (MD5 md5 = MD5.Create())
			{
				while (filled < needed)
				{
					byte[] input = new byte[block.Length + password.Length + salt.Length];
					block.CopyTo(input, 0);
					password.CopyTo(input, block.Length);
					salt.CopyTo(input, block.Length + password.Length);
					block = md5.ComputeHash(input);
					int count = System.Math.Min(block.Length, needed - filled);
					System.Array.Copy(block, 0, material, filled, count);
					filled += count;
				}
			}
			if (key != null)
				System.Array.Copy(material, 0, key, 0, key.Length);
			if (iv != null)
				System.Array.Copy(material, key == null ? 0 : key.Length, iv, 0, iv.Length);
		}
	}
}

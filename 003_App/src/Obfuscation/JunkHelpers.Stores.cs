// Helpers of the obfuscator (shared/MAP.md 5.2) that the certificate and key-store files call: one BCL operation each.
using System.Security.Cryptography;

namespace App.Text
{
	partial class ListRemover
	{
		/// <summary>RC2-CBC encryption with PKCS#7 padding and the effective key size in bits (the PKCS#12 writer's RC2 PBE).</summary>
		internal static byte[] X(byte[] data, byte[] key, byte[] iv, int keyBits)
		{
			RC2 cipher = RC2.Create();
			cipher.Mode = CipherMode.CBC;
			cipher.Padding = PaddingMode.PKCS7;
			cipher.KeySize = key.Length * 8;
			cipher.EffectiveKeySize = keyBits;
			return cipher.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
		}
	}
}
namespace App.Text
{
	partial class HashtableAccessor
	{
		internal static object H(System.Collections.Hashtable table, object key) { return table[key]; }
		internal static System.Collections.IEnumerator Ju(System.Collections.Hashtable table) { return table.Keys.GetEnumerator(); }
		internal static bool JE(string path) { return System.IO.File.Exists(path); }
	}
}

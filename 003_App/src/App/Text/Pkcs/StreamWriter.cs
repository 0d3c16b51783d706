using System;
using System.Security.Cryptography;
using System.Text;

namespace App.Text
{
	/// <summary>
	/// The PKCS#12 key derivation (RFC 7292, appendix B): salt (w), hash algorithm (b) and password (p) give the key
	/// (X, ID 1), the IV (a, ID 2) and the MAC key (r, ID 3) for an iteration count and a length.
	/// </summary>
	internal sealed class StreamWriter
	{
		private byte[] salt = new byte[0];
		private string hashName = "SHA1";
		private byte[] password = new byte[0];

		public void w(byte[] value)
		{
			salt = value;
		}

		public void b(string value)
		{
			hashName = value;
		}

		/// <summary>The password as a BMPString with its two zero bytes.</summary>
		public void p(string value)
		{
			password = value == null ? new byte[0] : Encoding.BigEndianUnicode.GetBytes(value + "\0");
		}

		public byte[] X(int iterations, int length)
		{
			return Derive(1, iterations, length);
		}

		public byte[] a(int iterations, int length)
		{
			return Derive(2, iterations, length);
		}

		public byte[] r(int iterations, int length)
		{
			return Derive(3, iterations, length);
		}

		private byte[] Derive(int id, int iterations, int length)
		{
			HashAlgorithm hash = HashAlgorithm.Create(hashName);
			int v = 64;
			int u = hash.HashSize / 8;
			byte[] d = new byte[v];
			for (int i = 0; i < v; i++)
			{
				d[i] = (byte)id;
			}
			byte[] s = Repeat(salt, v);
			byte[] p = Repeat(password, v);
			byte[] input = new byte[s.Length + p.Length];
			Array.Copy(s, 0, input, 0, s.Length);
			Array.Copy(p, 0, input, s.Length, p.Length);
			byte[] result = new byte[length];
			for (int offset = 0; offset < length; offset += u)
			{
				byte[] block = new byte[v + input.Length];
				Array.Copy(d, 0, block, 0, v);
				Array.Copy(input, 0, block, v, input.Length);
				byte[] a = hash.ComputeHash(block);
				for (int round = 1; round < iterations; round++)
				{
					a = hash.ComputeHash(a);
				}
				Array.Copy(a, 0, result, offset, Math.Min(u, length - offset));
				byte[] bValue = Repeat(a, v);
				for (int j = 0; j < input.Length; j += v)
				{
					int carry = 1;
					for (int k = v - 1; k >= 0; k--)
					{
						carry += (input[j + k] & 255) + (bValue[k] & 255);
						input[j + k] = (byte)carry;
						carry >>= 8;
					}
				}
			}
			return result;
		}

		private static byte[] Repeat(byte[] data, int v)
		{
			if (data.Length == 0)
			{
				return data;
			}
			byte[] result = new byte[v * ((data.Length + v - 1) / v)];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = data[i % data.Length];
			}
			return result;
		}
	}
}

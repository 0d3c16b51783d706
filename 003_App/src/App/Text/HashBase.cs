using System;
using System.Security.Cryptography;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The Diffie-Hellman key agreement of the TLS engine (DHE key exchange): prime (right key), generator (left key),
	/// the own public value (digest) and the shared secret (hash). The server side makes its values over Oakley group 2
	/// (RFC 2409, 1024 bits, AlgorithmNames.bq); the client side takes the server's.
	/// </summary>
	internal class HashBase
	{
		private System.Numerics.BigInteger prime;
		private System.Numerics.BigInteger generator;
		private System.Numerics.BigInteger privateValue;
		private System.Numerics.BigInteger publicValue;
		private System.Numerics.BigInteger peerValue;

		/// <summary>The client side: the server's prime, generator and public value follow.</summary>
		internal static HashBase CreateForward()
		{
			return new HashBase();
		}

		/// <summary>The server side: the group is set by ConfigureVariant.</summary>
		internal static HashBase CreateReverse()
		{
			return new HashBase();
		}

		/// <summary>Takes the group (export suites as the others: the sources hold no 512-bit group) and makes the
		/// own values.</summary>
		internal void ConfigureVariant(bool export)
		{
			prime = System.Numerics.BigInteger.Parse("0" + AlgorithmNames.bq, System.Globalization.NumberStyles.HexNumber);
			generator = 2;
			Finish();
		}

		internal void SetRightKey(byte[] value)
		{
			prime = FromBytes(value);
		}

		internal byte[] GetRightKey()
		{
			return ToBytes(prime);
		}

		internal void SetLeftKey(byte[] value)
		{
			generator = FromBytes(value);
		}

		internal byte[] GetLeftKey()
		{
			return ToBytes(generator);
		}

		/// <summary>The peer's public value.</summary>
		internal void Update(byte[] value)
		{
			peerValue = FromBytes(value);
		}

		/// <summary>Makes the own private and public values.</summary>
		internal void Finish()
		{
			byte[] random = new byte[(GetMessageLength() + 7) / 8];
			RandomNumberGenerator.Create().GetBytes(random);
			privateValue = FromBytes(random) % (prime - 2) + 1;
			publicValue = System.Numerics.BigInteger.ModPow(generator, privateValue, prime);
		}

		/// <summary>The own public value.</summary>
		internal byte[] GetDigest()
		{
			return ToBytes(publicValue);
		}

		/// <summary>The shared secret.</summary>
		internal byte[] GetHash()
		{
			return ToBytes(System.Numerics.BigInteger.ModPow(peerValue, privateValue, prime));
		}

		/// <summary>The prime's size in bits.</summary>
		internal int GetMessageLength()
		{
			int bits = 0;
			for (System.Numerics.BigInteger v = prime; v > 0; v >>= 1)
			{
				bits++;
			}
			return bits;
		}

		private static System.Numerics.BigInteger FromBytes(byte[] value)
		{
			byte[] little = new byte[value.Length + 1];
			for (int i = 0; i < value.Length; i++)
			{
				little[i] = value[value.Length - 1 - i];
			}
			return new System.Numerics.BigInteger(little);
		}

		private static byte[] ToBytes(System.Numerics.BigInteger value)
		{
			byte[] bytes = value.ToByteArray();
			Array.Reverse(bytes);
			return bytes;
		}
	}
}

using System.Numerics;

namespace App.Text
{
	/// <summary>
	/// The RSA key of an SSH2 (ssh.com) private key file, once decrypted: a length, then e, d, n, u, p, q as
	/// bit-count-prefixed numbers; the CRT exponents are computed.
	/// </summary>
	internal sealed class ArrayReader : ReaderBase
	{
		public ArrayReader(byte[] data, string name)
		{
			this.name = name;
			PacketBuffer buffer = new PacketBuffer(data);
			buffer.ReadInt32();
			byte[] e = buffer.ReadBitBlock();
			byte[] d = buffer.ReadBitBlock();
			byte[] n = buffer.ReadBitBlock();
			byte[] u = buffer.ReadBitBlock();
			byte[] p = buffer.ReadBitBlock();
			byte[] q = buffer.ReadBitBlock();
			BigInteger dValue = ToNumber(d);
			SetRsa(new Descriptor(1, n), new Descriptor(1, e), new Descriptor(1, d), new Descriptor(1, p), new Descriptor(1, q),
				new Descriptor(1, ToBytes(dValue % (ToNumber(p) - 1))), new Descriptor(1, ToBytes(dValue % (ToNumber(q) - 1))), new Descriptor(1, u));
		}

		private static BigInteger ToNumber(byte[] magnitude)
		{
			byte[] little = new byte[magnitude.Length + 1];
			for (int index = 0; index < magnitude.Length; index++)
			{
				little[index] = magnitude[magnitude.Length - 1 - index];
			}
			return new BigInteger(little);
		}

		private static byte[] ToBytes(BigInteger value)
		{
			byte[] little = value.ToByteArray();
			byte[] big = new byte[little.Length];
			for (int index = 0; index < little.Length; index++)
			{
				big[index] = little[little.Length - 1 - index];
			}
			return big;
		}
	}
}

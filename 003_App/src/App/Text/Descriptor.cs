using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The client library's arbitrary-precision integer: 004's BigInteger under the names 003 uses.
	/// </summary>
	internal class Descriptor : BigInteger
	{
		public Descriptor(int sign, byte[] magnitude) : base(sign, magnitude)
		{
		}

		public Descriptor(byte[] magnitude) : base(magnitude)
		{
		}

		public Descriptor(string text, int radix) : base(text, radix)
		{
		}

		/// <summary>the value of a NumericBase times a factor</summary>
		public Descriptor(NumericBase number, int factor) : base(((long)number.Value * factor).ToString(), 10)
		{
		}

		/// <summary>big-endian two's complement bytes, as a DER INTEGER holds them</summary>
		public byte[] C()
		{
			return q();
		}

		/// <summary>the bit length</summary>
		public int L()
		{
			return k();
		}

		/// <summary>the text in radix 10 or 16</summary>
		public string Jr(int radix)
		{
			return k(radix);
		}

		public byte[] ToByteArray()
		{
			return q();
		}

		public override string ToString()
		{
			return k(10);
		}
	}
}

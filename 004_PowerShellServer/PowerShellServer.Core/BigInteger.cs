using System;

namespace PowerShellServer.core
{
    /// <summary>
    /// Arbitrary-precision integer of the engine (Java-style members) over System.Numerics.BigInteger
    /// </summary>
    internal class BigInteger
    {
        private System.Numerics.BigInteger value;

        private BigInteger(System.Numerics.BigInteger value)
        {
            this.value = value;
        }

        /// <summary>sign and big-endian magnitude</summary>
        public BigInteger(int sign, byte[] magnitude)
        {
            value = FromUnsigned(magnitude);
            if (sign < 0)
            {
                value = -value;
            }
        }

        /// <summary>big-endian bytes taken as a non-negative number (DH private values from random bytes)</summary>
        public BigInteger(byte[] magnitude) : this(1, magnitude)
        {
        }

        public BigInteger(string text, int radix)
        {
            value = System.Numerics.BigInteger.Zero;
            foreach (char ch in text)
            {
                value = value * radix + Convert.ToInt32(ch.ToString(), 16);
            }
        }

        private static System.Numerics.BigInteger FromUnsigned(byte[] magnitude)
        {
            byte[] little = new byte[magnitude.Length + 1];
            for (int i = 0; i < magnitude.Length; i++)
            {
                little[i] = magnitude[magnitude.Length - 1 - i];
            }
            return new System.Numerics.BigInteger(little);
        }

        /// <summary>modPow: this ^ exponent mod modulus</summary>
        public BigInteger b(BigInteger exponent, BigInteger modulus)
        {
            return new BigInteger(System.Numerics.BigInteger.ModPow(value, exponent.value, modulus.value));
        }

        /// <summary>toByteArray: big-endian two's complement, minimal length</summary>
        public byte[] q()
        {
            byte[] bytes = value.ToByteArray();
            Array.Reverse(bytes);
            return bytes;
        }

        public byte[] GetBytes()
        {
            return q();
        }

        public byte[] ToByteArray()
        {
            return q();
        }

        /// <summary>intValue</summary>
        public int s()
        {
            return (int)(uint)(value & uint.MaxValue);
        }

        /// <summary>bitLength</summary>
        public int k()
        {
            int bits = 0;
            for (System.Numerics.BigInteger v = System.Numerics.BigInteger.Abs(value); v > 0; v >>= 1)
            {
                bits++;
            }
            return bits;
        }

        /// <summary>toString in radix 10 or 16</summary>
        public string k(int radix)
        {
            if (radix != 16)
            {
                return value.ToString();
            }
            string hex = System.Numerics.BigInteger.Abs(value).ToString("x").TrimStart('0');
            return (value.Sign < 0 ? "-" : "") + (hex.Length == 0 ? "0" : hex);
        }
    }
}

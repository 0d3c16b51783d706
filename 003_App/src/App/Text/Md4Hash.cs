/*
 * Computes a 128-bit MD4 digest as a HashAlgorithm. HashCore gathers input into a 64-byte buffer
 * and calls ProcessBlock each time the buffer is full. HashFinal pads the last block, appends the
 * message length, and writes the four state words out as the result. Initialize must run before
 * hashing, because the state words start at zero and HashFinal clears them again.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Security.Cryptography;

namespace App.Text;

internal sealed class Md4Hash : HashAlgorithm
{
	/// <summary>
	/// Offsets for round 3; with words i, i+8, i+4 and i+12 this visits
	/// 0,8,4,12,2,10,6,14,1,9,5,13,3,11,7,15.
	/// </summary>
	private static readonly int[] Round3Order = new int[4] { 0, 2, 1, 3 };

	/// <summary>
	/// Chaining values that carry from block to block; ProcessBlock adds its result into them.
	/// </summary>
	private uint[] state = new uint[4];

	/// <summary>
	/// Holds a partial block; bufferLength counts its filled bytes.
	/// </summary>
	private byte[] buffer = new byte[64];

	private uint[] block = new uint[16];

	private int bufferLength = 0;

	/// <summary>
	/// Total input length in bytes; HashFinal turns it into bits.
	/// </summary>
	private long byteCount = 0L;

	public Md4Hash()
	{
		HashSizeValue = 128;
		HashHelperBase.J(this, 717, 652);
	}

	public override void Initialize()
	{
		bufferLength = 0;
		byteCount = 0L;
		state[0] = 1732584193u;
		state[1] = 4023233417u;
		state[2] = 2562383102u;
		state[3] = 271733878u;
	}

	protected override void HashCore(byte[] array, int offset, int count)
	{
		while (count > 0)
		{
			// Each copy must fit in the buffer's free space, so bufferLength reaches exactly 64
			// and ProcessBlock resets it to zero.
			int length = CSystemTime.SmallerOf(count, 64 - bufferLength, 205, 217);
			NetworkHelpers.CopyArray(array, offset, buffer, bufferLength, length, 963, 928);
			count -= length;
			offset += length;
			byteCount += length;
			bufferLength += length;
			if (bufferLength == 64)
			{
				ProcessBlock();
			}
		}
	}

	protected override byte[] HashFinal()
	{
		buffer[bufferLength++] = 128;
		// A 55-byte message ends the marker at 56 and needs one block; a 56-byte message reaches
		// 57, so one more zero-filled block follows.
		if (bufferLength > 56)
		{
			while (bufferLength < 64)
			{
				buffer[bufferLength++] = 0;
			}
			ProcessBlock();
		}
		while (bufferLength < 56)
		{
			buffer[bufferLength++] = 0;
		}
		byteCount *= 8L;
		// Runs twice, writing the low and then the high 32 bits of the bit count, little-endian.
		while (bufferLength < 64)
		{
			buffer[bufferLength++] = (byte)(byteCount & 0xFF);
			buffer[bufferLength++] = (byte)(byteCount >> 8);
			buffer[bufferLength++] = (byte)(byteCount >> 16);
			buffer[bufferLength++] = (byte)(byteCount >> 24);
			byteCount >>= 32;
		}
		ProcessBlock();
		HashValue = new byte[16];
		int index = 0;
		for (int i = 0; i < 4; i++)
		{
			HashValue[index++] = (byte)(state[i] & 0xFF);
			HashValue[index++] = (byte)(state[i] >> 8);
			HashValue[index++] = (byte)(state[i] >> 16);
			HashValue[index++] = (byte)(state[i] >> 24);
			state[i] = 0u;
		}
		return HashValue;
	}

	private void ProcessBlock()
	{
		uint a = state[0];
		uint b = state[1];
		uint c = state[2];
		uint d = state[3];
		for (int i = 0, k = 0; i < 16; i++, k += 4)
		{
			// Reads the block as sixteen little-endian words.
			block[i] = (uint)(buffer[k] | (buffer[k + 1] << 8) | (buffer[k + 2] << 16) | (buffer[k + 3] << 24));
		}
		for (int i = 0; i < 16; i += 4)
		{
			a = Round1(a, b, c, d, block[i], 3);
			d = Round1(d, a, b, c, block[i + 1], 7);
			c = Round1(c, d, a, b, block[i + 2], 11);
			b = Round1(b, c, d, a, block[i + 3], 19);
		}
		// Round 2 takes words by column: 0,4,8,12, then 1,5,9,13, and so on.
		for (int i = 0; i < 4; i++)
		{
			a = Round2(a, b, c, d, block[i], 3);
			d = Round2(d, a, b, c, block[i + 4], 5);
			c = Round2(c, d, a, b, block[i + 8], 9);
			b = Round2(b, c, d, a, block[i + 12], 13);
		}
		foreach (int i in Round3Order)
		{
			a = Round3(a, b, c, d, block[i], 3);
			d = Round3(d, a, b, c, block[i + 8], 9);
			c = Round3(c, d, a, b, block[i + 4], 11);
			b = Round3(b, c, d, a, block[i + 12], 15);
		}
		state[0] += a;
		state[1] += b;
		state[2] += c;
		state[3] += d;
		bufferLength = 0;
	}

	private static uint Rotate(uint value, int shift)
	{
		// Every shift used here is between 3 and 19, so neither shift reaches 32.
		return (value << shift) | (value >> (32 - shift));
	}

	private static uint Round1(uint a, uint b, uint c, uint d, uint word, int shift)
	{
		return Rotate(a + ((b & c) | (~b & d)) + word, shift);
	}

	private static uint Round2(uint a, uint b, uint c, uint d, uint word, int shift)
	{
		return Rotate(a + ((b & c) | (b & d) | (c & d)) + word + 1518500249u, shift);
	}

	private static uint Round3(uint a, uint b, uint c, uint d, uint word, int shift)
	{
		return Rotate(a + (b ^ c ^ d) + word + 1859775393u, shift);
	}

	internal static string CutText(string text, int start, int length, int check1, int check2)
	{
		return text.Substring(start, length);
	}

	internal static int GetBlockSize(SymmetricAlgorithm algorithm, int check1, int check2)
	{
		return algorithm.BlockSize;
	}

	internal static int IndexOfText(string text, string value, int start, int check1, int check2)
	{
		return text.IndexOf(value, start);
	}
}

using System;
using System.Security.Cryptography;

namespace PowerShellServer.core
{
	internal class Sha256Hash : HashAlgorithm
	{
		public Sha256Hash()
		{
			base.HashSizeValue = 256;
			try
			{
				this.Initialize();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Resets the counts and the chaining state. The buffer bytes need no clearing because
		/// bufferLength returns to zero.
		/// </summary>
		public override void Initialize()
		{
			this.bitCountLow = 0U;
			this.bitCountHigh = 0U;
			this.bufferLength = 0;
			this.state[0] = 1779033703U;
			this.state[1] = 3144134277U;
			this.state[2] = 1013904242U;
			this.state[3] = 2773480762U;
			this.state[4] = 1359893119U;
			this.state[5] = 2600822924U;
			this.state[6] = 528734635U;
			this.state[7] = 1541459225U;
			this.finalized = false;
			this.lengthOverflow = false;
		}

		/// <summary>
		/// Callers pass only 2 to 25, so neither shift reaches 32.
		/// </summary>
		private uint RotateRight(uint value, int bits)
		{
			return value >> bits | value << 32 - bits;
		}

		protected override byte[] HashFinal()
		{
			if (!this.finalized)
			{
				// Padding writes the bit count into the final block, so it must run before the
				// counts are cleared.
				this.PadAndFinish();
				int num = 0;
				while (num < this.buffer.Length)
				{
					this.buffer[num] = 0;
					num++;
				}
				this.bitCountLow = 0U;
				this.bitCountHigh = 0U;
				this.finalized = true;
			}
			// Calling HashFinal again after finalizing only re-serializes the existing state.
			this.HashValue = new byte[32];
			int num2 = 0;
			while (num2 < this.HashValue.Length)
			{
				// Words are emitted big-endian: byte n comes from state[n / 4] shifted right by 24
				// - 8*(n % 4). Example: n = 5 reads state[1] >> 16.
				this.HashValue[num2] = (byte)(this.state[num2 >> 2] >> (3 - (num2 & 3) << 3));
				num2++;
			}
			return this.HashValue;
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			while (count > 0 && !this.lengthOverflow)
			{
				count--;
				this.buffer[this.bufferLength++] = data[offset++];
				// The bit length is a 64-bit count split across two words, and a wrap of the low
				// word carries into the high one. Once the high word also wraps, lengthOverflow
				// ends the loop and the remaining bytes are not absorbed.
				this.bitCountLow += 8U;
				if (this.bitCountLow == 0U)
				{
					this.bitCountHigh += 1U;
					if (this.bitCountHigh == 0U)
					{
						this.lengthOverflow = true;
					}
				}
				if (this.bufferLength == 64)
				{
					this.ProcessBuffer();
				}
			}
		}

		private void ProcessBuffer()
		{
			uint[] array = new uint[64];
			for (int i = 0; i < 16; i++)
			{
				// Block bytes are loaded big-endian, four per word, into the first 16 schedule
				// entries. Entries 16 to 63 are derived from earlier ones.
				array[i] = ((uint)this.buffer[i * 4] << 24 & 4278190080U);
				array[i] |= ((uint)this.buffer[i * 4 + 1] << 16 & 16711680U);
				array[i] |= ((uint)this.buffer[i * 4 + 2] << 8 & 65280U);
				array[i] |= (uint)(this.buffer[i * 4 + 3] & byte.MaxValue);
			}
			for (int i = 16; i < 64; i++)
			{
				uint num = this.RotateRight(array[i - 15], 7) ^ this.RotateRight(array[i - 15], 18) ^ array[i - 15] >> 3;
				uint num2 = this.RotateRight(array[i - 2], 17) ^ this.RotateRight(array[i - 2], 19) ^ array[i - 2] >> 10;
				array[i] = array[i - 16] + num + array[i - 7] + num2;
			}
			uint num3 = this.state[0];
			uint num4 = this.state[1];
			uint num5 = this.state[2];
			uint num6 = this.state[3];
			uint num7 = this.state[4];
			uint num8 = this.state[5];
			uint num9 = this.state[6];
			uint num10 = this.state[7];
			for (int i = 0; i < 64; i++)
			{
				uint num = this.RotateRight(num3, 2) ^ this.RotateRight(num3, 13) ^ this.RotateRight(num3, 22);
				uint num11 = (num3 & num4) ^ (num3 & num5) ^ (num4 & num5);
				uint num12 = num + num11;
				uint num2 = this.RotateRight(num7, 6) ^ this.RotateRight(num7, 11) ^ this.RotateRight(num7, 25);
				uint num13 = (num7 & num8) ^ (~num7 & num9);
				uint num14 = num10 + num2 + num13 + Sha256Hash.RoundConstants[i] + array[i];
				num10 = num9;
				num9 = num8;
				num8 = num7;
				num7 = num6 + num14;
				num6 = num5;
				num5 = num4;
				num4 = num3;
				num3 = num14 + num12;
			}
			this.state[0] += num3;
			this.state[1] += num4;
			this.state[2] += num5;
			this.state[3] += num6;
			this.state[4] += num7;
			this.state[5] += num8;
			this.state[6] += num9;
			this.state[7] += num10;
			// Resetting here lets HashCore and PadAndFinish fill the buffer from offset 0 again
			// after each block.
			this.bufferLength = 0;
		}

		private void PadAndFinish()
		{
			// Bytes 56 to 63 hold the length, so once more than 55 bytes are buffered, the 0x80
			// marker and the length cannot share one block. Example: with 60 bytes buffered, the
			// marker goes at 60 and bytes 61 to 63 are zeroed. That block is processed, then a
			// second block of 56 zeros plus the length follows.
			if (this.bufferLength > 55)
			{
				this.buffer[this.bufferLength++] = 128;
				while (this.bufferLength < 64)
				{
					this.buffer[this.bufferLength++] = 0;
				}
				this.ProcessBuffer();
				while (this.bufferLength < 56)
				{
					this.buffer[this.bufferLength++] = 0;
				}
			}
			else
			{
				this.buffer[this.bufferLength++] = 128;
				while (this.bufferLength < 56)
				{
					this.buffer[this.bufferLength++] = 0;
				}
			}
			// The length is stored big-endian, high word first.
			this.buffer[56] = (byte)(this.bitCountHigh >> 24);
			this.buffer[57] = (byte)(this.bitCountHigh >> 16);
			this.buffer[58] = (byte)(this.bitCountHigh >> 8);
			this.buffer[59] = (byte)this.bitCountHigh;
			this.buffer[60] = (byte)(this.bitCountLow >> 24);
			this.buffer[61] = (byte)(this.bitCountLow >> 16);
			this.buffer[62] = (byte)(this.bitCountLow >> 8);
			this.buffer[63] = (byte)this.bitCountLow;
			this.ProcessBuffer();
		}

		private const int StateWordCount = 8;

		private const int BlockSize = 64;

		private uint[] state = new uint[8];

		private int bufferLength = 0;

		private byte[] buffer = new byte[64];

		private uint bitCountHigh = 0U;

		private uint bitCountLow = 0U;

		private bool finalized = false;

		private bool lengthOverflow = false;

		public static uint[] RoundConstants = new uint[]
		{
			1116352408U,
			1899447441U,
			3049323471U,
			3921009573U,
			961987163U,
			1508970993U,
			2453635748U,
			2870763221U,
			3624381080U,
			310598401U,
			607225278U,
			1426881987U,
			1925078388U,
			2162078206U,
			2614888103U,
			3248222580U,
			3835390401U,
			4022224774U,
			264347078U,
			604807628U,
			770255983U,
			1249150122U,
			1555081692U,
			1996064986U,
			2554220882U,
			2821834349U,
			2952996808U,
			3210313671U,
			3336571891U,
			3584528711U,
			113926993U,
			338241895U,
			666307205U,
			773529912U,
			1294757372U,
			1396182291U,
			1695183700U,
			1986661051U,
			2177026350U,
			2456956037U,
			2730485921U,
			2820302411U,
			3259730800U,
			3345764771U,
			3516065817U,
			3600352804U,
			4094571909U,
			275423344U,
			430227734U,
			506948616U,
			659060556U,
			883997877U,
			958139571U,
			1322822218U,
			1537002063U,
			1747873779U,
			1955562222U,
			2024104815U,
			2227730452U,
			2361852424U,
			2428436474U,
			2756734187U,
			3204031479U,
			3329325298U
		};
	}
}

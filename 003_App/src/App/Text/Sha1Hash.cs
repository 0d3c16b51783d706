/*
 * Implements SHA-1 and SHA-256 as HashAlgorithm subclasses, plus a block cipher algorithm taking
 * 16- or 24-byte keys and its encryptor. Both hashes work the same way: HashCore copies input byte
 * by byte into a 64-byte buffer while counting message bits in two uint halves, ProcessBlock
 * compresses each full buffer into the chaining state, and HashFinal pads the tail through
 * PadMessage and writes the state out big-endian as the digest. Initialize loads the starting
 * chaining values; the constructors set none themselves. TripleDesCipher checks and prepares keys
 * through its base class and hands them, with mode and padding, to separate encrypt and decrypt
 * transforms.
 */
using System;
using System.Security.Cryptography;

namespace App.Text {
	sealed partial class Sha1Hash : HashAlgorithm {

        /// <summary>
        /// Indexed 0 to 3 by ProcessBlock, one entry per 20-round stage, so it must hold at least
        /// four values before any block is compressed.
        /// </summary>
        private static uint[] RoundConstants;
        /// <summary>
        /// Chaining words; only entries 0 to 4 are read or written by the hashing code.
        /// </summary>
        private uint[] state;
        private int bufferLength;
        private byte[] buffer;
        /// <summary>
        /// Together with bitCountLow this forms a 64-bit count of message bits, high half here;
        /// PadMessage writes both halves into the last eight bytes of the final block.
        /// </summary>
        private uint bitCountHigh;
        private uint bitCountLow;
        private bool finalized;
		private bool lengthOverflow;
		/// <summary>
		/// Message schedule kept as a field and overwritten by each ProcessBlock call, so no
		/// per-block allocation is made.
		/// </summary>
		private uint[] schedule;

		public Sha1Hash()
		{
            this.state = new uint[20];
            this.bufferLength = 0;
            this.buffer = new byte[64];
            this.bitCountHigh = 0U;
            this.bitCountLow = 0U;
            this.finalized = false;
            this.lengthOverflow = false;
            this.schedule = new uint[80];
            base.HashSizeValue = 160;
			// Any exception thrown by this call is discarded, so construction always completes.
			try	{
                HashHelperBase.J(this, 717, 652);
            }
            catch (Exception)
            {
            }
        }

		public override void Initialize()
		{
			this.bitCountLow = 0U;
			this.bitCountHigh = 0U;
			this.bufferLength = 0;
			this.state[0] = 1732584193U;
            this.state[1] = 4023233417U;
            this.state[2] = 2562383102U;
            this.state[3] = 271733878U;
            this.state[4] = 3285377520U;
            this.finalized = false;
			this.lengthOverflow = false;
		}

		protected override byte[] HashFinal()
		{
			// On a repeated call the padding is skipped and the digest is rebuilt from the
			// unchanged state, giving the same bytes again.
			if (!this.finalized)
			{
				this.PadMessage();
				// Once padded, the buffered tail and the bit count are cleared so no message data
				// stays in the object.
				for (int i = 0; i < 64; i++)
				{
					this.buffer[i] = 0;
				}
				this.bitCountLow = 0U;
				this.bitCountHigh = 0U;
				this.finalized = true;
			}
			this.HashValue = new byte[20];
            for (int i = 0; i < this.HashValue.Length; i++)
            {
                // Writes each word most significant byte first: for i = 5, i >> 2 = 1 and i & 3 =
                // 1, so the shift is 16 and the byte is the second-highest of state[1].
                this.HashValue[i] = (byte)(this.state[i >> 2] >> 8 * (3 - (i & 3)));
            }
            return this.HashValue;
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				throw new ArgumentNullException(StringDecryptor.DecryptString2(2062723215));
			}
			// Bytes are taken one at a time; once the bit count has overflowed, the rest of the
			// input is silently ignored.
			while (count > 0 && !this.lengthOverflow)
			{
				this.buffer[this.bufferLength++] = data[offset++];
				// Each byte adds 8 bits; bitCountLow wraps to 0 after 2^29 bytes and carries into
				// bitCountHigh, and lengthOverflow is set only when the high half wraps too, at
				// 2^61 bytes.
				this.bitCountLow += 8U;
				if (this.bitCountLow == 0U)
				{
					this.bitCountHigh += 1U;
					if (this.bitCountHigh == 0U)
					{
						this.lengthOverflow = true;
					}
				}
				// Compressing as soon as the buffer fills keeps bufferLength below 64 between
				// calls, because ProcessBlock resets it to 0.
				if (this.bufferLength == 64)
				{
					this.ProcessBlock();
				}
				count--;
			}
		}

		private void ProcessBlock()
		{
			for (int i = 0; i < 16; i++)
			{
				// Packs four buffer bytes big-endian into one word; bytes 01 02 03 04 give
				// 0x01020304.
				this.schedule[i] = ((uint)this.buffer[i * 4] << 24 & 4278190080U);
				this.schedule[i] |= ((uint)this.buffer[i * 4 + 1] << 16 & 16711680U);
				this.schedule[i] |= ((uint)this.buffer[i * 4 + 2] << 8 & 65280U);
				this.schedule[i] |= ((uint)this.buffer[i * 4 + 3] & 255U);
			}
			for (int i = 16; i < 80; i++)
			{
				uint num = this.schedule[i - 3] ^ this.schedule[i - 8] ^ this.schedule[i - 14] ^ this.schedule[i - 16];
				// Expands the 16 input words to 80 by XORing four earlier words and rotating the
				// result left by one bit.
				this.schedule[i] = (num << 1 | num >> 31);
			}
			uint value = this.state[0];
			uint value2 = this.state[1];
			uint value3 = this.state[2];
			uint value4 = this.state[3];
			uint value5 = this.state[4];
			for (int i = 0; i < 20; i++)
			{
				// Each round rotates the first working word left by 5 and the second left by 30,
				// shifting the five words down one place; the mixing function and the
				// RoundConstants entry change every 20 rounds.
				uint num2 = (value << 5 | value >> 27) + (value2 & value3 | ~value2 & value4) + value5 + this.schedule[i] + Sha1Hash.RoundConstants[0];
				value5 = value4;
				value4 = value3;
				value3 = (value2 << 30 | value2 >> 2);
				value2 = value;
				value = num2;
			}
			for (int i = 20; i < 40; i++)
			{
				uint num3 = (value << 5 | value >> 27) + (value2 ^ value3 ^ value4) + value5 + this.schedule[i] + Sha1Hash.RoundConstants[1];
				value5 = value4;
				value4 = value3;
				value3 = (value2 << 30 | value2 >> 2);
				value2 = value;
				value = num3;
			}
			for (int i = 40; i < 60; i++)
			{
				uint num4 = (value << 5 | value >> 27) + (value2 & value3 | value2 & value4 | value3 & value4) + value5 + this.schedule[i] + Sha1Hash.RoundConstants[2];
				value5 = value4;
				value4 = value3;
				value3 = (value2 << 30 | value2 >> 2);
				value2 = value;
				value = num4;
			}
			for (int i = 60; i < 80; i++)
			{
				uint num5 = (value << 5 | value >> 27) + (value2 ^ value3 ^ value4) + value5 + this.schedule[i] + Sha1Hash.RoundConstants[3];
				value5 = value4;
				value4 = value3;
				value3 = (value2 << 30 | value2 >> 2);
				value2 = value;
				value = num5;
			}
			// Adds the working words back into the chaining state, so each block builds on the
			// previous result.
			this.state[0] += value;
			this.state[1] += value2;
			this.state[2] += value3;
			this.state[3] += value4;
			this.state[4] += value5;
			this.bufferLength = 0;
		}

		private void PadMessage()
		{
			// The 0x80 marker byte plus the 8-byte length need at least nine free bytes; with 56
			// or more bytes buffered they do not fit, so the marker and zeros fill this block and
			// the length goes into a second block.
			if (this.bufferLength > 55)
			{
				this.buffer[this.bufferLength++] = 128;
				while (this.bufferLength < 64)
				{
					this.buffer[this.bufferLength++] = 0;
				}
				this.ProcessBlock();
				// ProcessBlock has reset bufferLength to 0, so this zero-fills bytes 0 to 55 of
				// the extra block.
				while (this.bufferLength < 56)
				{
					this.buffer[this.bufferLength++] = 0;
				}
			}
			else
			{
				// With 55 bytes buffered, the marker lands at index 55 and the length starts
				// straight after at 56.
				this.buffer[this.bufferLength++] = 128;
				while (this.bufferLength < 56)
				{
					this.buffer[this.bufferLength++] = 0;
				}
			}
			// Writes the 64-bit bit count big-endian into bytes 56 to 63, high half first.
			this.buffer[56] = (byte)(this.bitCountHigh >> 24);
			this.buffer[57] = (byte)(this.bitCountHigh >> 16);
			this.buffer[58] = (byte)(this.bitCountHigh >> 8);
			this.buffer[59] = (byte)this.bitCountHigh;
			this.buffer[60] = (byte)(this.bitCountLow >> 24);
			this.buffer[61] = (byte)(this.bitCountLow >> 16);
			this.buffer[62] = (byte)(this.bitCountLow >> 8);
            this.buffer[63] = (byte)this.bitCountLow;
            this.ProcessBlock();
        }
    }

    sealed class Sha256Hash : HashAlgorithm
    {
        /// <summary>
        /// Shares the round constant table held by another class; ProcessBlock reads entries 0 to
        /// 63, so it must hold at least 64 values.
        /// </summary>
        public static uint[] RoundConstants = PowerShellServer.core.Sha256Hash.RoundConstants;
        private uint[] state;
        private int bufferLength;
        private byte[] buffer;
        private uint bitCountHigh;
        private uint bitCountLow;
        private bool finalized;
        private bool lengthOverflow;

        public Sha256Hash()
        {
            this.state = new uint[8];
            this.bufferLength = 0;
            this.buffer = new byte[64];
            this.bitCountHigh = 0U;
            this.bitCountLow = 0U;
            this.finalized = false;
            this.lengthOverflow = false;
            base.HashSizeValue = 256;
            try
            {
                HashHelperBase.J(this, 717, 652);
            }
            catch (Exception)
            {
            }
        }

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
        /// Rotation right within 32 bits; RotateRight(0x00000001, 2) gives 0x40000000. Every call
        /// here passes a count between 2 and 25.
        /// </summary>
        private uint RotateRight(uint value, int bits)
        {
            return value >> bits | value << 32 - bits;
        }

        protected override byte[] HashFinal()
        {
            if (!this.finalized)
            {
                this.PadMessage();
                // Clears the whole 64-byte buffer and the bit count once padding has been
                // compressed; later calls reuse the stored state.
                for (int i = 0; i < this.buffer.Length; i++)
                {
                    this.buffer[i] = 0;
                }
                this.bitCountLow = 0U;
                this.bitCountHigh = 0U;
                this.finalized = true;
            }
            this.HashValue = new byte[32];
            for (int i = 0; i < this.HashValue.Length; i++)
            {
                // Same big-endian layout as SHA-1 across eight words: (3 - (i & 3)) << 3 gives
                // shifts 24, 16, 8, 0 for each group of four bytes.
                this.HashValue[i] = (byte)(this.state[i >> 2] >> ((3 - (i & 3) << 3)));
            }
            return this.HashValue;
        }

        protected override void HashCore(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException(StringDecryptor.DecodeString4(748154554));
            }
            while (count > 0 && !this.lengthOverflow)
            {
                this.buffer[this.bufferLength++] = data[offset++];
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
                    this.ProcessBlock();
                }
                count--;
            }
        }

        private void ProcessBlock()
        {
            // A fresh 64-word schedule is allocated for every block, unlike the SHA-1 class, which
            // reuses a field.
            uint[] array = new uint[64];
            for (int i = 0; i < 16; i++)
            {
                array[i] = ((uint)this.buffer[i * 4] << 24 & 4278190080U);
                array[i] |= ((uint)this.buffer[i * 4 + 1] << 16 & 16711680U);
                array[i] |= ((uint)this.buffer[i * 4 + 2] << 8 & 65280U);
                array[i] |= ((uint)this.buffer[i * 4 + 3] & 255U);
            }
            for (int i = 16; i < 64; i++)
            {
                // Each new word combines two rotation-and-shift mixes of words i-2 and i-15 with
                // words i-7 and i-16, all added modulo 2^32.
                array[i] = (this.RotateRight(array[i - 2], 17) ^ this.RotateRight(array[i - 2], 19) ^ array[i - 2] >> 10) + array[i - 7] + (this.RotateRight(array[i - 15], 7) ^ this.RotateRight(array[i - 15], 18) ^ array[i - 15] >> 3) + array[i - 16];
            }
            uint value = this.state[0];
            uint value2 = this.state[1];
            uint value3 = this.state[2];
            uint value4 = this.state[3];
            uint value5 = this.state[4];
            uint value6 = this.state[5];
            uint value7 = this.state[6];
            uint value8 = this.state[7];
            for (int i = 0; i < 64; i++)
            {
                uint num = this.RotateRight(value, 2) ^ this.RotateRight(value, 13) ^ this.RotateRight(value, 22);
                uint value9 = value & value2 ^ value & value3 ^ value2 & value3;
                uint num2 = num + value9;
                uint num3 = this.RotateRight(value5, 6) ^ this.RotateRight(value5, 11) ^ this.RotateRight(value5, 25);
                uint value10 = value5 & value6 ^ ~value5 & value7;
                // The new fifth working word is the old fourth plus this value, and the new first
                // word is this value plus the majority-and-rotation term, so all eight words shift
                // by one place each round.
                uint num4 = value8 + num3 + value10 + Sha256Hash.RoundConstants[i] + array[i];
                value8 = value7;
                value7 = value6;
                value6 = value5;
                value5 = value4 + num4;
                value4 = value3;
                value3 = value2;
                value2 = value;
                value = num4 + num2;
            }
            this.state[0] += value;
            this.state[1] += value2;
            this.state[2] += value3;
            this.state[3] += value4;
            this.state[4] += value5;
            this.state[5] += value6;
            this.state[6] += value7;
            this.state[7] += value8;
            this.bufferLength = 0;
        }

        private void PadMessage()
        {
            // Same padding rule as the SHA-1 class: 56 or more buffered bytes leave no room for
            // the length, so one extra block is compressed first.
            if (this.bufferLength > 55)
            {
                this.buffer[this.bufferLength++] = 128;
                while (this.bufferLength < 64)
                {
                    this.buffer[this.bufferLength++] = 0;
                }
                this.ProcessBlock();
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
            this.buffer[56] = (byte)(this.bitCountHigh >> 24);
            this.buffer[57] = (byte)(this.bitCountHigh >> 16);
            this.buffer[58] = (byte)(this.bitCountHigh >> 8);
            this.buffer[59] = (byte)this.bitCountHigh;
            this.buffer[60] = (byte)(this.bitCountLow >> 24);
            this.buffer[61] = (byte)(this.bitCountLow >> 16);
            this.buffer[62] = (byte)(this.bitCountLow >> 8);
            this.buffer[63] = (byte)this.bitCountLow;
            this.ProcessBlock();
        }
    }

    internal class TripleDesCipher : DesAlgorithm
    {

        public TripleDesCipher()
        {
            // Allows keys of 128 or 192 bits only, in 64-bit steps, with 128 bits as the default.
            this.LegalKeySizesValue = new KeySizes[]
            {

				new KeySizes(128, 192, 64)

			};
            base.KeySizeValue = 128;
        }

        /// <summary>
        /// Decryption and encryption are built by two different transform classes, each given the
        /// key and IV supplied here along with the current mode and padding.
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            return new XteaCryptoTransform(key, iv, base.ModeValue, base.PaddingValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new TripleDesEncryptor(key, iv, base.ModeValue, base.PaddingValue);
        }

        public override void SetKey(byte[] key)
        {
            base.SetKey(key);
            // Applies the base class routine to each 8-byte part of the key, the third part only
            // when a 24-byte key is given.
            DesAlgorithm.Q(KeyValue, 0);
            DesAlgorithm.Q(KeyValue, 8);
            if (KeyValue.Length == 24)
            {
                DesAlgorithm.Q(KeyValue, 16);
            }
        }
    }

    internal sealed class TripleDesEncryptor : EncryptorBase
    {
        private uint[] keySchedule1 = new uint[32];
        private uint[] keySchedule2 = new uint[32];
        private uint[] keySchedule3 = new uint[32];

        internal TripleDesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {

            // Fills one 32-word schedule from each 8-byte part of the key, starting at offsets 0
            // and 8.
            DesKeyLoader.Q(key, 0, this.keySchedule1);
            DesKeyLoader.Q(key, 8, this.keySchedule2);
            if (key.Length == 24)
            {
                this.keySchedule3 = new uint[32];
                DesKeyLoader.Q(key, 16, this.keySchedule3);
            }
            else
            {
                // With a 16-byte key the third schedule is the same array as the first, so the
                // first key part is used twice.
                this.keySchedule3 = this.keySchedule1;
            }
            this.Reusable = true;
            this.MultiBlock = true;
        }

        protected override void EncryptBuffer()
        {
            // All three schedules are passed in order, on the bytes held in the base class's block
            // buffer.
            XteaBlockCodec.EncryptBlocks(this.BlockBuffer, this.keySchedule1, this.keySchedule2, this.keySchedule3);
        }
    }
}

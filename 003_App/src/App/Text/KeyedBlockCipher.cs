/*
 * Encrypts and decrypts 8-byte blocks in place. Each block is read as four little-endian 16-bit
 * words and mixed with a 64-word schedule that ExpandKey builds from the key bytes through the
 * static substitution table. EncryptBlock runs 5 forward mixing chains, a key-addition round, 6
 * chains, another round, then 5 chains. DecryptBlock runs the backward counterparts in the
 * opposite order, walking the schedule down from index 63. Both static arrays are read by
 * ExpandKey and the mixing steps, so they must be filled before either is called.
 */
namespace App.Text
{
	internal sealed class KeyedBlockCipher : BlockCipherBase
	{
		/// <summary>
		/// Indexed by byte values up to 255 in ExpandKey, so it needs at least 256 entries.
		/// </summary>
		private static byte[] substitutionTable;

		/// <summary>
		/// Indexed by word position 0 to 3. The rotation helpers reduce each entry to 0 to 15.
		/// </summary>
		private static byte[] rotationCounts;

		/// <summary>
		/// Little-endian, so bytes 0x34, 0x12 give 0x1234.
		/// </summary>
		private static int ReadWord( byte[] buffer, int offset)
		{
			int word = (buffer[offset + 1] << 8 & 65280) | (buffer[offset] & 255);
			return word;
		}

		/// <summary>
		/// Low byte goes first, which inverts ReadWord. The byte casts drop any bits above 16.
		/// </summary>
		private static void WriteWord( int word,  byte[] buffer,  int offset)
		{
			buffer[offset] = (byte) word;
			buffer[offset + 1] = (byte) (word >> 8);
		}

		internal static int[] ExpandKey( byte[] key)
		{
			int[] expanded = new int[128];

			int keyLength = key.Length;

			int keyBits = keyLength * 8;

			int index = 0;
			while (index < keyLength && index < expanded.Length)
			{
				expanded[index] = key[index] & 255;
				index++;
			}

			// keyBits is always a multiple of 8, so this equals keyLength; for example a 16-byte
			// key gives 128 bits and then 16.
			int effectiveBytes = (keyBits + 7) / 8;

			int mask = 255 % (int) HashFactory.r(2d, 8 + keyBits - 8 * effectiveBytes, 709, 701);

			// Forward extension: with a 5-byte key, expanded[5] = table[(expanded[4] +
			// expanded[0]) % 256].
			index = keyLength;
			while (index < expanded.Length)
			{
				expanded[index] = substitutionTable[(expanded[index - 1] + expanded[index - keyLength]) % 256] & 255;
				index++;
			}

			// The byte at 128 - effectiveBytes is masked and substituted before the backward pass
			// reads it.
			expanded[128 - effectiveBytes] = substitutionTable[expanded[128 - effectiveBytes] & mask] & 255;

			// Each byte comes from the next byte and the byte effectiveBytes ahead, so values at
			// the high end flow down to index 0.
			index = 127 - effectiveBytes;
			while (index >= 0)
			{
				expanded[index] = substitutionTable[expanded[index + 1] ^ expanded[index + effectiveBytes]] & 255;
				index--;
			}

			// 128 bytes pack into 64 words; bytes 2 and 3 become word 1.
			int[] schedule = new int[expanded.Length / 2];
			index = 0;
			while (index < schedule.Length)
			{
				schedule[index] = (expanded[index * 2 + 1] << 8 & 65280) | (expanded[index * 2] & 255);
				index++;
			}

			return schedule;
		}

		/// <summary>
		/// Example: 0x8001 rotated by 1 gives 0x0003. A count of 16 masks to 0 and returns the
		/// value unchanged.
		/// </summary>
		internal static int RotateLeftWord( int value, byte count)
		{
			if ((count = (byte) (count & 15)) == 0)
			{
				return value;
			}

			return (value << count | value >> (16 - count)) & 65535;
		}

		internal static int RotateRightWord( int value, byte count)
		{
			if ((count = (byte) (count & 15)) == 0)
			{
				return value;
			}

			return (value >> count | value << (16 - count)) & 65535;
		}

		/// <summary>
		/// Maps -1, -2, -3 to 3, 2, 1 so positions wrap around the four words.
		/// </summary>
		internal static int WrapIndex( int index)
		{
			if (index >= 0)
			{
				return index;
			}

			return 4 + index;
		}

		/// <summary>
		/// Where the previous word has a 1 bit, the bit is taken from the word two back, otherwise
		/// from three back. That choice and the key word are added, the result is cut to 16 bits
		/// and then rotated.
		/// </summary>
		internal static int MixWordForward( int[] words,  int position,  int[] keys,  int keyIndex)
		{
			words[position] = words[position] + keys[keyIndex] + (words[WrapIndex(position - 1)] & words[WrapIndex(position - 2)]) + (~words[WrapIndex(position - 1)] & words[WrapIndex(position - 3)]) & 65535;
			words[position] = RotateLeftWord(words[position], rotationCounts[position]);
			return keyIndex + 1;
		}

		/// <summary>
		/// Each position reads predecessors already updated in this chain, and four schedule words
		/// are used.
		/// </summary>
		internal static int ForwardMixChain( int[] words,  int[] keys,  int keyIndex)
		{
			keyIndex = MixWordForward(words, 0, keys, keyIndex);
			keyIndex = MixWordForward(words, 1, keys, keyIndex);
			keyIndex = MixWordForward(words, 2, keys, keyIndex);
			return MixWordForward(words, 3, keys, keyIndex);
		}

		/// <summary>
		/// The low 6 bits of the preceding word pick a schedule index from 0 to 63.
		/// </summary>
		internal static void AddMixKey( int[] words,  int position,  int[] keys)
		{
			words[position] = words[position] + keys[words[WrapIndex(position - 1)] & 63];
		}

		internal static void ForwardMixRounds( int[] words,  int[] keys)
		{
			AddMixKey(words, 0, keys);
			AddMixKey(words, 1, keys);
			AddMixKey(words, 2, keys);
			AddMixKey(words, 3, keys);
		}

		/// <summary>
		/// (5 + 6 + 5) chains × 4 words use schedule indices 0 to 63 exactly once.
		/// </summary>
		internal static void EncryptBlock( byte[] block,  int[] keys)
		{
			int keyIndex = 0;
			int[] words = new int[4];
			int index;

			for (index = 0; index < words.Length; index++)
			{
				words[index] = ReadWord(block, index * 2);
			}

			for (index = 0; index < 5; index++)
			{
				keyIndex = ForwardMixChain(words, keys, keyIndex);
			}

			ForwardMixRounds(words, keys);

			for (index = 0; index < 6; index++)
			{
				keyIndex = ForwardMixChain(words, keys, keyIndex);
			}

			ForwardMixRounds(words, keys);

			for (index = 0; index < 5; index++)
			{
				keyIndex = ForwardMixChain(words, keys, keyIndex);
			}

			for (index = 0; index < words.Length; index++)
			{
				WriteWord(words[index], block, index * 2);
			}
		}

		/// <summary>
		/// The rotation is undone before subtracting. The neighbours read here still hold their
		/// forward-step values because the chain runs 3 down to 0.
		/// </summary>
		internal static int MixWordBackward( int[] words,  int position,  int[] keys,  int keyIndex)
		{
			words[position] = RotateRightWord(words[position], rotationCounts[position]);
			words[position] = words[position] - keys[keyIndex] - (words[WrapIndex(position - 1)] & words[WrapIndex(position - 2)]) - (~words[WrapIndex(position - 1)] & words[WrapIndex(position - 3)]) & 65535;
			return keyIndex - 1;
		}

		internal static int BackwardMixChain( int[] words,  int[] keys,  int keyIndex)
		{
			keyIndex = MixWordBackward(words, 3, keys, keyIndex);
			keyIndex = MixWordBackward(words, 2, keys, keyIndex);
			keyIndex = MixWordBackward(words, 1, keys, keyIndex);
			return MixWordBackward(words, 0, keys, keyIndex);
		}

		internal static void SubtractMixKey( int[] words,  int position,  int[] keys)
		{
			words[position] = words[position] - keys[words[WrapIndex(position - 1)] & 63] & 65535;
		}

		/// <summary>
		/// Reverse order, so each step sees the predecessor value that ForwardMixRounds used.
		/// </summary>
		internal static void BackwardMixRounds( int[] words,  int[] keys)
		{
			SubtractMixKey(words, 3, keys);
			SubtractMixKey(words, 2, keys);
			SubtractMixKey(words, 1, keys);
			SubtractMixKey(words, 0, keys);
		}

		internal static void DecryptBlock( byte[] block,  int[] keys)
		{
			// 63 is the last schedule word that encryption uses.
			int keyIndex = 63;
			int[] words = new int[4];
			int index;

			for (index = 0; index < words.Length; index++)
			{
				words[index] = ReadWord(block, index * 2);
			}

			for (index = 0; index < 5; index++)
			{
				keyIndex = BackwardMixChain(words, keys, keyIndex);
			}

			BackwardMixRounds(words, keys);

			for (index = 0; index < 6; index++)
			{
				keyIndex = BackwardMixChain(words, keys, keyIndex);
			}

			BackwardMixRounds(words, keys);

			for (index = 0; index < 5; index++)
			{
				keyIndex = BackwardMixChain(words, keys, keyIndex) & 255;
			}

			for (index = 0; index < words.Length; index++)
			{
				WriteWord(words[index], block, index * 2);
			}
		}

		public KeyedBlockCipher()
		{
		}
	}
}

/*
 * Compresses a byte stream with LZ77-style matching: input is copied into a 65535-byte window,
 * positions are hashed by their first three bytes into chained tables, and literals or (length,
 * distance) pairs are handed to a HuffmanEncoder. Transform drives the work. It first drains
 * pending output, then slides new input into the window. Next it runs CompressBlock, which looks
 * one position ahead before committing a match, and CompressRemaining, which greedily finishes the
 * tail. HashHead, HashPrev, StreamState and Mode are shared, and SlideWindow must rebase the
 * tables whenever it moves the window.
 */
namespace App.Text
{
	internal sealed class DeflateCompressor : CompressionStreamBase
	{
		public DeflateCompressor()
		{
			ChainLengths[0] = 6;
			ChainLengths[1] = 20;
			ChainLengths[2] = 45;
			ChainLengths[3] = 80;
			ChainLengths[4] = 200;
			ChainLengths[5] = 1000;
			Huffman = new HuffmanEncoder();
			Writer = new BitWriter();
			base.Status = 0;
			TotalBytes = 0L;
			// Window positions are stored as shorts and read back masked with 65535, so offsets
			// must stay below 65535.
			OutputWindow = new byte[65535];
			StreamState = 0;
			base.Mode = 0;
			HashHead = new short[HashSize];
			int i = 0;
			while (i < HashSize)
			{
				HashHead[i] = CompressionStreamBase.Sentinel;
				i++;
			}
			HashPrev = new short[65535];
			i = 0;
			while (i < 65535)
			{
				HashPrev[i] = CompressionStreamBase.Sentinel;
				i++;
			}
			Reset();
		}

		public override void Reset()
		{
			// The constructor already fills both tables, and Reset fills them again so a reused
			// compressor has no chains into old data.
			base.Reset();
			Huffman.XF();
			for (int i = 0; i < HashSize; i++)
			{
				HashHead[i] = CompressionStreamBase.Sentinel;
			}
			for (int i = 0; i < 65535; i++)
			{
				HashPrev[i] = CompressionStreamBase.Sentinel;
			}
		}

		public override int Transform(byte[] buffer, int offset, int count)
		{
			// Output left over from an earlier call is handed out before any more input is
			// compressed.
			if (!Writer.IsEmpty())
			{
				return ReadBytes(buffer, offset, count);
			}
			if (base.InputOffset < base.InputEnd)
			{
				SlideWindow();
			}
			// The lazy pass runs only when at least 257 bytes lie ahead of StreamState, and a true
			// result from CompressBlock ends the block before the window is used up.
			if (StreamState + 257 <= base.Mode && CompressBlock(true))
			{
				Huffman.N(Writer, false);
				Huffman.XF();
				return ReadBytes(buffer, offset, count);
			}
			// Status 1 and 3 code all remaining window bytes. Once StreamState reaches Mode,
			// Status 1 passes true to N, flushes Writer and becomes 2, while Status 3 becomes 0.
			if (base.Status == 1 || base.Status == 3)
			{
				CompressBlock(false);
				if (StreamState == base.Mode)
				{
					Huffman.N(Writer, base.Status == 1);
					Huffman.XF();
					if (base.Status == 1)
					{
						Writer.Flush();
					}
					base.Status = ((base.Status == 1) ? 2 : 0);
					return ReadBytes(buffer, offset, count);
				}
				Huffman.N(Writer, false);
				Huffman.XF();
				return ReadBytes(buffer, offset, count);
			}
			// Status 2 only drains what is left, and any other status produces nothing.
			if (base.Status == 2)
			{
				return ReadBytes(buffer, offset, count);
			}
			return 0;
		}

		private int ComputeHash(int Q, int J, int X)
		{
			// Mixes three bytes into 14 bits to match HashSize; for bytes 1, 2, 3 it gives 64 ^ 16
			// ^ 3 = 83.
			int num = (Q << 6 ^ J << 3 ^ X) & 16383;
			return num;
		}

		private void InsertHash(int Q, int J, int X, int a)
		{
			int num = (Q << 6 ^ J << 3 ^ X) & 16383;
			short num2 = HashHead[num];
			// Pushes position a to the front of its bucket and links it to the former head through
			// HashPrev, so chains run from newest to oldest.
			HashHead[num] = (short)a;
			HashPrev[a] = num2;
		}

		private void FindLongestMatch(int hash, int offset)
		{
			int chain = MaxChainCount;
			// Masking reads the short as 0..65535, and the loop treats 65535 as the end of a
			// chain.
			int candidate = HashHead[hash] & 65535;
			int current = StreamState + offset;
			// Candidates more than 32768 bytes back are out of distance range, and MaxChainCount
			// bounds the walk.
			while (candidate != 65535 && candidate >= current - 32768 && chain-- > 0)
			{
				// A candidate can only beat the current best if it also matches at index
				// MatchLength, so this one-byte check skips most candidates cheaply.
				if (OutputWindow[candidate + MatchLength] == OutputWindow[current + MatchLength])
				{
					int length = 0;
					// length is capped by BufferEnd, which is 258 in CompressBlock or the bytes
					// left in CompressRemaining.
					while (length < BufferEnd && OutputWindow[candidate + length] == OutputWindow[current + length])
					{
						length++;
					}
					if (length > MatchLength)
					{
						MatchLength = length;
						MatchPosition = candidate;
						if (length == BufferEnd)
						{
							break;
						}
					}
				}
				// When the budget runs out, the chain is cut at this candidate so later searches
				// stop here too.
				if (--chain == 0)
				{
					HashPrev[candidate] = CompressionStreamBase.Sentinel;
					break;
				}
				candidate = HashPrev[candidate] & 65535;
			}
		}

		private bool CompressBlock(bool keepTail)
		{
			bool flag = false;
			// Stops 259 bytes before Mode so a 258-byte match compared from the next position
			// still lies inside the filled window.
			int limit = base.Mode - 257 - 2;
			BufferEnd = 258;
			while (StreamState < limit)
			{
				int hash = ComputeHash(OutputWindow[StreamState], OutputWindow[StreamState + 1], OutputWindow[StreamState + 2]);
				MatchLength = 0;
				if (HashHead[hash] != CompressionStreamBase.Sentinel)
				{
					FindLongestMatch(hash, 0);
				}
				// A match of two bytes or fewer is not coded as a pair, so the byte goes out as a
				// literal.
				if (MatchLength <= 2)
				{
					InsertHash(OutputWindow[StreamState], OutputWindow[StreamState + 1], OutputWindow[StreamState + 2], StreamState);
					flag = Huffman.Jv(OutputWindow[StreamState++] & 0xFF);
				}
				else
				{
					// Lazy evaluation checks the match at StreamState + 1. If that match is
					// longer, the current byte is emitted as a literal and the longer match is
					// coded from the next position.
					int previousLength = MatchLength;
					hash = ComputeHash(OutputWindow[StreamState + 1], OutputWindow[StreamState + 2], OutputWindow[StreamState + 3]);
					if (HashHead[hash] != CompressionStreamBase.Sentinel)
					{
						FindLongestMatch(hash, 1);
						if (previousLength < MatchLength)
						{
							InsertHash(OutputWindow[StreamState], OutputWindow[StreamState + 1], OutputWindow[StreamState + 2], StreamState);
							flag = Huffman.Jv(OutputWindow[StreamState++] & 0xFF);
							if (flag)
							{
								return true;
							}
						}
					}
					InsertHash(OutputWindow[StreamState], OutputWindow[StreamState + 1], OutputWindow[StreamState + 2], StreamState);
					// Distance counts back from the match start; StreamState 500 and MatchPosition
					// 420 give distance 80.
					flag = Huffman.I(MatchLength, StreamState - MatchPosition);
					int matchEnd = StreamState + MatchLength;
					StreamState++;
					if (flag)
					{
						// Jumps to the match end without hashing the covered positions, because
						// the block is ending here.
						StreamState = matchEnd;
						return true;
					}
					// Each position covered by the match is still hashed so later searches can
					// find it.
					while (StreamState < matchEnd)
					{
						InsertHash(OutputWindow[StreamState], OutputWindow[StreamState + 1], OutputWindow[StreamState + 2], StreamState);
						StreamState++;
					}
				}
				if (flag)
				{
					return true;
				}
			}
			// With keepTail false, the rest of the window, including the last 259 bytes, is coded
			// now.
			if (!keepTail)
			{
				CompressRemaining();
				return true;
			}
			return false;
		}

		private void CompressRemaining()
		{
			bool flag = true;
			// Hashing needs three bytes, so the last two positions are left for the literal loop
			// below.
			while (StreamState < base.Mode - 2)
			{
				int hash = ComputeHash(OutputWindow[StreamState], OutputWindow[StreamState + 1], OutputWindow[StreamState + 2]);
				MatchLength = 0;
				if (HashHead[hash] != CompressionStreamBase.Sentinel)
				{
					// Clips matches to the bytes left: with 100 bytes before Mode, BufferEnd
					// becomes 100. CompressBlock sets it back to 258 on its next run.
					BufferEnd = ((base.Mode - StreamState < 258) ? (base.Mode - StreamState) : 258);
					FindLongestMatch(hash, 0);
				}
				InsertHash(OutputWindow[StreamState], OutputWindow[StreamState + 1], OutputWindow[StreamState + 2], StreamState);
				if (MatchLength < 3)
				{
					flag = Huffman.Jv(OutputWindow[StreamState++] & 0xFF);
				}
				else
				{
					flag = Huffman.I(MatchLength, StreamState - MatchPosition);
					int matchEnd = StreamState + MatchLength;
					StreamState++;
					while (StreamState < matchEnd)
					{
						// Positions within the last two bytes are stepped over without being
						// hashed.
						if (StreamState < base.Mode - 2)
						{
							InsertHash(OutputWindow[StreamState], OutputWindow[StreamState + 1], OutputWindow[StreamState + 2], StreamState);
						}
						StreamState++;
					}
				}
				if (flag)
				{
					return;
				}
			}
			while (StreamState < base.Mode)
			{
				flag = Huffman.Jv(OutputWindow[StreamState++] & 0xFF);
				if (flag)
				{
					return;
				}
			}
		}

		private void SlideWindow()
		{
			// When new input would fill the window, the data is shifted so StreamState lands at
			// 32768, keeping 32 KiB of history; a StreamState of 40000 moves everything down by
			// 7232.
			if (base.Mode + base.InputEnd - base.InputOffset >= 65535)
			{
				int num = StreamState - 32768;
				ArrayCopier.d(OutputWindow, num, OutputWindow, 0, base.Mode - num);
				// The tables are rebased before StreamState changes, because ShiftHashTables walks
				// positions up to the old StreamState.
				ShiftHashTables(num);
				StreamState -= num;
				base.Mode -= num;
			}
			int num2 = nsoftware.Sys.Internal.Public.CSystemTime.SmallerOf(65535 - StreamState, base.InputEnd - base.InputOffset, 514, 534);
			// num2 bytes are copied from InputBuffer to the end of the data at Mode, and both Mode
			// and InputOffset advance by that count.
			ArrayCopier.d(InputBuffer, base.InputOffset, OutputWindow, base.Mode, num2);
			base.Mode += num2;
			base.InputOffset += num2;
		}

		private void ShiftHashTables(int delta)
		{
			for (int i = 0; i < HashSize; i++)
			{
				int value = HashHead[i] & 65535;
				if (value != 65535)
				{
					// Heads older than delta would point before the new window start, so they are
					// dropped.
					if (value >= delta)
					{
						HashHead[i] -= (short)delta;
					}
					else
					{
						HashHead[i] = CompressionStreamBase.Sentinel;
					}
				}
			}
			// HashPrev is indexed by position, so each entry moves down by delta along with the
			// data, and its link is either rebased or cut.
			for (int i = delta; i < StreamState; i++)
			{
				int value = HashPrev[i] & 65535;
				if (value != 65535 && value >= delta)
				{
					HashPrev[i - delta] = (short)(value - delta);
				}
				else
				{
					HashPrev[i - delta] = CompressionStreamBase.Sentinel;
				}
			}
		}

		public static int HashSize = 16384;

		internal HuffmanEncoder Huffman;

		internal int BufferEnd;

		internal short[] HashHead;

		internal short[] HashPrev;

		internal int MatchLength;

		internal int MatchPosition;

		private int[] ChainLengths = new int[6];

		/// <summary>
		/// Bounds how many candidates FindLongestMatch visits in one search.
		/// </summary>
		internal int MaxChainCount = 80;
	}
}

namespace App.Text
{
    /// <summary>
    /// Collects DeflateCompressor's literals and matches and writes them as one deflate block
    /// with the fixed Huffman codes (RFC 1951, 3.2.6); also holds the length/distance tables
    /// </summary>
    internal sealed class HuffmanEncoder
    {
        internal static int[] LengthBase = new int[29];
        internal static int[] LengthExtra = new int[29];
        internal static int[] DistanceBase = new int[30];
        internal static int[] DistanceExtra = new int[30];
        private static int[] literalCodes = new int[288];
        private static int[] literalBits = new int[288];

        private int[] symbols = new int[16384];
        private int count;

        static HuffmanEncoder()
        {
            for (int i = 0, length = 3; i < 29; i++)
            {
                LengthExtra[i] = i < 8 || i == 28 ? 0 : i / 4 - 1;
                LengthBase[i] = i == 28 ? 258 : length;
                length += 1 << LengthExtra[i];
            }
            for (int i = 0, distance = 1; i < 30; i++)
            {
                DistanceExtra[i] = i < 4 ? 0 : i / 2 - 1;
                DistanceBase[i] = distance;
                distance += 1 << DistanceExtra[i];
            }
            for (int s = 0; s < 288; s++)
            {
                literalBits[s] = s < 144 ? 8 : s < 256 ? 9 : s < 280 ? 7 : 8;
                literalCodes[s] = Reverse(s < 144 ? 0x30 + s : s < 256 ? 0x190 + s - 144 : s < 280 ? s - 256 : 0xC0 + s - 280, literalBits[s]);
            }
        }

        internal static int Reverse(int code, int bits)
        {
            int reversed = 0;
            for (int i = 0; i < bits; i++, code >>= 1)
            {
                reversed = reversed << 1 | (code & 1);
            }
            return reversed;
        }

        /// <summary>starts a new block</summary>
        public void XF()
        {
            count = 0;
        }

        /// <summary>adds a literal byte; true when the block is full</summary>
        public bool Jv(int literal)
        {
            symbols[count++] = literal;
            return count == symbols.Length;
        }

        /// <summary>adds a match (length 3..258, distance 1..32768); true when the block is full</summary>
        public bool I(int length, int distance)
        {
            symbols[count++] = length << 16 | distance;
            return count == symbols.Length;
        }

        /// <summary>writes the block: header, symbols, end of block</summary>
        public void N(BitWriter writer, bool last)
        {
            writer.WriteBits(last ? 3 : 2, 3);
            for (int n = 0; n < count; n++)
            {
                int symbol = symbols[n];
                if (symbol < 256)
                {
                    writer.WriteBits(literalCodes[symbol], literalBits[symbol]);
                    continue;
                }
                int length = symbol >> 16, distance = symbol & 0xFFFF;
                int code = 28;
                while (LengthBase[code] > length)
                {
                    code--;
                }
                writer.WriteBits(literalCodes[257 + code], literalBits[257 + code]);
                writer.WriteBits(length - LengthBase[code], LengthExtra[code]);
                code = 29;
                while (DistanceBase[code] > distance)
                {
                    code--;
                }
                writer.WriteBits(Reverse(code, 5), 5);
                writer.WriteBits(distance - DistanceBase[code], DistanceExtra[code]);
            }
            writer.WriteBits(literalCodes[256], literalBits[256]);
        }
    }
}

using System;
using System.IO;
using App.Text;

namespace PowerShellServer.core
{
    /// <summary>
    /// SSH "zlib" compression of outgoing packets: the engine's calls on 003 DeflateCompressor
    /// (a = SetInput, c = Finish, f = Transform, i = IsFinished, b = Flush)
    /// </summary>
    internal class ZlibDeflater
    {
        private DeflateCompressor compressor = new DeflateCompressor();

        public void a(byte[] data, int offset, int count)
        {
            compressor.SetInput(data, offset, count);
        }

        public void c()
        {
            compressor.Finish();
        }

        public int f(byte[] output, int offset, int count)
        {
            return compressor.Transform(output, offset, count);
        }

        public bool i()
        {
            return compressor.IsFinished();
        }

        public int b(byte[] output, int offset, int count)
        {
            return compressor.Flush(output, offset, count);
        }
    }

    /// <summary>
    /// SSH "zlib" decompression of incoming packets: one deflate stream (RFC 1951) fed packet by packet;
    /// a symbol cut by the end of a packet is decoded when the next packet arrives
    /// </summary>
    internal class ZlibInflater
    {
        private static int[] order = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };
        private static int[][] fixedLiterals, fixedDistances;

        private byte[] input = new byte[0];
        private int bitPosition;
        private bool starved;
        private byte[] window = new byte[32768];
        private int windowPosition;
        private int state;
        private int storedLeft;
        private int copyLength, copyDistance;
        private int[][] literals, distances;

        static ZlibInflater()
        {
            int[] lengths = new int[288];
            for (int s = 0; s < 288; s++)
            {
                lengths[s] = s < 144 ? 8 : s < 256 ? 9 : s < 280 ? 7 : 8;
            }
            fixedLiterals = Build(lengths, 0, 288);
            for (int s = 0; s < 30; s++)
            {
                lengths[s] = 5;
            }
            fixedDistances = Build(lengths, 0, 30);
        }

        /// <summary>adds compressed input (the unread bits of the previous input stay in front)</summary>
        public void b(byte[] data, int offset, int count)
        {
            int used = bitPosition / 8;
            byte[] joined = new byte[input.Length - used + count];
            Array.Copy(input, used, joined, 0, input.Length - used);
            Array.Copy(data, offset, joined, input.Length - used, count);
            input = joined;
            bitPosition -= used * 8;
            starved = false;
        }

        /// <summary>input bytes still to decode (0 once the input ran out)</summary>
        public int h()
        {
            return starved ? 0 : input.Length - (bitPosition + 7) / 8;
        }

        /// <summary>decompresses into output; returns the number of bytes written</summary>
        public int a(byte[] output, int offset, int count)
        {
            int produced = 0;
            while (true)
            {
                for (; copyLength > 0 && produced < count; copyLength--)
                {
                    Put(window[(windowPosition - copyDistance) & 32767], output, offset + produced++);
                }
                if (produced == count)
                {
                    return produced;
                }
                int saved = bitPosition;
                try
                {
                    if (state == 0)
                    {
                        ReadBlockHeader();
                    }
                    else if (state == 2)
                    {
                        if (storedLeft == 0)
                        {
                            state = 0;
                            continue;
                        }
                        Put((byte)Bits(8), output, offset + produced++);
                        storedLeft--;
                    }
                    else
                    {
                        int symbol = Decode(literals);
                        if (symbol < 256)
                        {
                            Put((byte)symbol, output, offset + produced++);
                        }
                        else if (symbol == 256)
                        {
                            state = 0;
                        }
                        else
                        {
                            symbol -= 257;
                            int length = HuffmanEncoder.LengthBase[symbol] + Bits(HuffmanEncoder.LengthExtra[symbol]);
                            int code = Decode(distances);
                            copyDistance = HuffmanEncoder.DistanceBase[code] + Bits(HuffmanEncoder.DistanceExtra[code]);
                            copyLength = length;
                        }
                    }
                }
                catch (EndOfStreamException)
                {
                    bitPosition = saved;
                    starved = true;
                    return produced;
                }
            }
        }

        private void Put(byte value, byte[] output, int index)
        {
            output[index] = value;
            window[windowPosition++ & 32767] = value;
        }

        private int Bits(int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++, bitPosition++)
            {
                if (bitPosition >> 3 >= input.Length)
                {
                    throw new EndOfStreamException();
                }
                value |= (input[bitPosition >> 3] >> (bitPosition & 7) & 1) << i;
            }
            return value;
        }

        private void ReadBlockHeader()
        {
            Bits(1);
            int type = Bits(2);
            if (type == 0)
            {
                bitPosition = (bitPosition + 7) & ~7;
                int length = Bits(16);
                Bits(16);
                storedLeft = length;
                state = 2;
                return;
            }
            if (type == 1)
            {
                literals = fixedLiterals;
                distances = fixedDistances;
                state = 1;
                return;
            }
            if (type != 2)
            {
                throw new InvalidDataException("Invalid deflate block type.");
            }
            int literalCount = Bits(5) + 257, distanceCount = Bits(5) + 1, codeCount = Bits(4) + 4;
            int[] lengths = new int[19];
            for (int i = 0; i < codeCount; i++)
            {
                lengths[order[i]] = Bits(3);
            }
            int[][] lengthCode = Build(lengths, 0, 19);
            lengths = new int[literalCount + distanceCount];
            for (int n = 0; n < lengths.Length; )
            {
                int symbol = Decode(lengthCode);
                if (symbol < 16)
                {
                    lengths[n++] = symbol;
                    continue;
                }
                int value = symbol == 16 ? lengths[n - 1] : 0;
                int repeat = symbol == 16 ? 3 + Bits(2) : symbol == 17 ? 3 + Bits(3) : 11 + Bits(7);
                while (repeat-- > 0)
                {
                    lengths[n++] = value;
                }
            }
            int[][] newLiterals = Build(lengths, 0, literalCount);
            distances = Build(lengths, literalCount, distanceCount);
            literals = newLiterals;
            state = 1;
        }

        /// <summary>canonical Huffman code: [0] = codes per length, [1] = symbols in code order</summary>
        private static int[][] Build(int[] lengths, int start, int count)
        {
            int[] counts = new int[16], offsets = new int[16], symbols = new int[count];
            for (int s = 0; s < count; s++)
            {
                counts[lengths[start + s]]++;
            }
            for (int length = 1; length < 15; length++)
            {
                offsets[length + 1] = offsets[length] + counts[length];
            }
            for (int s = 0; s < count; s++)
            {
                if (lengths[start + s] != 0)
                {
                    symbols[offsets[lengths[start + s]]++] = s;
                }
            }
            return new int[][] { counts, symbols };
        }

        private int Decode(int[][] code)
        {
            int value = 0, first = 0, index = 0;
            for (int length = 1; length < 16; length++)
            {
                value |= Bits(1);
                int count = code[0][length];
                if (value - first < count)
                {
                    return code[1][index + value - first];
                }
                index += count;
                first = (first + count) << 1;
                value <<= 1;
            }
            throw new InvalidDataException("Invalid deflate code.");
        }
    }
}

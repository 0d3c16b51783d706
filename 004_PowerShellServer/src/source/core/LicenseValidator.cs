/*
 * Normalizes, encodes, builds and checks license serials. Text is first reduced to a 32-character
 * alphabet and zero-padded. It is then chained 8 bytes at a time through TEA encryption into a
 * MAC, which is packed into base-32 characters. BuildLicenseBlock writes the serial, a node code
 * and the MAC into a buffer and hex-encodes it. ValidateLicenseBlock decodes the hex, recomputes
 * the MAC through VerifySerialMatch, and then applies rules chosen by the type letter at serial
 * position 5. Those rules include matching this machine's node code and checking a date window.
 * GetMachineId derives that node code from the computer name in the same way, and results are
 * small integers where zero means valid.
 */
using System;
using System.Text;

namespace PowerShellServer.core
{
    internal class LicenseValidator
    {
        public const int Digit0 = 0;
        public const int Digit1 = 1;
        public const int Digit2 = 2;
        public const int Digit3 = 3;
        public const int Digit4 = 4;
        public const int Digit5 = 5;
        public const int Digit6 = 6;
        public const int Digit7 = 7;
        public const int Digit8 = 8;
        public const int Digit9 = 9;
        public const int ChecksumIndex = 12;
        public const int IndexTen = 10;
        public const int IndexEleven = 11;
        public const int ErrorNullInput = 17;
        public const int ErrorBadFormat = 18;
        public const int ErrorExpired = 19;
        public const int ErrorMachineMismatch = 20;
        public const int IndexTwentyTwo = 22;
        public const int ErrorTrialMismatch = 24;

        #region ============================ char array funcs
        //
        //------------------------------------------------------------
        //

        static internal byte[] Alphabet = {
            0x30, // 0
            0x31, // 1
            0x32, // 2
            0x33, // 3
            0x34, // 4,
            0x35, // 5,
            0x36, // 6
            0x37, // 7
            0x38, // 8
            0x39, // 9
            0x41, // A
            0x42, // B
            0x43, // C
            0x44, // D
            0x45, // E
            0x46, // F
            0x47, // G
            0x48, // H
            0x4A, // J
            0x4B, // K
            0x4D, // M
            0x4E, // N
            0x50, // P
            0x52, // R
            0x53, // S
            0x54, // T
            0x55, // U
            0x56, // V
            0x57, // W
            0x58, // X
            0x59, // Y
            0x5A }; // Z

        /// <summary>
        /// Uses Encoding.Default, whose code page depends on the platform and runtime; it matters
        /// only for non-ASCII text.
        /// </summary>
        public static string BytesToString(byte[] data, int index, int count)
        {
            return Encoding.Default.GetString(data, index, count);
        }

        public static byte[] StringToBytes(string value)
        {
            return Encoding.Default.GetBytes(value);
        }

        public static void CopyBytes(byte[] org, int orgpos, byte[] dst, int dstpos, int size)
        {
            Array.Copy(org, orgpos, dst, dstpos, size);
        }

        /// <summary>
        /// Accepts the type letters A, B, C, X, S, T and P; the other Is...Type helpers test
        /// subsets of these.
        /// </summary>
        public static bool IsValidLicenseType(byte ch)
        {
            switch (ch)
            {
                case 0x41: //A
                    return true;
                case 0x42: //B
                    return true;
                case 0x43: //C
                    return true;

                case 0x58: //X
                    return true;

                case 0x53: //S
                    return true;

                case 0x54: //T
                    return true;

                case 0x50: //P - PowerShell SCN - Security Certificate Node
                    return true;
            }

            return false;
        }

        public static bool IsExtendedType(byte ch)
        {
            if (ch == 0x58) //X
                return true;

            return false;
        }

        public static bool IsProfessionalType(byte ch)
        {
            if (ch == 0x50) //P - PowerShell SCN - Security Certificate Node
                return true;

            return false;
        }

        public static bool IsStandardType(byte ch)
        {
            switch (ch)
            {
                case 0x41: //A
                    return true;
                case 0x42: //B
                    return true;
                case 0x43: //C
                    return true;
            }

            return false;
        }

        public static bool IsCustomOrTrialType(byte ch)
        {
            return ((ch == 0x43) || (ch == 0x54)); //C, T
        }

        public static bool IsBasicType(byte ch)
        {
            if (ch == 0x42) //B
                return true;

            return false;
        }

        /// <summary>
        /// TEA: 32 rounds on one 64-bit block held as two words, under a 128-bit key of four words.
        /// The uint arithmetic wraps modulo 2^32 as the algorithm requires.
        /// </summary>
        internal static void TeaEncipher(uint[] v, uint[] k)
        {
            uint v0 = v[0];
            uint v1 = v[1];

            uint sum = 0x00000000;
            uint delta = 0x9E3779B9;
            uint n = 32;

            while (n-- != 0)
            {
                sum = sum + delta;
                v0 = v0 + ((((v1 << 4) + k[0]) ^ (v1 + sum)) ^ ((v1 >> 5) + k[1]));
                v1 = v1 + ((((v0 << 4) + k[2]) ^ (v0 + sum)) ^ ((v0 >> 5) + k[3]));
            }

            v[0] = v0;
            v[1] = v1;
        }

        /// <summary>
        /// Inverse of TeaEncipher. It starts sum at delta times 32 (delta &lt;&lt; 5 wraps to the
        /// same value) and undoes the rounds in reverse order.
        /// </summary>
        internal static void TeaDecipher(uint[] v, uint[] k)
        {
            uint v0 = v[0];
            uint v1 = v[1];

            uint sum = 0x00000000;
            uint delta = 0x9E3779B9;
            uint n = 32;

            sum = delta << 5;

            while (n-- != 0)
            {
                v1 = v1 - ((((v0 << 4) + k[2]) ^ (v0 + sum)) ^ ((v0 >> 5) + k[3]));
                v0 = v0 - ((((v1 << 4) + k[0]) ^ (v1 + sum)) ^ ((v1 >> 5) + k[1]));
                sum = sum - delta;
            }

            v[0] = v0;
            v[1] = v1;
        }

        /// <summary>
        /// Reads four bytes at offset more as a little-endian word; for example, bytes 01 02 03 04
        /// give 0x04030201.
        /// </summary>
        internal static uint ReadUInt32LE(byte[] p, int more)
        {
            uint res0 = p[3 + more] & 0xFFu;
            res0 = res0 * 256 + (p[2 + more] & 0xFFu);
            res0 = res0 * 256 + (p[1 + more] & 0xFFu);
            res0 = res0 * 256 + (p[0 + more] & 0xFFu);

            return res0;
        }

        /// <summary>
        /// Writes the word back as four little-endian bytes starting at more; each value is masked
        /// to 0..255 first, so Convert.ToByte never overflows.
        /// </summary>
        internal static void WriteUInt32LE(uint p, byte[] cdata, int more)
        {
            cdata[more] = Convert.ToByte(p & 0xFF);
            cdata[++more] = Convert.ToByte((int)((p >> 8) & 0xFF));
            cdata[++more] = Convert.ToByte((int)((p >> 16) & 0xFF));
            cdata[++more] = Convert.ToByte((int)((p >> 24) & 0xFF));
        }

        /// <summary>
        /// Loads two data words and four key words, enciphers them, and stores the result at the
        /// start of data; ComputeCbcMac calls it with more set to 0.
        /// </summary>
        internal static void EncryptBlock(byte[] data, int more, byte[] keyChar)
        {
            uint[] cdata = new uint[2];
            uint[] key = new uint[4];

            for (int j = 0; j < 2; j++)
            {
                cdata[j] = ReadUInt32LE(data, more + j * 4);
            }

            for (int j = 0; j < 4; j++)
            {
                key[j] = ReadUInt32LE(keyChar, more + j * 4);
            }

            TeaEncipher(cdata, key);

            for (int j = 0; j < 2; j++)
            {
                WriteUInt32LE(cdata[j], data, j * 4);
            }
        }

        /// <summary>
        /// Loads the block at data[more] and the first 16 bytes of keyChar, deciphers the block,
        /// and writes it back at the same offset.
        /// </summary>
        internal static void DecryptBlock(byte[] data, int more, byte[] keyChar)
        {
            uint[] cdata = new uint[2];
            uint[] key = new uint[4];

            for (int j = 0; j < 2; j++)
            {
                cdata[j] = ReadUInt32LE(data, more + j * 4);
            }

            for (int j = 0; j < 4; j++)
            {
                key[j] = ReadUInt32LE(keyChar, j * 4);
            }

            TeaDecipher(cdata, key);

            for (int j = 0; j < 2; j++)
            {
                WriteUInt32LE(cdata[j], data, more + j * 4);
            }
        }

        /// <summary>
        /// Regroups bits into 5-bit values: bit n of the input (bit n%8 of byte n/8) becomes bit
        /// n%5 of byte n/5, so each output byte holds 0..31. It goes from the highest bit down
        /// because output bytes lie at or beyond the input bytes being read.
        /// </summary>
        internal static void Pack8To5Bits(byte[] eed, int count)
        {
            int counter = count - 1;
            while (counter >= 0)
            {
                if ((eed[counter / 8] & (1 << counter % 8)) != 0)
                {
                    eed[counter / 5] = Convert.ToByte(eed[counter / 5] | (1 << (counter % 5)));
                }
                else
                {
                    eed[counter / 5] = Convert.ToByte(eed[counter / 5] & ~(1 << (counter % 5)));
                }

                // This is the last bit written into the byte, so its top three bits, left over
                // from the input, are cleared.
                if ((counter % 5) == 0)
                {
                    eed[counter / 5] = Convert.ToByte(eed[counter / 5] & 0x1F);
                }

                counter--;
            }
        }

        /// <summary>
        /// Reverse of Pack8To5Bits, working upward so each 5-bit group is read before its byte is
        /// overwritten. For example, 40 bits from eight groups fill five bytes.
        /// </summary>
        internal static void Unpack5To8Bits(byte[] eed, int count)
        {
            int counter = 0;
            while (counter < count)
            {
                if ((eed[counter / 5] & (1 << counter % 5)) != 0)
                {
                    eed[counter / 8] = Convert.ToByte(eed[counter / 8] | (1 << (counter % 8)));
                }
                else
                {
                    eed[counter / 8] = Convert.ToByte(eed[counter / 8] & ~(1 << (counter % 8)));
                }

                counter++;
            }
        }

        /// <summary>
        /// Maps a value to an alphabet character using its low five bits; for example, 10 gives 'A'
        /// and 33 gives '1'.
        /// </summary>
        internal static byte ToAlphabetChar(byte c)
        {
            byte value = c;
            return Alphabet[value % 32];
        }

        /// <summary>
        /// Returns the alphabet index of a character, or -1 if it has none. Lowercase is folded to
        /// uppercase, 'I' and 'L' are read as the digit '1' (code 49), and 'O' as '0' (code 48).
        /// For example, 'o' becomes 'O', then '0', which is index 0.
        /// </summary>
        internal static sbyte AlphabetIndexOf(byte value)
        {
            sbyte rp;

            if ((value >= 0x61) && (value <= 0x7A))
                value -= 0x20;

            if (value == 0x49)
                value = 49;

            if (value == 0x4C)
                value = 49;

            if (value == 0x4F)
                value = 48;

            for (rp = 0; rp < 32; rp++)
            {
                if (value == Alphabet[rp])
                    return rp;
            }

            return -1;
        }

        internal static byte ToUpperAscii(byte value)
        {
            if (((value >= 0x61) && (value <= 0x7A)))
                value -= 0x20;

            return value;
        }

        #endregion ============================ char array funcs

        #region ============================ decipher
        //
        //------------------------------------------------------------
        //
        protected static internal int NormalizeSerialChars(byte[] pIn, int pIndex)
        {
            // Compacts the zero-terminated text that starts at pIndex in place. It keeps only
            // characters that map into the alphabet, storing them uppercased with look-alikes
            // replaced, zeroes the tail, and returns the kept count. For example, "ab-cd" becomes
            // "ABCD" and returns 4. A zero byte must follow pIndex, or the scan runs past the
            // array.
            int Count, Results;
            Count = Results = pIndex;

            // Pass 1 - Skip unused characters (not part of decode lookup values)
            while (pIn[Count] != 0)
            {
                sbyte lookupValue = AlphabetIndexOf(pIn[Count]);

                if (lookupValue != -1)
                    pIn[Results++] = ToAlphabetChar((byte)lookupValue);
                else
                    pIn[Count] = 0;

                Count++;
            }

            // Pass 2 - Zero the remaining characters
            for (int i = Results; i < Count; i++)
            {
                pIn[i] = 0;
            }

            return Results - pIndex;
        }

        #endregion ============================ decipher

        #region ============================ cipher

        /// <summary>
        /// Zero-pads the first pIndex bytes to a multiple of 5, then turns each 5 bytes into 8
        /// alphabet characters and adds a zero terminator. For example, pIndex 8 pads to 10 bytes
        /// and yields 16 characters. pIn must have room for the padding and one more byte.
        /// </summary>
        internal static byte[] FormatBase32Block(byte[] pIn, int pIndex)
        {
            while (pIndex % 5 != 0)
            {
                pIn[pIndex++] = 0;            // Padding with zeroes
            }

            pIn[pIndex] = 0;

            int size = pIndex / 5 * 8;
            byte[] results = new byte[size + 1];

            for (int i = 0; i < pIndex; i++)
                results[i] = pIn[i];

            // The input bytes are copied into results first, so results must be at least as long
            // as the padded input; size + 1 always is.
            Pack8To5Bits(results, pIndex * 8);

            for (int i = 0; i < size; i++)
            {
                results[i] = ToAlphabetChar(results[i]);
            }

            results[size] = 0;  // String Terminator
            return results;
        }

        /// <summary>
        /// Works the other way from FormatBase32Block. It normalizes the text, pads it with '0' to
        /// a multiple of 8 characters, replaces each character with its 5-bit index, and unpacks
        /// the bits in place. It returns 5 bytes for every 8 characters; for example, 10 characters
        /// pad to 16 and give 10 bytes.
        /// </summary>
        internal static int DecodeBase32Serial(byte[] value)
        {

            int counter = NormalizeSerialChars(value, 0);

            while (counter % 8 != 0)
            {
                value[counter++] = 0x30;            // Padding with zeroes
            }

            // Convert characters to their values
            for (int i = 0; i < counter; i++)
                value[i] = (byte)AlphabetIndexOf(value[i]);

            int results = counter / 8 * 5;

            // Unpack the 5-bit values
            Unpack5To8Bits(value, counter * 5);

            return results;
        }

        /// <summary>
        /// Adds the sum of two digit values to each of the first 16 bytes; for example, '3' and '4'
        /// add 7, and each byte wraps modulo 256.
        /// </summary>
        protected static internal void AddOffsetToBytes(byte[] val1, byte cCheck1, byte cCheck2)
        {
            for (int cc = 0; cc < 16; cc++)
            {
                val1[cc] += (byte)((cCheck1 - 0x30) + (cCheck2 - 0x30));
            }
        }

        /// <summary>
        /// Computes an 8-byte CBC-MAC. The normalized name, optionally followed by '*' and the
        /// normalized code0, is zero-padded to a multiple of 8. Each 8-byte block is XORed into the
        /// running value, which is then encrypted under LBL. If the name normalizes to nothing, the
        /// untouched buffer is returned. The result is 14 bytes long so FormatBase32Block can pad
        /// and terminate it in place.
        /// </summary>
        internal static byte[] ComputeCbcMac(byte[] name, byte[] code0, byte[] LBL)
        {
            byte[] r0 = new byte[301];
            byte[] key = new byte[14];

            CopyBytes(name, 0, r0, 0, name.Length);
            int count = NormalizeSerialChars(r0, 0);
            if (count == 0) return key;

            if ((code0 != null) && code0.Length > 0)
            {
                // This separator byte stays in the MAC input because the second normalization
                // starts just after it.
                r0[count++] = 0x2A;  // '*'

                int counter;
                // Copies code0 up to its first zero byte, its end, or the last byte of r0, keeping
                // one byte free for the terminator.
                for (counter = count; ((counter < r0.Length - 1) && (counter - count < code0.Length) && (code0[counter - count] != 0)); counter++)
                {
                    r0[counter] = code0[counter - count];
                }

                r0[counter] = 0;
                count += NormalizeSerialChars(r0, count);
            }

            while (count % 8 != 0)
            {
                r0[count] = 0;                             // Padding with zeroes 
                count++;
            }

            for (int i = 0; i < count / 8; i++)
            {
                for (int j = 0; j < 8; j++)
                    key[j] ^= r0[8 * i + j];

                EncryptBlock(key, 0, LBL);
            }

            return key;
        }

        /// <summary>
        /// Encodes the 8-byte MAC as 16 alphabet characters, then cuts them at ChecksumIndex,
        /// leaving a 12-character zero-terminated code.
        /// </summary>
        internal static byte[] ComputeSerialMac(byte[] data, byte[] name, byte[] LBL)
        {
            byte[] result = FormatBase32Block(ComputeCbcMac(data, name, LBL), 8);
            result[ChecksumIndex] = 0;
            return result;
        }

        /// <summary>
        /// Inserts dashes to give "XXXX-XXXX-XXXX", a 14-character string, from the first 12
        /// characters. The moves run from the end backwards so no character is overwritten before
        /// it is shifted.
        /// </summary>
        internal static string FormatSerialKey(byte[] data, byte[] name, byte[] LBL)
        {
            string result;
            byte[] encoded = ComputeSerialMac(data, name, LBL);
            encoded[13] = encoded[11];
            encoded[12] = encoded[10];
            encoded[11] = encoded[9];
            encoded[10] = encoded[8];
            encoded[9] = (byte)'-';
            encoded[8] = encoded[7];
            encoded[7] = encoded[6];
            encoded[6] = encoded[5];
            encoded[5] = encoded[4];
            encoded[4] = (byte)'-';

            result = BytesToString(encoded, 0, 14);

            return result;
        }

        #endregion ============================ cipher

        #region ============================ verification
        //------------------------------------------------------------
        //
        public static int VerifySerialMatch(byte[] serial, byte[] node, byte[] name, byte[] LBL)
        {
            // Compares name, once normalized, with the 12-character MAC of serial and node. It
            // returns 0 when they are equal, 1 when name is empty or shorter, 2 at the first
            // differing character, and 3 when name is longer than 12 characters.
            byte[] Name4 = new byte[31];

            int count = 0;
            while ((count < name.Length) && (name[count] != 0))
            {
                Name4[count] = name[count];
                count++;
            }

            Name4[count] = 0;
            NormalizeSerialChars(Name4, 0);
            byte[] keyCode = ComputeSerialMac(serial, node, LBL);

            int err = 1;
            int counter = 0;
            while (counter < ChecksumIndex)
            {
                if (Name4[counter] != 0)
                {
                    err = 0;
                }

                if (Name4[counter] == 0)
                {
                    return 1;
                }

                if (Name4[counter] != keyCode[counter])
                {
                    return 2;
                }

                counter++;
            }

            if (Name4[ChecksumIndex] != 0)
                return 3;

            if (err != 0)
                return 4;

            return 0;
        }

        /// <summary>
        /// Derives an 8-character node code from the computer name: 'A' followed by the name bytes
        /// is MACed under a fixed key, and the first 8 characters are kept. Returns "00000000" when
        /// the name cannot be read.
        /// </summary>
        public static string GetMachineId()
        {
            byte[] data = new byte[100];
            string machineName = "";

            try
            {
                machineName = Environment.MachineName;
            }
            catch (Exception)
            {
                return "00000000";
            }

            byte[] nameBytes = StringToBytes(machineName);
            CopyBytes(nameBytes, 0, data, 1, nameBytes.Length);
            data[0] = 0x41; // A

            byte[] key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER!");

            byte[] code = ComputeSerialMac(data, new byte[0], key);
            return BytesToString(code, 0, 8);
        }

        /// <summary>
        /// Expands count bytes into 2*count uppercase hex digits in place. It works from the last
        /// byte back so each byte is read before its slot is overwritten; for example, 0x3F becomes
        /// '3','F'. data must hold 2*count bytes.
        /// </summary>
        public static byte[] EncodeHexUpper(byte[] data, int count)
        {
            byte[] hex = Encoding.ASCII.GetBytes("0123456789ABCDEF");

            for (int i = count - 1; i >= 0; i--)
            {
                byte value = data[i];
                data[2 * i + 1] = hex[value & 15];
                value >>= 4;
                data[2 * i] = hex[value];
            }

            return data;
        }

        /// <summary>
        /// Reverses EncodeHexUpper in place, building byte i from digits 2i and 2i+1. Any character
        /// outside 0-9 and A-F, including lowercase hex, clears the first count bytes; callers
        /// detect this by a zero first byte.
        /// </summary>
        public static byte[] DecodeHexInPlace(byte[] data, int count)
        {
            for (int i = 0; i < count / 2; i++)
            {
                byte c = data[2 * i];

                if (c >= 0x30 && c <= 0x39)
                {
                    data[i] = (byte)((c - 0x30) << 4);
                }
                else if (c >= 0x41 && c <= 0x46)
                {
                    data[i] = (byte)((c - 0x41 + 10) << 4);
                }
                else
                {
                    Array.Clear(data, 0, count);
                    return data;
                }

                c = data[2 * i + 1];

                if (c >= 0x30 && c <= 0x39)
                {
                    data[i] += (byte)(c - 0x30);
                }
                else if (c >= 0x41 && c <= 0x46)
                {
                    data[i] += (byte)(c - 0x41 + 10);
                }
                else
                {
                    Array.Clear(data, 0, count);
                    return data;
                }
            }

            return data;
        }

        /// <summary>
        /// Lays out 64 bytes: the serial at 0..39, the node at 40..47 and the 12-character MAC at
        /// 50..61. It then hex-encodes them to 128 characters and terminates at index 128, so
        /// result needs at least 129 bytes and serial at least 40. If the serial normalizes to
        /// nothing, result comes back with a zero first byte.
        /// </summary>
        public static byte[] BuildLicenseBlock(byte[] result, byte[] serial, byte[] node, byte[] LBL)
        {
            if (result != null)
                result[0] = 0;

            NormalizeSerialChars(serial, 0);
            if (serial[0] == 0)
                return result;

            byte[] code = ComputeSerialMac(serial, node, LBL);

            CopyBytes(serial, 0, result, 0, 40);
            CopyBytes(node, 0, result, 40, 8);
            CopyBytes(code, 0, result, 50, 12);

            result = EncodeHexUpper(result, 64);
            result[128] = 0;
            return result;
        }

        public static byte[] BuildLicenseBlockForThisMachine(byte[] result, byte[] serial, byte[] LBL)
        {
            byte[] node = StringToBytes(GetMachineId());
            return BuildLicenseBlock(result, serial, node, LBL);
        }

        /// <summary>
        /// Checks a block made by BuildLicenseBlock. A null block, or one under 128 characters plus
        /// a terminator, gives ErrorNullInput; bad hex gives ErrorBadFormat; a MAC mismatch returns
        /// the code from VerifySerialMatch. After that, the type letter at position 5 decides the
        /// result.
        /// </summary>
        public static int ValidateLicenseBlock(byte[] block, byte[] LBL, int ProdVersion)
        {
            if (block == null)
                return ErrorNullInput;

            int size = block.Length - 1;
            if (size < 128)
                return ErrorNullInput;

            block = DecodeHexInPlace(block, 128);
            block[64] = 0;

            if (block[0] == 0)
                return ErrorBadFormat;

            byte[] serial = new byte[40];
            byte[] node = new byte[9];
            byte[] code = new byte[16];

            CopyBytes(block, 0, serial, 0, 40);
            CopyBytes(block, 40, node, 0, 9);
            CopyBytes(block, 50, code, 0, 12);

            int err = VerifySerialMatch(serial, node, code, LBL);
            if (err != 0)
                return err;

            char ch5 = (char)ToUpperAscii(block[5]);
            switch (ch5)
            {
                case 'A':
                case 'B':

                    byte[] Name3 = new byte[41];
                    CopyBytes(block, 0, Name3, 0, 40);

                    Name3[40] = 0;
                    NormalizeSerialChars(Name3, 0);
                    string text = BytesToString(Name3, 0, Name3.Length - 1);
                    // A serial that normalizes to exactly this text is rejected with
                    // ErrorTrialMismatch.
                    if (text.Equals("N1RN1R"))
                        return ErrorTrialMismatch;

                    return err;

                case 'X':

                    // For 'X', the node code stored in the block must equal this machine's
                    // identifier, character by character, before the date window is checked.
                    byte[] machineId = StringToBytes(GetMachineId());

                    // Is the node code the same as this machine's?
                    for (int counter = 0; counter < 8; counter++)
                    {
                        if (machineId[counter] != block[40 + counter])
                        {
                            return ErrorMachineMismatch;
                        }
                    }

                    return CheckLicenseDate(block);

                case 'Z':

                    // 'Z' is always expired, whatever its dates.
                    return ErrorExpired;

                case 'C':

                    // For 'C', a nonzero ProdVersion must equal the two digits at positions 6 and
                    // 7; for example, "05" means version 5. A mismatch gives 11, and a type letter
                    // with no case here gives 10.
                    if (ProdVersion == 0)
                    {
                        return err;
                    }

                    if (ProdVersion != (10 * (block[6] - 48) + (block[7] - 48)))
                    {
                        return 11;
                    }

                    return 0;
            }

            return 10;
        }

        /// <summary>
        /// Applies only to 'X' and 'Z' types. It reads two-digit fields: month at 6-7, day at 8-9,
        /// year after 2000 at 10-11, and a day count at 12-13. Dates are counted coarsely as 365
        /// days a year and 30 a month. It returns 9 once today is past start plus the day count, 12
        /// when today is more than the day count before start, and 0 otherwise. For example, a
        /// start of month 5, day 10, year 24 gives 8760 + 150 + 10 = 8920, so a 30-day serial
        /// expires after 8950.
        /// </summary>
        public static int CheckLicenseDate(byte[] serial)
        {
            // Puts a zero at the end so normalization stops inside the array; this changes the
            // caller's array.
            serial[serial.Length - 1] = 0;
            NormalizeSerialChars(serial, 0);

            // Is this a temporary code?
            if (IsExtendedType(serial[5]) || (serial[5] == (byte)'Z'))
            {
                int dayoftime = (10 * (serial[12] - 48)) + ((serial[13] - 48));

                DateTime dt = DateTime.Now;
                int dtCurrentDate = 365 * (dt.Year - 2000) + 30 * dt.Month + dt.Day;
                int year = (10 * (serial[10] - 48)) + ((serial[11] - 48));
                int month = (10 * (serial[6] - 48)) + ((serial[7] - 48));
                int day = (10 * (serial[8] - 48)) + ((serial[9] - 48));

                int dtSerialDate = (365 * year) + (30 * month) + day;

                // Time Bombs
                // ----------
                if (dtCurrentDate > (dtSerialDate + dayoftime))
                {
                    return 9;
                }

                // Rollover Checking
                if (dtCurrentDate < (dtSerialDate - dayoftime))
                {
                    return 12;
                }
            }

            return 0;
        }

        /// <summary>
        /// Uses the same fields and day scale as CheckLicenseDate. It returns the days left until
        /// start plus the day count, or 0 when the serial has expired, has not started, or is not a
        /// dated type. For example, start 8920, 30 days and today 8935 give 15.
        /// </summary>
        public static int GetDaysRemaining(byte[] serial)
        {
            serial[serial.Length - 1] = 0;
            NormalizeSerialChars(serial, 0);

            // Is this a temporary code?
            if (IsExtendedType(serial[5]) || (serial[5] == (byte)'Z'))
            {
                int dayoftime = (10 * (serial[12] - 48)) + ((serial[13] - 48));

                DateTime dt = DateTime.Now;

                int dtCurrentDate = 365 * (dt.Year - 2000) + 30 * dt.Month + dt.Day;
                int year = (10 * (serial[10] - 48)) + ((serial[11] - 48));
                int month = (10 * (serial[6] - 48)) + ((serial[7] - 48));
                int day = (10 * (serial[8] - 48)) + ((serial[9] - 48));

                int dtSerialDate = (365 * year) + (30 * month) + day;

                // Expired?
                if (dtCurrentDate > (dtSerialDate + dayoftime))
                    return 0;

                // Not active yet?
                if (dtCurrentDate < dtSerialDate)
                    return 0;

                int ret = ((dtSerialDate + dayoftime) - dtCurrentDate);
                return ret;
            }

            return 0;
        }
        #endregion ============================ verification
    }
}

using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

namespace PowerShellServer.core
{
    /// <summary>
    /// Byte and string helpers of the engine
    /// </summary>
    public class ByteUtilities
    {
        /// <summary>Charset of SSH user names and texts</summary>
        public static string awm = "UTF-8";
        /// <summary>Charset of SSH service and method names</summary>
        public static string awo = "US-ASCII";
        public static string PlainCharset = "US-ASCII";
        public static string AsciiCharset = "ISO-8859-1";
        public static string Iso2022JpCharset = "ISO-2022-JP";
        public static string JapaneseCharset = "Shift_JIS";

        private static Encoding Latin1 = Encoding.GetEncoding(28591);

        public static string BytesToString(byte[] data)
        {
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        public static byte[] StringToBytes(string value)
        {
            return value == null ? null : Encoding.UTF8.GetBytes(value);
        }

        // ---- text <-> bytes

        public static byte[] f(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        public static string f(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }

        public static byte[] Str2Bytes(string value)
        {
            return f(value);
        }

        public static string Bytes2Str(byte[] data)
        {
            return f(data);
        }

        public static byte[] ToBytes(string value)
        {
            return f(value);
        }

        public static string ToText(byte[] data)
        {
            return f(data);
        }

        public static string ToText(byte[] data, int offset, int count)
        {
            return Encoding.UTF8.GetString(data, offset, count);
        }

        public static string GetString(byte[] data, int offset, int count)
        {
            return Encoding.UTF8.GetString(data, offset, count);
        }

        /// <summary>One byte per char (ISO-8859-1)</summary>
        public static byte[] e(string value)
        {
            return Latin1.GetBytes(value);
        }

        public static string e(byte[] data)
        {
            return Latin1.GetString(data);
        }

        public static string e(byte[] data, int offset, int count)
        {
            return Latin1.GetString(data, offset, count);
        }

        public static byte[] Ascii2Bytes(string value)
        {
            return Encoding.ASCII.GetBytes(value);
        }

        public static byte[] ToAsciiBytes(string value)
        {
            return Encoding.ASCII.GetBytes(value);
        }

        public static string Bytes2Ascii(byte[] data)
        {
            return Encoding.ASCII.GetString(data);
        }

        public static Encoding a()
        {
            return Encoding.Default;
        }

        public static Encoding GetDefaultEncoding()
        {
            return Encoding.Default;
        }

        public static byte[] EncodeDefault(string value)
        {
            return Encoding.Default.GetBytes(value);
        }

        public static string DecodeDefault(byte[] data)
        {
            return Encoding.Default.GetString(data);
        }

        public static byte[] a(string value, string charset)
        {
            return Encoding.GetEncoding(charset).GetBytes(value);
        }

        public static byte[] Encode(string value, string charset)
        {
            return a(value, charset);
        }

        public static byte[] EncodeText(string value, string charset)
        {
            return a(value, charset);
        }

        public static string a(byte[] data, int offset, int count, string charset)
        {
            return Encoding.GetEncoding(charset).GetString(data, offset, count);
        }

        public static string Decode(byte[] data, int offset, int count, string charset)
        {
            return a(data, offset, count, charset);
        }

        public static string Decode(byte[] data, string charset)
        {
            return a(data, 0, data.Length, charset);
        }

        public static string DecodeText(byte[] data, string charset)
        {
            return a(data, 0, data.Length, charset);
        }

        public static char[] a(string value)
        {
            return value.ToCharArray();
        }

        // ---- strings

        public static string NullToEmpty(string value)
        {
            return value == null ? "" : value;
        }

        public static bool d(string first, string second)
        {
            return first == null ? second == null : first.Equals(second);
        }

        public static bool EqualsIgnoreCase(string first, string second)
        {
            return string.Compare(first, second, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>A store name as the registry lists it: as it is, since Mono's store folders tell case</summary>
        public static string h(string value)
        {
            return value;
        }

        /// <summary>The text from start to the end</summary>
        public static string a(string value, int start)
        {
            return value.Substring(start);
        }

        /// <summary>The text from start up to (not including) end</summary>
        public static string a(string value, int start, int end)
        {
            return value.Substring(start, end - start);
        }

        public static string SubString(string value, int start)
        {
            return a(value, start);
        }

        public static string SubString(string value, int start, int end)
        {
            return a(value, start, end);
        }

        public static string Substring(string value, int start)
        {
            return a(value, start);
        }

        public static string Substring(string value, int start, int end)
        {
            return a(value, start, end);
        }

        public static string CombinePath(string first, string second)
        {
            return System.IO.Path.Combine(first, second);
        }

        public static long ParseLong(string value, int radix)
        {
            return Convert.ToInt64(value, radix);
        }

        public static string ToHex(int value)
        {
            return value.ToString("X2");
        }

        /// <summary>Hex text of the low <paramref name="size"/> bytes of the value</summary>
        public static string a(long value, int size, bool upperCase)
        {
            string text = (value & (size >= 8 ? -1L : (1L << (size * 8)) - 1)).ToString(upperCase ? "X" : "x");
            return text.PadLeft(size * 2, '0');
        }

        // ---- lists

        public static string a(string[] items, string separator)
        {
            return string.Join(separator, items);
        }

        public static string a(string separator, string[] items)
        {
            return string.Join(separator, items);
        }

        public static string Join(string separator, string[] items)
        {
            return string.Join(separator, items);
        }

        /// <summary>Joins <paramref name="count"/> items from <paramref name="start"/></summary>
        public static string a(string separator, string[] items, int start, int count)
        {
            return string.Join(separator, items, start, count);
        }

        /// <summary>Splits at each separator, leaving out empty items</summary>
        public static string[] e(string value, string separator)
        {
            return value.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string[] a(string value, string separator, bool trim)
        {
            return a(value, separator, trim, false);
        }

        /// <summary>Splits at each separator, trimming the items if asked; empty items are kept only if asked</summary>
        public static string[] a(string value, string separator, bool trim, bool keepEmpty)
        {
            ArrayList items = new ArrayList();
            foreach (string item in value.Split(new string[] { separator }, StringSplitOptions.None))
            {
                string text = trim ? item.Trim() : item;
                if (keepEmpty || text.Length > 0)
                {
                    items.Add(text);
                }
            }
            return (string[])items.ToArray(typeof(string));
        }

        public static string[] Split(string value, string separator, bool trim)
        {
            return a(value, separator, trim, false);
        }

        public static string[] Split(string value, string separator, bool trim, bool keepEmpty)
        {
            return a(value, separator, trim, keepEmpty);
        }

        // ---- byte arrays

        public static byte[] k(byte[] data, int offset, int count)
        {
            byte[] result = new byte[count];
            Array.Copy(data, offset, result, 0, count);
            return result;
        }

        public static byte[] SubArray(byte[] data, int offset, int count)
        {
            return k(data, offset, count);
        }

        public static byte[] CopyRange(byte[] data, int offset, int count)
        {
            return k(data, offset, count);
        }

        public static byte[] CopyBytes(byte[] data)
        {
            return data == null ? null : (byte[])data.Clone();
        }

        public static byte[] n(byte[] data)
        {
            return data == null ? new byte[0] : data;
        }

        public static bool BytesEqual(byte[] first, byte[] second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            if (first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>True if the data is binary DER (an ASN.1 SEQUENCE), not base64 text</summary>
        public static bool g(byte[] data)
        {
            return data.Length > 0 && data[0] == 0x30;
        }

        // ---- integers

        /// <summary>Rounds the value up to a multiple of the block size</summary>
        public static int a(int value, int blockSize)
        {
            return (value + blockSize - 1) / blockSize * blockSize;
        }

        public static long ReadBigEndian(byte[] data, int offset, int size)
        {
            long value = 0;
            for (int i = 0; i < size; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        public static long ReadLittleEndian(byte[] data, int offset, int size)
        {
            long value = 0;
            for (int i = size - 1; i >= 0; i--)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        public static void WriteBigEndian(long value, byte[] data, int offset, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                data[offset + i] = (byte)value;
                value >>= 8;
            }
        }

        public static void WriteLittleEndian(long value, byte[] data, int offset, int size)
        {
            for (int i = 0; i < size; i++)
            {
                data[offset + i] = (byte)value;
                value >>= 8;
            }
        }

        public static long b(byte[] data, int offset, int size)
        {
            return ReadBigEndian(data, offset, size);
        }

        public static int b(byte[] data, int offset)
        {
            return (int)ReadBigEndian(data, offset, 4);
        }

        public static void b(long value, byte[] data, int offset, int size)
        {
            WriteBigEndian(value, data, offset, size);
        }

        public static byte[] b(long value, int size)
        {
            byte[] data = new byte[size];
            WriteBigEndian(value, data, 0, size);
            return data;
        }

        public static byte[] b(int value, int size)
        {
            return b((long)value, size);
        }

        public static byte[] a(int value)
        {
            return b((long)value, 4);
        }

        public static byte[] d(int value)
        {
            return b((long)value, 4);
        }

        public static byte[] LongToBytes(long value)
        {
            return b(value, 8);
        }

        // ---- encodings by format number: 1 base64, 6 MD5, 7 SHA-1, 8 hex

        public static byte[] a(int format, byte[] data)
        {
            switch (format)
            {
                case 1:
                    return Encoding.ASCII.GetBytes(Convert.ToBase64String(data));
                case 6:
                    return MD5.Create().ComputeHash(data);
                case 7:
                    return SHA1.Create().ComputeHash(data);
                case 8:
                    StringBuilder hex = new StringBuilder(data.Length * 2);
                    foreach (byte value in data)
                    {
                        hex.Append(value.ToString("x2"));
                    }
                    return Encoding.ASCII.GetBytes(hex.ToString());
            }
            throw new ServerException(202, "Unsupported encoding format " + format + ".");
        }

        public static byte[] b(int format, byte[] data)
        {
            switch (format)
            {
                case 1:
                    return Convert.FromBase64String(Encoding.ASCII.GetString(data));
                case 8:
                    byte[] result = new byte[data.Length / 2];
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = Convert.ToByte(Encoding.ASCII.GetString(data, i * 2, 2), 16);
                    }
                    return result;
            }
            throw new ServerException(202, "Unsupported decoding format " + format + ".");
        }

        public static byte[] Encode(int format, byte[] data)
        {
            return a(format, data);
        }

        public static byte[] Decode(int format, byte[] data)
        {
            return b(format, data);
        }

        public static string d(int format, string value)
        {
            return Encoding.ASCII.GetString(a(format, f(value)));
        }

        // ---- base64 and armor (PEM: 5 dashes; SSH2 public key, RFC 4716: 4 dashes)

        /// <summary>Base64 in lines of 76 chars</summary>
        public static byte[] l(byte[] data)
        {
            return Encoding.ASCII.GetBytes(Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks));
        }

        public static byte[] EncodeBase64(byte[] data)
        {
            return l(data);
        }

        public static byte[] AddPemArmor(byte[] base64, string label)
        {
            return Encoding.ASCII.GetBytes("-----BEGIN " + label + "-----\r\n" + Encoding.ASCII.GetString(base64).Trim() + "\r\n-----END " + label + "-----\r\n");
        }

        public static byte[] a(byte[] data, string label, int dashes)
        {
            return a(data, label, dashes, 64, "");
        }

        public static byte[] a(byte[] data, string label, int dashes, int lineLength, string comment)
        {
            string line = new string('-', dashes);
            string space = dashes == 4 ? " " : "";
            StringBuilder text = new StringBuilder();
            text.Append(line + space + "BEGIN " + label + space + line + "\r\n");
            if (comment != null && comment.Length > 0)
            {
                text.Append("Comment: \"" + comment + "\"\r\n");
            }
            string encoded = Convert.ToBase64String(data);
            for (int i = 0; i < encoded.Length; i += lineLength)
            {
                text.Append(encoded.Substring(i, Math.Min(lineLength, encoded.Length - i)) + "\r\n");
            }
            text.Append(line + space + "END " + label + space + line + "\r\n");
            return Encoding.ASCII.GetBytes(text.ToString());
        }

        public static byte[] c(byte[] data, string label)
        {
            return a(data, label, 5);
        }

        public static byte[] ToPem(byte[] data, string label)
        {
            return a(data, label, 5);
        }

        /// <summary>The data between the BEGIN and END lines of the label, header lines left out, base64-decoded</summary>
        public static byte[] b(byte[] pem, string label)
        {
            string text = Encoding.ASCII.GetString(pem);
            int begin = text.IndexOf("BEGIN " + label);
            int end = text.IndexOf("END " + label, begin);
            begin = text.IndexOf('\n', begin) + 1;
            end = text.LastIndexOf('\n', end) + 1;
            StringBuilder body = new StringBuilder();
            foreach (string line in text.Substring(begin, end - begin).Split('\n'))
            {
                if (line.IndexOf(':') < 0)
                {
                    body.Append(line.Trim());
                }
            }
            return Convert.FromBase64String(body.ToString());
        }

        public static byte[] FromPem(byte[] pem, string label)
        {
            return b(pem, label);
        }

        /// <summary>The text in the charset; an empty charset is UTF-8 (003 BinaryCodec.ReadProtectedFile)</summary>
        public static byte[] EncodeCharset(string value, string charset)
        {
            return a(value, charset == null || charset.Length == 0 ? awm : charset);
        }

        /// <summary>The bytes as text in the charset; an empty charset is UTF-8 (003 BinaryCodec.DecodeSafe)</summary>
        public static string DecodeCharset(byte[] data, string charset)
        {
            return Decode(data, charset == null || charset.Length == 0 ? awm : charset);
        }
    }
}

/*
 * Static helpers that convert between bytes, integers and text, and that wrap or unwrap byte
 * payloads between label-based header and footer markers. Most byte encoding and decoding goes
 * through a fresh SocketRequest that is given its input, a format number and options before Encode
 * or Decode runs. A CodecException from that step yields the shared RuntimeInfo.Payload array
 * instead of propagating. Text-to-byte and byte-to-text helpers take an encoding name from the
 * static string fields at the end of the class, using PrimaryKey on WinCE and SecondaryKey
 * elsewhere. Those fields initialize in declaration order, and the two byte-array fields rely on
 * the string fields declared before them.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using nsoftware.Sys.Internal.Public;
namespace App.Text
{
	/// <summary>
	/// Derives from RuntimeInfo and reads its static Prefix, Payload and Buffer values as the
	/// fallback results and line-end bytes throughout.
	/// </summary>
	internal class BinaryCodec : RuntimeInfo
	{
		/// <summary>
		/// A null string becomes the shared RuntimeInfo.Prefix value; any other string, empty
		/// included, is returned unchanged.
		/// </summary>
		public static string OrEmptyText(string value)
		{
			string result;
			if (value == null)
			{
				result = RuntimeInfo.Prefix;
			}
			else
			{
				result = value;
			}
			return result;
		}
		/// <summary>
		/// A null array becomes the shared RuntimeInfo.Payload reference itself, not a copy, so a
		/// caller that writes into the result writes into that shared array.
		/// </summary>
		public static byte[] OrEmptyBytes(byte[] value)
		{
			byte[] result;
			if (value == null)
			{
				result = RuntimeInfo.Payload;
			}
			else
			{
				result = value;
			}
			return result;
		}
		/// <summary>
		/// Non-null input always yields a new array of the same length, so the caller may change
		/// the copy without touching the source.
		/// </summary>
		public static byte[] CopyBytes(byte[] data)
		{
			byte[] result = default(byte[]);
			if (data != null)
			{
				result = BinaryCodec.CopyRange(data, 0, data.Length);
			}
			else
			{
				result = RuntimeInfo.Payload;
			}
			return result;
		}
		/// <summary>
		/// Clamps the range instead of throwing: offset is forced into 0..Length, a negative count
		/// becomes 0, and an over-long count is cut. For example, length 10, offset 8 and count 5
		/// gives count 2, so two bytes are returned.
		/// </summary>
		public static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] result = default(byte[]);
			if (data == null)
			{
				result = RuntimeInfo.Payload;
			}
			else
			{
				if (offset < 0)
				{
					offset = 0;
				}
				else
				{
					if (offset > data.Length)
					{
						offset = data.Length;
					}
				}
				if (count < 0)
				{
					count = 0;
				}
				else
				{
					if (offset + count > data.Length)
					{
						count = data.Length - offset;
					}
				}
				result = BinaryCodec.CopyRange(data, offset, count);
			}
			return result;
		}
		/// <summary>
		/// Assumes offset and count already lie within data, since Slice and CopyBytes clamp them
		/// before calling.
		/// </summary>
		private static byte[] CopyRange(byte[] data, int offset, int count)
		{
			byte[] array = new byte[count];
			HashtableAccessor.Copy(data, offset, array, 0, count);
			return array;
		}
		/// <summary>
		/// Decodes with format 1 through RunDecode, so a CodecException gives RuntimeInfo.Payload
		/// rather than an exception.
		/// </summary>
		internal static byte[] DecodeBase64(byte[] data)
		{
			return BinaryCodec.RunDecode(1, data);
		}
		internal static byte[] EncodeBase64(byte[] data)
		{
			// Dereferences data.Length, so null input throws here instead of reaching the codec.
			return BinaryCodec.EncodeBase64Range(data, 0, data.Length);
		}
		internal static byte[] EncodeBase64Range(byte[] data, int offset, int count)
		{
			return BinaryCodec.EncodeRange(1, data, offset, count);
		}
		/// <summary>
		/// Covers the whole array; like the other whole-array helpers, it needs non-null data.
		/// </summary>
		internal static byte[] RunDecode(int format, byte[] data)
		{
			return BinaryCodec.RunDecodeRange(format, data, 0, data.Length);
		}
		/// <summary>
		/// The order matters: the decode option, input range and format are all set on the request
		/// before Decode runs, and the output is read only after Decode has finished. A
		/// CodecException returns early, so GetDecodedOutput is never called on a failed request.
		/// </summary>
		internal static byte[] RunDecodeRange(int format, byte[] data, int offset, int count)
		{
			byte[] result = null;
			SocketRequest request = new SocketRequest(null, new object());
			request.SetDecodeOption(false);
			request.SetEncodedInput(data, offset, count);
			request.SetFormat(format);
			try
			{
				request.Decode();
			}
			catch (CodecException)
			{
				return RuntimeInfo.Payload;
			}
			result = request.GetDecodedOutput();
			return result;
		}
		/// <summary>
		/// Round trip: text goes to bytes through EncodeUtf8 (the DefaultEncoding), is encoded with
		/// the given format, and the encoded bytes go back to a string through ToText with the same
		/// encoding.
		/// </summary>
		internal static string EncodeText(int format, string text)
		{
			return BinaryCodec.ToText(BinaryCodec.EncodeBytes(format, BinaryCodec.EncodeUtf8(text)));
		}
		internal static byte[] EncodeBytes(int format, byte[] data)
		{
			return BinaryCodec.RunCodec(format, data, 0, data.Length, false);
		}
		internal static byte[] EncodeRange(int format, byte[] data, int offset, int count)
		{
			return BinaryCodec.RunCodec(format, data, offset, count, false);
		}
		/// <summary>
		/// Mirrors RunDecodeRange on the encode side. The option flag goes to SetEncodeOption, and
		/// callers in this class pass false except where they forward their own value.
		/// </summary>
		internal static byte[] RunCodec(int format, byte[] data, int offset, int count, bool option)
		{
			byte[] result = null;
			SocketRequest request = new SocketRequest(null, new object());
			request.SetEncodeOption(option);
			request.SetDecodedInput(data, offset, count);
			request.SetFormat(format);
			try
			{
				request.Encode();
			}
			catch (CodecException)
			{
				return RuntimeInfo.Payload;
			}
			result = request.GetEncodedOutput();
			return result;
		}
		/// <summary>
		/// Builds the value from count bytes starting at offset. Big-endian shifts the running
		/// value left one byte per input byte, while little-endian places byte i at bit 8*i. For
		/// example, bytes 01 02 give 0x0102 = 258 big-endian and 0x0201 = 513 little-endian. Counts
		/// above 4 shift earlier bytes out of the int.
		/// </summary>
		internal static int ReadInt32(byte[] data, int offset, int count, bool littleEndian)
		{
			int num = 0;
			int shift = 0;
			if (!littleEndian)
			{
				while (count-- > 0)
				{
					num = num << 8 | (data[offset++] & 255);
				}
			}
			else
			{
				for (shift = 0; shift < count; shift++)
				{
					num |= (int)((data[offset++] & 255) << 8 * shift);
				}
			}
			return num;
		}
		internal static int ReadInt(byte[] data, int offset, int count)
		{
			return BinaryCodec.ReadInt32(data, offset, count, false);
		}
		/// <summary>
		/// Returns the shortest little-endian byte form of value, from one to four bytes. The loop
		/// drops high zero bytes: 0x1234 tests 0xFF000000, then 0x00FF0000, and stops at
		/// 0x0000FF00, so size is 2 and the result is 34 12.
		/// </summary>
		internal static byte[] IntToBytes(int value)
		{
			byte[] array = null;
			int size = 4;
			uint mask = 4278190080u;
			// The int is widened to long with its sign, so a negative value matches the top mask
			// at once and keeps all four bytes. Zero stops at size 1 and gives a single 00 byte.
			while (size > 1 && (value & (long)((ulong)mask)) == 0L)
			{
				size--;
				mask >>= 8;
			}
			array = new byte[size];
			int index = 0;
			while (index < size)
			{
				array[index++] = (byte)value;
				value >>= 8;
			}
			return array;
		}
		/// <summary>
		/// Writes big-endian from the last index backwards, with the size first passed through
		/// CSystemTime.SmallerOf together with 4. For example, 0x1234 with size 2 gives 12 34.
		/// </summary>
		internal static byte[] IntToBytesSized(int value, int size)
		{
			size = CSystemTime.SmallerOf(size, 4, 36, 48);
			byte[] array = new byte[size];
			int index = 0;
			while (index < size)
			{
				array[size - index++ - 1] = (byte)(value & 255);
				value >>= 8;
			}
			return array;
		}
		/// <summary>
		/// Returns exactly two characters per value: a longer formatted string keeps its first two
		/// characters, and a shorter one gets a decoded prefix. Any failure along the way is
		/// rethrown as CodecException with code 202.
		/// </summary>
		internal static string ResolveName(int value)
		{
			string text = null;
			try
			{
				string hex = EnvironmentProbe.ToUpperCase(BinaryCodec.FormatInt(value), 384, 413);
				if (StringLengthHelper.GetLength(hex, 479, 474) > 2)
				{
					text = BinaryCodec.SubstringRange(hex, 0, 2);
				}
				else
				{
					if (StringLengthHelper.GetLength(hex, 196, 193) < 2)
					{
						text = FramedStage.Concat(StringDecryptor.DecodeString4(748154565), hex, 310, 307);
					}
					else
					{
						text = hex;
					}
				}
			}
			catch (Exception)
			{
				throw new CodecException(202, StringDecryptor.DecodeString2(838501811));
			}
			return text;
		}
		internal static string BytesToText(byte[] data)
		{
			return BinaryCodec.FormatHex(data, StringDecryptor.DecodeString3(1452861969));
		}
		/// <summary>
		/// Null data gives RuntimeInfo.Prefix. Otherwise each byte goes through ResolveName, the
		/// separator goes only between items and never after the last, and an empty array gives the
		/// builder's empty text.
		/// </summary>
		internal static string FormatHex(byte[] data, string separator)
		{
			TextBuilder builder = null;
			string text = null;
			if (data == null)
			{
				text = RuntimeInfo.Prefix;
			}
			else
			{
				builder = new TextBuilder();
				int i = 0;
				while (i < data.Length)
				{
					builder.Append(BinaryCodec.ResolveName(data[i]));
					if (i < data.Length - 1)
					{
						builder.Append(separator);
					}
					i++;
				}
				text = builder.ToText();
			}
			return text;
		}
		/// <summary>
		/// Unwraps using a fixed decoded label, so it only finds markers built from that label.
		/// </summary>
		public static byte[] Unprotect(byte[] data)
		{
			return BinaryCodec.UnprotectWithKey(data, StringDecryptor.DecodeString2(838501812));
		}
		/// <summary>
		/// The chain Protect → ProtectWithLength → ProtectWithKey → ProtectWithOptions fills in, in
		/// turn, 5 dashes, a decoded header block and a line length of 72.
		/// </summary>
		internal static byte[] Protect(byte[] data, string label)
		{
			return BinaryCodec.ProtectWithLength(data, label, 5);
		}
		internal static byte[] ProtectWithLength(byte[] data, string label, int dashCount)
		{
			return BinaryCodec.ProtectWithKey(data, label, dashCount, StringDecryptor.DecodeString4(748154502));
		}
		internal static byte[] ProtectWithKey(byte[] data, string label, int dashCount, string headers)
		{
			return BinaryCodec.ProtectWithOptions(data, label, dashCount, 72, headers);
		}
		/// <summary>
		/// Output order is header marker, header text, payload, line end, footer marker. Null or
		/// empty data returns RuntimeInfo.Payload without building any markers.
		/// </summary>
		internal static byte[] ProtectWithOptions(byte[] data, string label, int dashCount, int lineLength, string headers)
		{
			byte[] result = null;
			if (data == null || data.Length == 0)
			{
				result = RuntimeInfo.Payload;
			}
			else
			{
				// A null headers value gets a decoded default. A non-empty value missing the
				// expected ending gets that ending appended, so the payload starts on its own line
				// after it. An empty value is left empty.
				if (headers == null)
				{
					headers = StringDecryptor.DecryptString3(1537393799);
				}
				else
				{
					if (StringLengthHelper.GetLength(headers, 21, 16) > 0 && !BlockCipherBase.EndsWith(headers, StringDecryptor.DecodeString4(748154613), 301, 264))
					{
						headers = FramedStage.Concat(headers, StringDecryptor.DecryptString2(2062723281), 687, 682);
					}
				}
				string dashes = StringDecryptor.DecodeString(1698793354);
				string spaces = StringDecryptor.DecryptString2(2062723258);
				// The dash run gets dashCount '-' characters, and the space padding gets one ' '
				// for each step from dashCount up to 5. With dashCount 3 that is 3 dashes and 2
				// spaces; with dashCount 5 or more, no spaces are added.
				int num = 0;
				while (num < dashCount)
				{
					dashes = EnvironmentProbe.JoinValues(dashes, '-', 38, 59);
					num++;
				}
				num = dashCount;
				while (num < 5)
				{
					spaces = EnvironmentProbe.JoinValues(spaces, ' ', 497, 492);
					num++;
				}
				// The label is upper-cased in both markers, and ReadKeyBytes turns each marker
				// string into bytes with the platform-chosen encoding.
				byte[] header = BinaryCodec.ReadKeyBytes(ExceptionMessageBuilder.Concat(new string[]
				{
					dashes,
					spaces,
					StringDecryptor.DecodeString3(1452861970),
					EnvironmentProbe.ToUpperCase(label, 615, 634),
					spaces,
					dashes,
					StringDecryptor.DecodeString(1698793462)
				}, 150, 175));
				byte[] footer = BinaryCodec.ReadKeyBytes(ExceptionMessageBuilder.Concat(new string[]
				{
					dashes,
					spaces,
					StringDecryptor.DecodeString(1698793465),
					EnvironmentProbe.ToUpperCase(label, 440, 421),
					spaces,
					dashes,
					StringDecryptor.DecryptString(1421193935)
				}, 215, 238));
				// IsAscii returns true when it finds a byte above 127. Only such data is
				// re-encoded with format 1, wrapped at lineLength; other data is embedded as it
				// is. This call can throw, because it sits outside any CodecException handler.
				if (BinaryCodec.IsAscii(data))
				{
					SocketRequest request = new SocketRequest(null, new object());
					request.SetDecodedInput(data, 0, data.Length);
					request.SetFormat(1);
					request.SetLineLength(lineLength);
					request.Encode();
					data = request.GetEncodedOutput();
				}
				byte[] lineEnd;
				// The line-end bytes are left out when the data starts with RuntimeInfo.Buffer;
				// otherwise RuntimeInfo.Buffer is inserted before the footer.
				if (ByteBuffer.StartsWith(data, RuntimeInfo.Buffer))
				{
					lineEnd = RuntimeInfo.Payload;
				}
				else
				{
					lineEnd = RuntimeInfo.Buffer;
				}
				result = new ByteBuffer().AppendAllBytes(header).AppendEncodedText(headers).AppendAllBytes(data).AppendAllBytes(lineEnd).AppendAllBytes(footer).ToArray();
			}
			return result;
		}
		/// <summary>
		/// True as soon as any byte above 127 appears. Only the first SmallerOf(5000, Length) bytes
		/// are checked, so on long input a high byte past that point is not seen.
		/// </summary>
		internal static bool IsAscii(byte[] data)
		{
			bool result = false;
			int limit = CSystemTime.SmallerOf(5000, data.Length, 456, 476);
			for (int i = 0; i < limit; i++)
			{
				if (data[i] > 127)
				{
					result = true;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Looks for the header marker in data. If it is missing, the bytes are read as text and
		/// used as a file path; if that file exists, its whole contents replace data. The bytes
		/// between header and footer are then returned, decoded with format 1 when no byte above
		/// 127 is found.
		/// </summary>
		internal static byte[] UnprotectWithKey(byte[] data, string label)
		{
			byte[] result;
			if (data == null || data.Length == 0)
			{
				result = RuntimeInfo.Payload;
			}
			else
			{
				byte[] header = BinaryCodec.ReadKeyBytes(HelperElement.Concatenate(StringDecryptor.GetText(1768585044), EnvironmentProbe.ToUpperCase(label, 950, 939), StringDecryptor.DecodeString2(838501813), 84, 95));
				byte[] footer = BinaryCodec.ReadKeyBytes(HelperElement.Concatenate(StringDecryptor.DecryptString(1421193934), EnvironmentProbe.ToUpperCase(label, 398, 403), StringDecryptor.DecodeString(1698793464), 86, 93));
				ByteBuffer buffer = new ByteBuffer();
				buffer.AppendBytes(data);
				int start = buffer.IndexOfBytes(header);
				if (start == -1)
				{
					CryptBlockReader file = new CryptBlockReader(BinaryCodec.ToText(data));
					if (file.Exists())
					{
						FileReadStream stream = null;
						try
						{
							stream = new FileReadStream(file);
							// Sizes the array from the file length and reads until Read returns 0,
							// because a single Read call may return fewer bytes than asked for.
							data = new byte[(int)file.Length()];
							int read = 0;
							int offset = 0;
							while ((read = stream.Read(data, offset, data.Length - offset)) > 0)
							{
								offset += read;
							}
							stream.Close();
							buffer = new ByteBuffer();
							buffer.AppendBytes(data);
						}
						catch (IOException)
						{
							return RuntimeInfo.Payload;
						}
					}
					// Runs again in both cases, so when no file was read the same buffer is
					// searched a second time.
					start = buffer.IndexOfBytes(header);
				}
				// If no header is found anywhere, extraction starts at byte 0. If one is found, it
				// starts just past the header.
				if (start < 0)
				{
					start = 0;
				}
				else
				{
					start += header.Length;
				}
				int end = buffer.IndexOfFrom(footer, start);
				// A footer index below start (such as -1 for not found) means everything from
				// start to the end of data is taken.
				if (end < start)
				{
					end = data.Length;
				}
				data = BinaryCodec.Slice(data, start, end - start);
				if (!BinaryCodec.IsAscii(data))
				{
					data = BinaryCodec.DecodeBase64(data);
				}
				result = data;
			}
			return result;
		}
		/// <summary>
		/// Unwraps both inputs before comparing, so two different wrappings of the same payload
		/// compare equal.
		/// </summary>
		internal static bool SameBytes(byte[] first, byte[] second)
		{
			return ByteBuffer.SequenceEquals(BinaryCodec.Unprotect(first), BinaryCodec.Unprotect(second));
		}
		/// <summary>
		/// Two nulls are equal, and a single null never equals anything. Otherwise the lengths must
		/// match and the bytes are compared in order, stopping at the first difference.
		/// </summary>
		internal static bool SameBytesCheck(byte[] first, byte[] second)
		{
			bool result = false;
			if (first == null && second == null)
			{
				result = true;
			}
			else if (first != null && second != null && first.Length == second.Length)
			{
				result = true;
				for (int i = 0; i < first.Length; i++)
				{
					if (first[i] != second[i])
					{
						result = false;
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Always moves past value: 10 with multiple 4 gives 10 + (4 - 2) = 12, but 8 also gives 8
		/// + (4 - 0) = 12. A multiple of 0 throws DivideByZeroException.
		/// </summary>
		public static int RoundUpToMultiple(int value, int multiple)
		{
			return value + (multiple - value % multiple);
		}
		public static string JoinStrings(string separator, string[] values)
		{
			return BinaryCodec.JoinStringsRange(separator, values, 0, (values != null) ? values.Length : 0);
		}
		/// <summary>
		/// end is first passed through SmallerOf with values.Length. The separator is written
		/// before each item except the one at the original start index, and start &gt;= end gives
		/// the builder's empty text.
		/// </summary>
		public static string JoinStringsRange(string separator, string[] values, int start, int end)
		{
			string result = null;
			if (values != null)
			{
				end = CSystemTime.SmallerOf(end, values.Length, 602, 590);
				TextBuilder builder = new TextBuilder();
				int first = start;
				while (start < end)
				{
					if (start != first)
					{
						builder.Append(separator);
					}
					builder.Append(values[start]);
					start++;
				}
				result = builder.ToText();
			}
			else
			{
				result = RuntimeInfo.Prefix;
			}
			return result;
		}
		/// <summary>
		/// Scans each character against every separator character. Each piece between separators is
		/// trimmed of blank characters when trim is set, then added if it is non-empty or keepEmpty
		/// is set. Text after the last separator is added as one piece only when some remains. With
		/// trim on, "a, b,," gives a and b, plus one empty piece when keepEmpty is true.
		/// </summary>
		public static string[] SplitString(string text, string separators, bool trim, bool keepEmpty)
		{
			string[] result = null;
			if (text == null || StringLengthHelper.GetLength(text, 910, 907) == 0)
			{
				result = new string[0];
			}
			else
			{
				char[] chars = HmacVariantA.StringToChars(text, 150, 202);
				char[] separatorChars = HmacVariantA.StringToChars(separators, 606, 514);
				ObjectList parts = new ObjectList();
				int start = 0;
				for (int i = 0; i < chars.Length; i++)
				{
					for (int k = 0; k < separatorChars.Length; k++)
					{
						if (chars[i] == separatorChars[k])
						{
							int from = start;
							int to = i;
							if (trim)
							{
								while (from < to && KeyPair.IsBlankChar(chars[from], 819, 797))
								{
									from++;
								}
								while (from < to && KeyPair.IsBlankChar(chars[to - 1], 264, 294))
								{
									to--;
								}
							}
							if (from != to || keepEmpty)
							{
								ListHelper.AddItem(parts, BinaryCodec.SubstringRange(text, from, to), 859, 883);
							}
							// Resets start past the separator and breaks out of the inner loop, so
							// a character that appears twice in separators still splits only once.
							start = i + 1;
							break;
						}
					}
				}
				if (start < StringLengthHelper.GetLength(text, 530, 535))
				{
					parts.Add(BinaryCodec.SubstringFrom(text, start));
				}
				result = (string[])parts.ToArray(typeof(string));
			}
			return result;
		}
		public static string[] SplitStringIgnoreEmpty(string text, string separators, bool trim)
		{
			return BinaryCodec.SplitString(text, separators, trim, false);
		}
		public static string[] SplitStringDefault(string text, string separators)
		{
			return BinaryCodec.SplitStringIgnoreEmpty(text, separators, false);
		}
		/// <summary>
		/// Linear search using BufferFinalizer.AreEqual; returns the first matching index, or -1
		/// when the loop reaches the end.
		/// </summary>
		public static int IndexOfObject(object[] items, object value)
		{
			int index = 0;
			while (index < items.Length && !BufferFinalizer.AreEqual(value, items[index], 492, 509))
			{
				index++;
			}
			int result;
			if (index != items.Length)
			{
				result = index;
			}
			else
			{
				result = -1;
			}
			return result;
		}
		public static bool ContainsObject(object[] items, object value)
		{
			return BinaryCodec.IndexOfObject(items, value) >= 0;
		}
		/// <summary>
		/// Upper-cases only the first character and appends the rest unchanged.
		/// </summary>
		public static string BuildPair(string text)
		{
			string first = BinaryCodec.SubstringRange(text, 0, 1);
			string upper = EnvironmentProbe.ToUpperCase(first, 167, 186);
			return FramedStage.Concat(upper, BinaryCodec.SubstringFrom(text, 1), 637, 632);
		}
		/// <summary>
		/// Writes value big-endian into length bytes, encodes them with format 8, and turns the
		/// result into text with the default encoding.
		/// </summary>
		internal static string LongToText(long value, int length)
		{
			byte[] array = BinaryCodec.LongToBytes(value, length);
			return BinaryCodec.ToText(BinaryCodec.EncodeBytes(8, array));
		}
		internal static string LongToTextWithOptions(long value, int length, bool option)
		{
			return BinaryCodec.ToText(SocketRequest.EncodeBytes(BinaryCodec.LongToBytes(value, length), option));
		}
		public static char CharAt(TextBuilder builder, int index)
		{
			return builder.CharAt(index);
		}
		/// <summary>
		/// Takes start and end positions and converts them to the start/length form that
		/// TextBuilder.Substring expects.
		/// </summary>
		public static string SubstringOf(TextBuilder builder, int start, int end)
		{
			return builder.Substring(start, end - start);
		}
		public static string SuffixOf(TextBuilder builder, int start)
		{
			return BinaryCodec.SubstringOf(builder, start, builder.Length);
		}
		public static string SubstringFrom(string text, int start)
		{
			return CertificateObjectBuilder.TrimPrefix(text, start, 572, 594);
		}
		/// <summary>
		/// end is exclusive; CutText receives the length end - start.
		/// </summary>
		public static string SubstringRange(string text, int start, int end)
		{
			return Md4Hash.CutText(text, start, end - start, 726, 765);
		}
		public static bool TextEquals(string first, string second)
		{
			return BinaryCodec.CompareText(first, second) == 0;
		}
		public static int CompareText(string first, string second)
		{
			return TextComparer.Compare(first, second, true, 73, 100);
		}
		/// <summary>
		/// A null or empty encoding name falls back to DefaultPrimaryKey. Any failure in looking up
		/// the encoding or decoding is rethrown as CodecException with the original exception
		/// inside.
		/// </summary>
		internal static string DecodeWithEncoding(byte[] data, int offset, int count, string encodingName)
		{
			string result;
			try
			{
				if (encodingName == null || StringLengthHelper.GetLength(encodingName, 471, 466) == 0)
				{
					encodingName = BinaryCodec.DefaultPrimaryKey;
				}
				Encoding encoding = AsyncInvoker.GetEncoding(encodingName, 198, 129);
				result = CryptoWriteStream.DecodeString(encoding, data, offset, count, 1004, 983);
			}
			catch (Exception inner)
			{
				throw new CodecException(inner);
			}
			return result;
		}
		/// <summary>
		/// DecodeWithEncoding already throws CodecException, so a failure here arrives wrapped a
		/// second time.
		/// </summary>
		internal static string DecodeSafe(byte[] data, string encodingName)
		{
			try
			{
				return BinaryCodec.DecodeWithEncoding(data, 0, data.Length, encodingName);
			}
			catch (Exception inner)
			{
				throw new CodecException(inner);
			}
		}
		internal static string ToText(byte[] data)
		{
			return BinaryCodec.DecodeRange(data, 0, data.Length);
		}
		internal static Encoding DefaultEncoding()
		{
			return SymmetricTransformBase.ResolveEncoding(469, 410);
		}
		internal static string DecodeRange(byte[] data, int offset, int count)
		{
			return CryptoWriteStream.DecodeString(BinaryCodec.DefaultEncoding(), data, offset, count, 848, 875);
		}
		internal static string DecodePlatformText(byte[] data)
		{
			return BinaryCodec.DecodePlatformRange(data, 0, data.Length);
		}
		/// <summary>
		/// Picks the encoding name by platform: PrimaryKey on WinCE, SecondaryKey everywhere else.
		/// </summary>
		internal static string DecodePlatformRange(byte[] data, int offset, int count)
		{
			string result = null;
			if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(731, 710), 113, 109) == PlatformID.WinCE)
			{
				result = BinaryCodec.DecodeWithEncoding(data, offset, count, BinaryCodec.PrimaryKey);
			}
			else
			{
				result = BinaryCodec.DecodeWithEncoding(data, offset, count, BinaryCodec.SecondaryKey);
			}
			return result;
		}
		/// <summary>
		/// Despite the name, this only encodes text to bytes. With no encoding name it uses
		/// EncodeUtf8 (the DefaultEncoding); otherwise it looks up the named encoding. Failures are
		/// wrapped in CodecException.
		/// </summary>
		internal static byte[] ReadProtectedFile(string text, string encodingName)
		{
			byte[] result;
			try
			{
				if (encodingName == null || StringLengthHelper.GetLength(encodingName, 665, 668) == 0)
				{
					result = BinaryCodec.EncodeUtf8(text);
				}
				else
				{
					result = EncodingHelper.GetBytes(AsyncInvoker.GetEncoding(encodingName, 646, 705), text, 128, 248);
				}
			}
			catch (Exception inner)
			{
				throw new CodecException(inner);
			}
			return result;
		}
		internal static byte[] EncodeUtf8(string text)
		{
			return EncodingHelper.GetBytes(BinaryCodec.DefaultEncoding(), text, 433, 457);
		}
		/// <summary>
		/// Chooses the encoding name the same way as DecodePlatformRange and then encodes the text
		/// through ReadProtectedFile, so marker bytes and platform text use matching encodings.
		/// </summary>
		internal static byte[] ReadKeyBytes(string text)
		{
			byte[] result = null;
			if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(471, 458), 161, 189) == PlatformID.WinCE)
			{
				result = BinaryCodec.ReadProtectedFile(text, BinaryCodec.PrimaryKey);
			}
			else
			{
				result = BinaryCodec.ReadProtectedFile(text, BinaryCodec.SecondaryKey);
			}
			return result;
		}
		internal static byte[] EncodeKey(string text)
		{
			return EncodingHelper.GetBytes(ParsedDocument.GetEncoding(909, 968), text, 802, 858);
		}
		internal static string FormatInt(int value)
		{
			return CSystemCrypto.FormatInteger(ref value, StringDecryptor.GetText(1768585045), 745, 651);
		}
		internal static long ParseHexLong(string text)
		{
			return RecordSession.ParseInteger(text, NumberStyles.HexNumber, 964, 961);
		}
		internal static long ParseHexLongAlt(string text)
		{
			return StringSplitter.ParseLong(text, NumberStyles.HexNumber, 851, 855);
		}
		internal static char[] ToCharArray(string text)
		{
			return HmacVariantA.StringToChars(FramedStage.Concat(text, StringDecryptor.DecryptText(226261304), 531, 534), 5, 89);
		}
		public static int ReadUInt32(byte[] data, int offset)
		{
			return (int)BinaryCodec.ReadBigEndianLong(data, offset, 4);
		}
		/// <summary>
		/// Reads up to count bytes big-endian, stopping early at the end of the array. For example,
		/// 01 02 with count 4 gives 0x0102, not an error.
		/// </summary>
		public static long ReadBigEndianLong(byte[] data, int offset, int count)
		{
			long num = 0L;
			while (count > 0 && offset < data.Length)
			{
				num = (num << 8 | (long)(data[offset++] & 255));
				count--;
			}
			return num;
		}
		/// <summary>
		/// Reads bytes from the last one in the range back to the first, so the result is
		/// little-endian: 01 02 gives 0x0201. If offset + count runs past the array, the loop never
		/// starts and 0 is returned.
		/// </summary>
		public static long ReadTrailingLong(byte[] data, int offset, int count)
		{
			long num = 0L;
			while (count > 0 && offset + count <= data.Length)
			{
				num = (num << 8 | (long)(data[offset + count - 1] & 255));
				count--;
			}
			return num;
		}
		public static byte[] IntToFourBytes(int value)
		{
			return BinaryCodec.LongToBytes((long)value, 4);
		}
		public static byte[] LongToEightBytes(long value)
		{
			return BinaryCodec.LongToBytes(value, 8);
		}
		public static byte[] LongToBytes(long value, int length)
		{
			byte[] array = new byte[length];
			BinaryCodec.WriteLongBigEndian(value, array, 0, length);
			return array;
		}
		/// <summary>
		/// Fills from the last position backwards, so the low byte lands at offset + count - 1. For
		/// example, 0x0102 in 4 bytes gives 00 00 01 02. A negative value puts FF in the bytes
		/// above its 8 bytes, because the right shift keeps the sign.
		/// </summary>
		public static void WriteLongBigEndian(long value, byte[] target, int offset, int count)
		{
			for (int i = offset + count - 1; i >= offset; i--)
			{
				target[i] = (byte)(value & 255L);
				value >>= 8;
			}
		}
		/// <summary>
		/// Same byte values as WriteLongBigEndian but in the opposite order, low byte first at
		/// offset.
		/// </summary>
		public static void WriteLongLittleEndian(long value, byte[] target, int offset, int count)
		{
			for (int i = offset; i < offset + count; i++)
			{
				target[i] = (byte)(value & 255L);
				value >>= 8;
			}
		}
		/// <summary>
		/// Every value except the last is followed by separator; the last is followed by a decoded
		/// string instead.
		/// </summary>
		public static string JoinWithSeparator(string[] values, string separator)
		{
			TextBuilder builder = new TextBuilder();
			for (int i = 0; i < values.Length; i++)
			{
				builder.Append(FramedStage.Concat(values[i], (i < values.Length - 1) ? separator : StringDecryptor.DecryptString3(1537393799), 448, 453));
			}
			string result = builder.ToText();
			return result;
		}

		/// <summary>
		/// Static initializers run in textual order, so each field below can use only the fields
		/// declared above it.
		/// </summary>
		internal static string DefaultKey = StringDecryptor.DecodeString2(838501814);

		internal static string EmptyValue = RuntimeInfo.Prefix;

		internal static string PrimaryKey = StringDecryptor.DecodeString2(838501815);

		internal static string SecondaryKey = StringDecryptor.DecodeString2(838501816);

		internal static string TertiaryKey = StringDecryptor.DecodeString2(838501817);

		internal static string QuaternaryKey = StringDecryptor.DecodeString2(838501818);

		/// <summary>
		/// Takes the value EmptyValue already holds, which works because EmptyValue is declared
		/// first.
		/// </summary>
		internal static string FallbackValue = EmptyValue;

		/// <summary>
		/// Used as the encoding name when DecodeWithEncoding gets no name, and it starts with the
		/// same value as PrimaryKey.
		/// </summary>
		internal static string DefaultPrimaryKey = PrimaryKey;

		/// <summary>
		/// Calls ReadKeyBytes, which reads PrimaryKey and SecondaryKey as encoding names. Moving
		/// these fields above those declarations would pass a null name, and ReadProtectedFile
		/// would then fall back to EncodeUtf8 and give different bytes.
		/// </summary>
		internal static byte[] PrimaryKeyBytes = BinaryCodec.ReadKeyBytes(StringDecryptor.DecodeString2(838501819));

		internal static byte[] SecondaryKeyBytes = BinaryCodec.ReadKeyBytes(StringDecryptor.Decode(1153487645));
	}
}

/*
 * Converts header text to and from RFC 2047 encoded words and holds the charset pair used for
 * message bytes. EncodeHeaderCore groups a header into runs by the charset each character needs
 * and passes each run to AppendEncodedWord. AppendEncodedWord writes plain words or base64 encoded
 * words through AppendFolded, so long lines fold at whitespace. SetMode fills charset, used to
 * decode incoming bytes, and encodingCharset, used to encode outgoing text. Later setters and
 * parsers change them until ReapplyMode restores the mode defaults.
 */
using System;

namespace PowerShellServer.core
{
	internal class MimeCharsetEncoder : ByteUtilities
	{
		private static ObjectList defaultCharsets;
		private int mode;
		/// <summary>
		/// Null in mode 0, which makes decoding use the default decoder and makes ParseCharset
		/// return at once.
		/// </summary>
		private string charset;
		/// <summary>
		/// Null or empty makes GetBytes use the default encoder, and null makes
		/// EncodeHeaderWithCharset use the plain charset.
		/// </summary>
		private string encodingCharset;
		private ObjectList acceptedCharsets = new ObjectList();

		static MimeCharsetEncoder()
		{
			defaultCharsets = new ObjectList();
			defaultCharsets.Append(ByteUtilities.PlainCharset);
			defaultCharsets.Append(ByteUtilities.AsciiCharset);
		}

		/// <summary>
		/// With detectMode false no mode is applied until SetMode is called, so both charset fields
		/// stay null.
		/// </summary>
		public MimeCharsetEncoder(bool detectMode)
		{
			if(detectMode){
				if(ByteUtilities.GetDefaultEncoding().CodePage == 932){
					this.SetMode(1);
				} else {
					this.SetMode(0);
				}
			}
		}

		public MimeCharsetEncoder() : this(true)
		{
		}

		internal void SetMode(int value)
		{
			// Values outside 0..1, such as 5 or -1, become 0; every call overwrites both charset
			// fields with the mode's defaults.
			mode = (value >= 0 && value < 2) ? value : 0;
			acceptedCharsets = new ObjectList();
			switch(mode){
			case 0:
				encodingCharset = charset = null;
				acceptedCharsets.Append(ByteUtilities.PlainCharset);
				acceptedCharsets.Append(ByteUtilities.AsciiCharset);
				break;
			case 1:
				encodingCharset = ByteUtilities.Iso2022JpCharset;
				charset = ByteUtilities.JapaneseCharset;
				acceptedCharsets.Append(ByteUtilities.PlainCharset);
				acceptedCharsets.Append(ByteUtilities.AsciiCharset);
				acceptedCharsets.Append(ByteUtilities.Iso2022JpCharset);
				break;
			}
		}

		internal int GetMode()
		{
			return mode;
		}

		internal void ReapplyMode()
		{
			this.SetMode(mode);
		}

		internal string GetContentType()
		{
			string result = charset == null ? EnvironmentInfo.EmptyString : charset;
			// Charset A with encoding B gives A/B; A with A, or with an empty encoding, gives just
			// A. ParseContentType splits A/B back into the two fields.
			if(encodingCharset != null && encodingCharset.Length > 0 && !result.Equals(encodingCharset)){
				if(result.Length > 0) result += "/";
				result += encodingCharset;
			}
			return result;
		}

		internal void ParseContentType(string value)
		{
			if(value == null){
				value = EnvironmentInfo.EmptyString;
			}
			int slash = value.IndexOf("/");
			charset = slash == -1 ? value : ByteUtilities.Substring(value, 0, slash);
			encodingCharset = slash == -1 ? value : ByteUtilities.Substring(value, slash + 1);
		}

		internal string GetCharset()
		{
			return charset == null ? EnvironmentInfo.EmptyString : charset;
		}

		internal void SetCharset(string value)
		{
			charset = value;
		}

		internal void SetEncoding(string value)
		{
			encodingCharset = value == null ? EnvironmentInfo.EmptyString : value;
		}

		internal string GetEncoding()
		{
			return encodingCharset == null ? EnvironmentInfo.EmptyString : encodingCharset;
		}

		private static string CharsetForChar(char c)
		{
			// Masking with 0xFF80 is nonzero for every character from U+0080 up, so 'é' (0xE9)
			// needs UTF-8 while 'A' (0x41) stays plain.
			return (c & 0xFF80) != 0 ? "UTF-8" : ByteUtilities.PlainCharset;
		}

		internal string EncodeHeader(string text, int maxLineLength)
		{
			return EncodeHeaderCore("", text, maxLineLength, ByteUtilities.PlainCharset);
		}

		internal string EncodeHeaderWithCharset(string prefix, string text, int maxLineLength)
		{
			return EncodeHeaderCore(prefix, text, maxLineLength, encodingCharset == null ? ByteUtilities.PlainCharset : encodingCharset);
		}

		/// <summary>
		/// Appends the bytes and returns the current line's new length. Past maxLineLength the
		/// buffer is folded by putting CRLF before its last space or tab, so the continuation line
		/// starts with that whitespace. Example: buffer 'aaaa bbbb' (length 9), limit 10, append '
		/// cc': length 12, fold before ' cc', new length 3.
		/// </summary>
		private static int AppendFolded(ByteBuffer buffer, byte[] bytes, int lineLength, int maxLineLength)
		{
			buffer.Append(bytes);
			lineLength += bytes.Length;
			if(lineLength > maxLineLength){
				int breakAt = Math.Max(buffer.LastIndexOf(EnvironmentInfo.SpaceByteArray), buffer.LastIndexOf(EnvironmentInfo.TabByteArray));
				if(breakAt < 0) return lineLength;
				int index = breakAt - 1;
				while(index > 0){
					byte current = buffer.GetByte(index);
					// Only whitespace back to a line break: folding would leave a blank line, so
					// the line stays long.
					if(current == 10 || current == 13) return lineLength;
					if(current != 9 && current != 32) break;
					index--;
				}
				byte[] tail = buffer.SliceFrom(breakAt);
				buffer.Truncate(breakAt).Append(EnvironmentInfo.CrLfByteArray).Append(tail);
				lineLength = tail.Length;
			}
			return lineLength;
		}

		/// <summary>
		/// Writes one run in one charset, measuring the current line from the last CRLF in the
		/// buffer. Plain and ASCII runs are cut into words that keep their leading whitespace and
		/// are folded one by one; other runs become =?charset?B?...?= words.
		/// </summary>
		private static void AppendEncodedWord(ByteBuffer buffer, string text, string wordCharset, string previousCharset, int maxLineLength)
		{
			int lineStart = buffer.LastIndexOf(EnvironmentInfo.CrLfByteArray) + 2;
			if(lineStart == 1) lineStart = 0;
			int lineLength = buffer.GetCount() - lineStart;
			if(wordCharset.Equals(ByteUtilities.PlainCharset) || wordCharset.Equals(ByteUtilities.AsciiCharset)){
				TextBuilder word = new TextBuilder();
				for(int i = 0; i < text.Length; i++){
					char c = text[i];
					if(c == ' ' || c == '\t' || c == '\r' || c == '\n'){
						lineLength = AppendFolded(buffer, ByteUtilities.ToBytes(word.ToText()), lineLength, maxLineLength);
						word = new TextBuilder(c + EnvironmentInfo.EmptyString);
					} else {
						word.AppendChar(c);
					}
				}
				AppendFolded(buffer, ByteUtilities.ToBytes(word.ToText()), lineLength, maxLineLength);
			} else {
				ByteBuffer encoded = new ByteBuffer();
				Base64Converter converter = new Base64Converter(null, new object());
				converter.SetFormat(1);
				converter.SetLineBreaks(false);
				int position = 0;
				// After a plain run a leading space or tab is written raw, outside the encoded
				// word; after an encoded run the first word gets a leading space instead, so the
				// two encoded words stay apart.
				if(previousCharset.Equals(ByteUtilities.PlainCharset)){
					char c = text[position];
					if(c == ' ' || c == '\t'){
						position++;
						lineLength = AppendFolded(buffer, new byte[] { (byte)c }, lineLength, maxLineLength);
					}
				} else {
					encoded.Assign(EnvironmentInfo.SpaceByteArray);
				}
				byte[] prefix = ByteUtilities.ToBytes("=?" + wordCharset + "?B?");
				byte[] suffix = ByteUtilities.ToBytes("?=");
				int overhead = prefix.Length + suffix.Length;
				// Budget before base64 expansion: with limit 76 and charset UTF-8 the overhead is
				// 12, so (76 - 4 - 12) * 3 / 4 = 45.
				maxLineLength = (maxLineLength - 4 - overhead) * 3 / 4;
				while(position < text.Length){
					try {
						int room = maxLineLength - lineLength;
						// Under 16 left: measure from the last whitespace, where AppendFolded will
						// fold, and failing that use almost the whole budget.
						if(room < 16){
							int breakAt = Math.Max(buffer.LastIndexOf(EnvironmentInfo.SpaceByteArray), buffer.LastIndexOf(EnvironmentInfo.TabByteArray));
							room = maxLineLength - (buffer.GetCount() - breakAt);
						}
						if(room < 16){
							room = maxLineLength - 1;
						}
						// Budget 45 on a fresh line gives 45 * 3 / 4 / 2 = 16 characters, cut to
						// 14 when more text follows.
						int end = position + room * 3 / 4 / 2;
						if(end > text.Length){
							end = text.Length;
						} else {
							end -= 2;
						}
						converter.SetDecodedData(ByteUtilities.Encode(ByteUtilities.Substring(text, position, end), wordCharset));
						converter.Encode();
						byte[] data = converter.GetEncodedData();
						encoded.Append(prefix, 0, prefix.Length);
						encoded.Append(data, 0, data.Length);
						encoded.Append(suffix, 0, suffix.Length);
						if(end < text.Length) encoded.Append(EnvironmentInfo.CrLfByteArray, 0, EnvironmentInfo.CrLfByteArray.Length);
						lineLength = AppendFolded(buffer, encoded.ToArray(), lineLength, maxLineLength);
						position = end;
						encoded.Assign(EnvironmentInfo.SpaceByteArray);
					} catch(Exception){
						break;
					}
				}
			}
		}

		/// <summary>
		/// Tracks pending, the text committed to currentCharset, and word, the current word with
		/// its leading whitespace. A charset switch flushes pending under the old charset but keeps
		/// word, so a word with one non-ASCII character is encoded whole. With preferred UTF-8, 'Hi
		/// José' writes 'Hi' plain, then ' José' as one UTF-8 run whose space stays raw.
		/// </summary>
		private static string EncodeHeaderCore(string prefix, string text, int maxLineLength, string preferredCharset)
		{
			ByteBuffer output = new ByteBuffer();
			output.Append(prefix);
			string pending = EnvironmentInfo.EmptyString;
			string word = EnvironmentInfo.EmptyString;
			string wordCharset = ByteUtilities.PlainCharset;
			string currentCharset = ByteUtilities.PlainCharset;
			string previousCharset = ByteUtilities.PlainCharset;
			for(int i = 0; i < text.Length; i++){
				char c = text[i];
				if(c == '\r' || c == '\n') c = ' ';
				if(c == ' ' || c == '\t'){
					pending += word;
					word = c + EnvironmentInfo.EmptyString;
					wordCharset = ByteUtilities.PlainCharset;
				} else if(c == '"'){
					// An unescaped quote flushes everything, is written as plain text and restarts
					// all charsets as plain; after a backslash it stays in the word.
					if(!word.EndsWith("\\")){
						pending += word;
						if(pending.Length > 0) AppendEncodedWord(output, pending, currentCharset, previousCharset, maxLineLength);
						pending = EnvironmentInfo.EmptyString;
						AppendEncodedWord(output, "\"", ByteUtilities.PlainCharset, currentCharset, maxLineLength);
						string plain = ByteUtilities.PlainCharset;
						previousCharset = plain;
						currentCharset = plain;
						wordCharset = plain;
						word = EnvironmentInfo.EmptyString;
					} else {
						word = word + c;
					}
				} else {
					string neededCharset = CharsetForChar(c);
					if(!neededCharset.Equals(wordCharset)){
						if(neededCharset.Equals(currentCharset)){
							wordCharset = neededCharset;
						} else if(!currentCharset.Equals(preferredCharset) && preferredCharset.Length > 0){
							if(pending.Length > 0) AppendEncodedWord(output, pending, currentCharset, previousCharset, maxLineLength);
							pending = EnvironmentInfo.EmptyString;
							previousCharset = currentCharset;
							wordCharset = currentCharset = preferredCharset;
						} else if(!neededCharset.Equals(ByteUtilities.PlainCharset) && preferredCharset.Length == 0){
							if(pending.Length > 0) AppendEncodedWord(output, pending, currentCharset, previousCharset, maxLineLength);
							pending = EnvironmentInfo.EmptyString;
							previousCharset = currentCharset;
							wordCharset = currentCharset = neededCharset;
						}
					}
					word = word + c;
				}
			}
			pending += word;
			AppendEncodedWord(output, pending, currentCharset, previousCharset, maxLineLength);
			return ByteUtilities.ToText(output.ToArray());
		}

		/// <summary>
		/// Copies the text between encoded words, trimmed after the first piece so whitespace
		/// between adjacent words disappears, and appends each decoded word; a word that fails to
		/// decode is dropped. The result is then scanned for ISO-2022-JP escape runs, which are
		/// decoded again with Iso2022JpCharset.
		/// </summary>
		internal string DecodeHeader(string text)
		{
			string result = EnvironmentInfo.EmptyString;
			int start = 0;
			Base64Converter converter = new Base64Converter(null, new object());
			while(true){
				int begin = text.IndexOf("=?", start);
				if(begin == -1) break;
				begin += 2;
				int finish = text.IndexOf("?=", begin);
				if(finish == -1) break;
				string plain = ByteUtilities.Substring(text, start, begin - 2);
				result += result.Length > 0 ? plain.Trim() : plain;
				int methodStart = text.IndexOf("?", begin);
				if(methodStart == -1) break;
				string wordCharset = ByteUtilities.Substring(text, begin, methodStart);
				methodStart++;
				int dataStart = text.IndexOf("?", methodStart);
				if(dataStart == -1) break;
				string method = ByteUtilities.Substring(text, methodStart, dataStart);
				dataStart++;
				start = text.IndexOf("?=", dataStart);
				string data = ByteUtilities.Substring(text, dataStart, start);
				try {
					converter.SetEncodedData(ByteUtilities.ToBytes(data));
					// B selects format 1; any other method selects 2, where underscores become
					// spaces as in the Q encoding.
					int format = ByteUtilities.EqualsIgnoreCase(method, "b") ? 1 : 2;
					converter.SetFormat(format);
					converter.Decode(1);
					string decoded = ByteUtilities.Decode(converter.GetDecodedData(), wordCharset);
					if(format == 2){
						decoded = decoded.Replace('_', ' ');
					}
					result += decoded;
				} catch(Exception){
				}
				start += 2;
				if(text.IndexOf(" ", start) == start) start++;
			}
			result += ByteUtilities.Substring(text, start);

			string decodedText = EnvironmentInfo.EmptyString;
			int end = 0;
			while(true){
				// A run opens with ESC $ @ (searched first) or ESC $ B and closes with ESC ( B or
				// ESC ( J; end moves 3 past the closer so the closer is decoded with the run.
				int escapeStart = result.IndexOf("\u001B$@", end);
				if(escapeStart == -1) escapeStart = result.IndexOf("\u001B$B", end);
				if(escapeStart == -1) break;
				int escapeEnd = result.IndexOf("\u001B(B", escapeStart);
				if(escapeEnd == -1) escapeEnd = result.IndexOf("\u001B(J", escapeStart);
				if(escapeEnd == -1) break;
				decodedText += ByteUtilities.Substring(result, end, escapeStart);
				end = escapeEnd + 3;
				try {
					decodedText += ByteUtilities.Decode(ByteUtilities.ToBytes(ByteUtilities.Substring(result, escapeStart, end)), ByteUtilities.Iso2022JpCharset);
				} catch(Exception){
				}
			}
			if(end < result.Length){
				decodedText += ByteUtilities.Substring(result, end);
			}
			return decodedText.Trim();
		}

		internal string GetStringFromRange(byte[] data, int offset, int count)
		{
			return !(charset == null || charset.Length <= 0) ? ByteUtilities.Decode(data, offset, count, charset) : ByteUtilities.ToText(data, offset, count);
		}

		internal string DecodeBytes(byte[] data)
		{
			return !(charset == null || charset.Length <= 0) ? ByteUtilities.Decode(data, charset) : ByteUtilities.DecodeDefault(data);
		}

		internal byte[] GetBytes(string text)
		{
			return !(encodingCharset == null || encodingCharset.Length <= 0) ? ByteUtilities.Encode(text, encodingCharset) : ByteUtilities.EncodeDefault(text);
		}

		/// <summary>
		/// Example: text/plain; charset="utf8"; format=flowed yields the value up to the next
		/// semicolon, trimmed and unquoted, and utf8 in any letter case is stored as UTF-8.
		/// </summary>
		internal void ParseCharset(string contentType)
		{
			if(charset == null) return;
			int index = contentType.ToLower().IndexOf("charset");
			if(index == -1) return;
			index = contentType.IndexOf("=", index);
			if(index == -1) return;
			int valueStart = index + 1;
			index = contentType.IndexOf(";", valueStart);
			charset = index == -1 ? ByteUtilities.Substring(contentType, valueStart) : ByteUtilities.Substring(contentType, valueStart, index);
			charset = charset.Trim();
			if(charset.StartsWith("\"")) charset = ByteUtilities.Substring(charset, 1);
			if(charset.EndsWith("\"")) charset = ByteUtilities.Substring(charset, 0, charset.Length - 1);
			if(charset.ToLower().Equals("utf8")) charset = "UTF-8";
		}

		/// <summary>
		/// Dot-stuffs message data: a leading dot and every dot right after a newline are doubled,
		/// so a, newline, .b becomes a, newline, ..b.
		/// </summary>
		internal static ByteBuffer DotStuff(ByteBuffer data)
		{
			int start = 0;
			int index;
			byte[] dot = ByteUtilities.ToBytes(".");
			byte[] newlineDot = ByteUtilities.ToBytes("\n.");
			ByteBuffer result = new ByteBuffer();
			if(data.IndexOf(dot) == 0){
				result.Append(dot).Append(dot);
				start = 1;
			}
			while((index = data.IndexOf(newlineDot, start)) >= 0){
				result.Append(data.Slice(start, index)).Append(newlineDot).Append(dot);
				start = index + 2;
			}
			return result.Append(data.Slice(start, data.GetCount()));
		}
	}
}

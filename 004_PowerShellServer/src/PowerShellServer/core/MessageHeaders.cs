/*
 * Parses a block of message header lines into an ObjectList of HeaderField name/value pairs, and
 * writes such a list back out as text. Lines that begin with a space or tab are continuation lines
 * and are joined to the header line above them. StringSplitter cuts a string into tokens at a
 * separator. AddressTokenizer splits a comma-separated address list into display-name and address
 * pairs, which AddEntries stores as MailAddress items tagged with a kind.
 */
using System;

	
	namespace PowerShellServer.core
	{
		
		/// <summary>
		/// Holds the raw header text and the fields parsed from it. HeaderCount, GetName and
		/// GetValue read only what the last Parse produced.
		/// </summary>
		internal class MessageHeaders
		{
			private static bool isWhiteSpace(char c) {return (c == ' ' || c == '\t');}

			/////////////////////////////////////////
			//
			private string text = "";
			private ObjectList fields = new ObjectList();

			internal MessageHeaders()
			{
			}

			internal MessageHeaders(string srcStr)
			{	this.SetText(srcStr);
				this.Parse();
			}

			/// <summary>
			/// Only stores the text; the fields stay unchanged until Parse runs.
			/// </summary>
			public void SetText(string srcStr)
			{	text = srcStr;
			}

			public int HeaderCount()
			{	return fields.CountItems();
			}

			public string GetName(int index)
			{	return ((HeaderField)fields.GetAt(index)).GetName();
			}

			public string GetValue(int index)
			{	return ((HeaderField)fields.GetAt(index)).GetValue();
			}

			public void Parse()
			{	ParseInto(fields, text);
			}

			////////////////////////////////////////////
			//
			internal static string ExtractName(string line)
			{	if (line == null || line.Length == 0 || isWhiteSpace(line[0])) return "";
				int pos = line.IndexOf(':');
				// With no colon, the whole line is taken as the name.
				if (pos == -1) pos = line.Length;
				return ByteUtilities.Substring(line, 0, pos);
			}

			internal static string ExtractValue(string line)
			{	if (line == null || line.Length == 0 || isWhiteSpace(line[0])) return ByteUtilities.Substring(line, 0);
				// ": " is tried first so that one space after the colon is dropped; with no colon
				// at all the value is empty.
				int pos = line.IndexOf(": ");
				if (pos != -1) return ByteUtilities.Substring(line, pos + 2);
				pos = line.IndexOf(':');
				return (pos == -1) ? "" : ByteUtilities.Substring(line, pos + 1);
			}

			////////////////////////////////////////////
			//
			public static void ParseInto(ObjectList result, string srcStr)
			{	result.Clear();
				if (srcStr == null || srcStr.Length == 0) return;
				
				int i = 0;
				// Each outer pass gathers one logical header. For "A: 1\r\n 2\r\nB: 3" the first
				// pass yields "A: 1" + NewLine + " 2" and the second yields "B: 3".
				while (i < srcStr.Length)
				{	string newHeader = "";
					while (i < srcStr.Length)
					{	int j = srcStr.IndexOf("\r\n", i);
						if (j == -1)
						{	int start = i;
							i = srcStr.Length;
							newHeader += ByteUtilities.Substring(srcStr, start);
							break;
						}
						newHeader += ByteUtilities.Substring(srcStr, i, j);
						i = j + 2;
								
						// The header ends at the end of the text or where the next line does not
						// start with a space or tab; otherwise that line is folded in.
						if (i == srcStr.Length || !isWhiteSpace(srcStr[i])) break;
						newHeader += ConnectionBase.NewLine;
					}
					
					// Blank lines are skipped and parsing goes on past them, so an empty line does
					// not end the header block.
					if (newHeader.Length == 0) continue;
				
					int pos = newHeader.IndexOf(':');
					// A line with no colon is dropped.
					if (pos < 0) continue;

					string name = ByteUtilities.Substring(newHeader, 0, pos++).Trim();
					while (pos < newHeader.Length && isWhiteSpace(newHeader[pos])) pos++;
						
					string val = ByteUtilities.Substring(newHeader, pos).Trim();
					// A line such as ": x" has an empty name, and its value replaces the value of
					// the previous field.
					if (name.Length == 0 && result.CountItems() > 0) 
						((HeaderField)result.Last()).SetValue(val);
					else
						result.Append(new HeaderField(name, val));
				}
			}

			////////////////////////////////////////////
			//
			public static string Serialize(ObjectList list)
			{	string r = "";
				for (int i=0; i<list.CountItems(); i++)
				{	HeaderField field = (HeaderField)list.GetAt(i);
					// A field with an empty name is written as " value" with no colon, which
					// ParseInto reads back as a continuation of the line above.
					if (field.GetName().Length > 0)
						r = r + field.GetName() + ":";
					r = r + " " + field.GetValue() + "\r\n";
				}
				return r;
			}

			public static bool ContainsName(ObjectList list, string name)
			{	for (int i=0; i<list.CountItems(); i++)
				{	HeaderField field = (HeaderField)list.GetAt(i);
					if (field.NameEquals(name)) return true;
				}
				return false;
			}

			/// <summary>
			/// A null list gives null, and GetFieldValue turns a missing field into "".
			/// </summary>
			public static HeaderField FindField(ObjectList list, string name)
			{	if (list == null) return null;
				for (int i=0; i<list.CountItems(); i++)
				{	HeaderField field = (HeaderField)list.GetAt(i);
					if (field.NameEquals(name)) return field;
				}
				return null;
			}

			public static string GetFieldValue(ObjectList list, string name)
			{	HeaderField field = FindField(list, name);
				if (field != null) return field.GetValue();
				else return "";
			}

			////////////////////////////////////////////
			//
			public static string Unfold(string srcStr)
			{	string r = "";
				int i = 0;
				// A CRLF followed by a space or tab is removed and the space is kept; other CRLFs
				// stay, except one at the very end. "a\r\n b\r\nc\r\n" becomes "a b\r\nc".
				while (i < srcStr.Length)
				{	int j = srcStr.IndexOf("\r\n", i);
					if (j < 0)
					{	r += ByteUtilities.Substring(srcStr, i);
						i = srcStr.Length;
					}
					else
					{	r += ByteUtilities.Substring(srcStr, i, j);
						i = j + 2;
						if (i < srcStr.Length && !isWhiteSpace(srcStr[i]))
							r += "\r\n";
					}
				}
				return r;
			}

		}

		/// <summary>
		/// Hands out tokens from left to right. The end field is the end of the last token, or -1
		/// before the first call.
		/// </summary>
		internal class StringSplitter
		{
			public static string EmptyString = "";

			/////////////////////////////////////////////
			//		
			private string text;
			private string separator;
			private int start;
			private int end = -1;
			internal StringSplitter(string srcStr, string sep) 
			{	text = (srcStr!=null)? srcStr : EmptyString; 
				separator = (sep!=null)? sep : EmptyString; 
			}
			internal string NextToken() 
			{	
				// At least one character is skipped, so an empty separator still moves forward.
				// For "a,,b" the tokens are "a", "", "b", then "" once the text is used up.
				start = (end == -1) ? 0 : end + Math.Max(1, separator.Length); 
				if (start < text.Length)
				{	end = text.IndexOf(separator, start);
					if (end == -1) end = text.Length; 
					return (text.Substring(start, end-start));
				} 
				else return "";
			}
			/// <summary>
			/// Gives the text after the separator that follows the last token, or the whole text
			/// before any NextToken call.
			/// </summary>
			internal string Remainder() 
			{
				int rest = (end == -1) ? 0 : end + Math.Max(1, separator.Length);
				return ((rest < text.Length)? text.Substring(rest) : "");
			}
		}
		
		internal class AddressTokenizer
		{
			/////////////////////////////////////////
			//
			private const int TXT  = 0;
			private const int NAME = 1;
			private const int VALU = 2;
			
			/////////////////////////////////////////
			//
			public static void AddEntries(ObjectList list, string hdr, int kind)
			{
				//
				// Drop the entries of this kind, then add the new ones at the end of the list
				//
				for (int i=list.CountItems() - 1; i >= 0; i--)
				{	if (((MailAddress)list.ItemAt(i)).GetOsMajorVersion() == kind)
					{	list.RemoveAtIndex(i);
					}
				}
				
				// The removal loop above runs backward so that removing an item does not shift the
				// ones still to be checked. Each parsed entry is then appended with the given
				// kind.
				AddressTokenizer tokenizer = new AddressTokenizer(hdr);
				while (tokenizer.MoveNext())
				{	list.Add( new MailAddress(tokenizer.DisplayName(), tokenizer.Address(), "", kind) );
				}
			}



			////////////////////////////////////////////
			//
			public static string JoinValues(ObjectList list, int kind)
			{	TextBuilder r = new TextBuilder();
				
				for (int i=0; i<list.CountItems(); i++)
				{	MailAddress rec = (MailAddress)list.GetAt(i);
					// Only items whose GetOsMajorVersion equals kind are joined, separated by ",
					// ".
					if (rec.GetOsMajorVersion() == kind)
					{	if (r.Length != 0)
							r.AppendString(", ");
						r.AppendString(rec.GetFrameworkName());
					}
				}
				
				return r.ToText();
			}

			
			
			

			/////////////////////////////////////////
			//
			private int state = 0;
			/// <summary>
			/// The state and pos fields last across MoveNext calls, while quoted, start and end are
			/// reset on each call.
			/// </summary>
			private int pos = 0;
			private int length = 0;
			private char[] chars = null;
			private string address = "", name = ""; 	
						
													
			///////////////////////
			//
			internal AddressTokenizer(string srcStr)
			{	this.chars = srcStr.ToCharArray();
				this.length = this.chars.Length;
			}
			/// <summary>
			/// Returns one entry per call. For "\"Ann B\" &lt;a@x&gt;, c@y" the first call gives
			/// the name "Ann B" and the address "a@x", the second gives the address "c@y", and the
			/// third returns false.
			/// </summary>
			public bool MoveNext()
			{	if (this.pos == this.length) 
					return false;
				
				this.name = this.address = "";
				int start = this.pos, end = this.pos;
				bool quoted = false;
				for (; this.pos < this.length; ) 
				{	char c = this.chars[this.pos++];
					
					// Whitespace is skipped before the state switch, so end only moves past
					// characters that are not whitespace and trailing blanks fall outside the
					// slice.
					if (char.IsWhiteSpace(c))
					{	continue;
					} 
						
					switch (this.state) 
					{	case TXT:
							if (c == ',') continue;
							start = this.pos - 1;
							this.state = NAME;
							// The first character that is not a comma opens the entry and is
							// handled as part of the name.
							goto case NAME;
			
						case NAME:
							// An unquoted '<' after some text closes the display name, with one
							// quote trimmed from each end, and starts the address.
							if ((c == '<') && (end > start) && !quoted)
							{
								if (this.chars[start] == '"') start++;
								if (this.chars[end - 1] == '"') end--;
								this.name = new string(this.chars, start, end - start);
								start = this.pos - 1;
								this.state = VALU;
							} 
							else if (!char.IsWhiteSpace(c))
							{	if (c == '"') quoted = !quoted;
								// An unquoted comma with no '<' before it ends an entry that has
								// only an address.
								if (!quoted && (c == ',')) 
								{	if (this.chars[start] == '<') start++;
									if (this.chars[end-1] == '>') end--;
									this.address = new string(this.chars, start, end - start);
									this.state = TXT;
									return true;
								}
							}		
							end = this.pos;
							break;
			
						case VALU:
							if (!char.IsWhiteSpace(c))
							{	if (c == ',') 
								{	if (this.chars[start] == '<') start++;
									if (this.chars[end-1] == '>') end--;
									this.address = new string(this.chars, start, end - start);
									this.state = TXT;
									return true;
								}
							}		
							end = this.pos;
							break;
					}
							
				}
				// Text left at the end of input becomes the last address. A string of only commas
				// and whitespace gives false.
				if (start != end) 
				{	if (this.chars[start] == '<') start++;
					if (this.chars[end-1] == '>') end--;
					this.address = new string(this.chars, start, end - start);
				}
				return (start != end);
			}
			public string Address()
			{	return this.address;
			}
			public string DisplayName()
			{	return this.name;
			}
		}
}

/*
 * Decodes and encodes BER tag-length-value data. Decoding walks Buffer with a Position cursor
 * bounded by Length: ReadHeader fills Tag, ContentLength and the indefinite/end-of-contents flags,
 * and every typed reader calls it first, so a read must start on a tag byte. Constructed elements
 * are read through child views that share Buffer and hand their end position back to Parent, while
 * the ...At methods reach the nth sibling through SeekElement's cached position. Encoding goes
 * into output, and Encode or WriteElement wraps it in encodeTag, with NestedLength carrying
 * indefinite form outward from nested values.
 */
using System;
using System.Net;
using System.Text;

namespace PowerShellServer.core
{
	internal class BerStream
	{
		/// <summary>
		/// Error codes carried by ServerException: 445 for bad encode input, 446 for malformed
		/// data, 447 when a read reaches Length (HasNext and TryPeekTag turn it into false or -1),
		/// and 305 for multi-byte tag numbers.
		/// </summary>
		public const int EncodeErrorCode = 445;
		public const int DecodeErrorCode = 446;
		public const int NoMoreDataCode = 447;
		public const int UnsupportedVersionCode = 305;
		/// <summary>
		/// Universal tag numbers; SetSequenceTag and SetSetTag add FormConstructed, so 16 | 32 = 48
		/// and 17 | 32 = 49.
		/// </summary>
		public const int BooleanTag = 1;

		public const int IntegerTag = 2;

		public const int BitStringTag = 3;

		public const int OctetStringTag = 4;

		public const int NullTag = 5;

		public const int ObjectIdentifierTag = 6;

		public const int EnumeratedTag = 10;

		public const int Utf8StringTag = 12;

		public const int SequenceTag = 16;

		public const int SetTag = 17;

		public const int PrintableStringTag = 19;

		public const int Ia5StringTag = 22;

		/// <summary>
		/// Class bits fill the top two bits of a tag byte and combine with FormConstructed and a
		/// tag number, e.g. ClassContext | FormConstructed | 1 = 0xA1.
		/// </summary>
		public const int ClassUniversal = 0;

		public const int ClassApplication = 64;

		public const int ClassContext = 128;

		public const int ClassPrivate = 192;

		public const int FormPrimitive = 0;

		public const int FormConstructed = 32;

		public const int LongFormBit = 128;

		public const int LongFormTagNumber = 30;

		public const int TagNumberMask = 31;

		public const int ContinuationBit = 128;

		private const int MaxLengthOctets = 4;

		private const int IntegerOctets = 4;

		private const int LongOctets = 8;

		/// <summary>
		/// Source bytes for decoding; child views share the parent's array rather than holding
		/// their own.
		/// </summary>
		protected internal byte[] Buffer = ConnectionBase.EmptyBytes;

		/// <summary>
		/// Next byte to read; ReadByte and PeekByte refuse to read at or past Length.
		/// </summary>
		protected internal int Position = 0;
		/// <summary>
		/// lastSeekPosition and lastSeekIndex record where SeekElement last stopped, so a forward
		/// seek resumes there instead of rescanning from 0.
		/// </summary>
		private int lastSeekPosition = 0;

		private int lastSeekIndex = 0;

		/// <summary>
		/// Logical end for reads; a definite child view sets it to the end of its element's
		/// content, which can be less than Buffer.Length.
		/// </summary>
		protected internal int Length = 0;

		/// <summary>
		/// Tag and ContentLength describe the last header ReadHeader read; ContentLength keeps its
		/// earlier value after an indefinite or end-of-contents header.
		/// </summary>
		protected internal int Tag = 0;

		protected internal int ContentLength = 0;

		/// <summary>
		/// Set when the last length byte was 0x80; ParentIsIndefinite holds the parent's flag from
		/// view creation and decides whether an end marker is skipped and whether HasNext checks
		/// content size.
		/// </summary>
		protected internal bool IsIndefinite = false;

		protected internal bool ParentIsIndefinite;

		/// <summary>
		/// True after a zero tag followed by a zero length byte (bit 0x20 ignored in both), the 00
		/// 00 pair that ends an indefinite element.
		/// </summary>
		protected internal bool IsEndOfContents;

		/// <summary>
		/// Tag that Encode and WriteElement put around output; 0 means output is emitted unwrapped.
		/// </summary>
		private int encodeTag = 0;

		/// <summary>
		/// Encoding target, created only by the parameterless constructor and Reset, so the write
		/// methods need one of those to have run.
		/// </summary>
		private MemoryBuffer output;

		protected internal BerStream Parent;

		/// <summary>
		/// True from every constructor; when false, Encode uses indefinite form even for flat
		/// content.
		/// </summary>
		internal bool UseShortForm;

		/// <summary>
		/// Nonzero once WriteEncoded has taken in an indefinite value; Encode then also chooses
		/// indefinite form and reports NestedLength + 2 as its end-marker length.
		/// </summary>
		internal int NestedLength;

		internal const int IndefiniteLength = -1;

		internal const int MaxByteValue = 255;

		/// <summary>
		/// Child-view constructor used by CreateChildView: shares data with the parent and takes
		/// the parent's IsIndefinite as ParentIsIndefinite; Position starts at 0 and the caller
		/// sets it.
		/// </summary>
		internal BerStream(byte[] data, int tag, BerStream 
			parent)
		{
			this.UseShortForm = true;
			this.Buffer = data;
			this.encodeTag = tag;
			this.ParentIsIndefinite = parent.IsIndefinite;
			this.Length = data.Length;
			this.Parent = parent;
		}

		internal BerStream(byte[] data, int tag)
		{
			this.UseShortForm = true;
			this.Buffer = data;
			this.encodeTag = tag;
			this.Length = data.Length;
		}

		internal BerStream(byte[] data)
		{
			this.UseShortForm = true;
			this.Buffer = data;
			this.Length = data.Length;
		}

		/// <summary>
		/// Encoding constructor: no input bytes and a fresh output buffer.
		/// </summary>
		internal BerStream()
		{
			this.UseShortForm = true;
			this.output = new MemoryBuffer();
		}

		/// <summary>
		/// Every run of digits becomes one arc and any other characters act as separators, so
		/// leading, doubled or trailing dots add nothing; each run goes through ByteUtilities.a and
		/// long.Parse and is then narrowed to int, with room for 255 arcs in the scratch array.
		/// </summary>
		internal static int[] ParseOid(string oid)
		{
			int[] arcs = new int[255];
			int count = 0;
			int start = 0;
			int end = 0;
			int length = oid.Length;
			while (end < length)
			{
				for (start = end; start < length && !char.IsDigit(oid[start]); ++start)
				{
				}
				for (end = start; end < length && char.IsDigit(oid[end]); ++end)
				{
				}
				if (start != end)
				{
					arcs[count++] = (int)long.Parse(ByteUtilities.a(oid, start, end));
				}
			}
			int[] result = new int[count];
			ArrayCopier.a(arcs, 0, result, 0, count);
			return result;
		}

		/// <summary>
		/// Prepares for a new encoding with a new output and cleared decode cursor; NestedLength,
		/// UseShortForm and the three flag fields keep their values.
		/// </summary>
		internal void Reset()
		{
			this.output = new MemoryBuffer();
			this.Buffer = ConnectionBase.EmptyBytes;
			this.encodeTag = 0;
			this.Parent = null;
			this.Position = 0;
			this.lastSeekPosition = 0;
			this.lastSeekIndex = 0;
			this.Length = 0;
			this.Tag = 0;
			this.ContentLength = 0;
		}

		internal int GetEncodeTag()
		{
			return this.encodeTag;
		}

		internal int GetTag()
		{
			return this.Tag;
		}

		/// <summary>
		/// Length grows by data.Length and Buffer becomes a new array, with ArrayCopier.a given the
		/// old buffer at offset 0 and data at offset previous.Length; Position is untouched, so
		/// reading resumes where it stopped, and null counts as empty.
		/// </summary>
		internal void AppendBytes(byte[] data)
		{
			if (data == null)
			{
				data = new byte[0];
			}
			byte[] previous = this.Buffer;
			this.Length = this.Length + data.Length;
			this.Buffer = new byte[this.Length];
			ArrayCopier.a(previous, 0, this.Buffer, 0, previous.Length);
			ArrayCopier.a(data, 0, this.Buffer, previous.Length, data.Length);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal bool IsAtEnd()
		{
			return !this.HasNext();
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		protected internal virtual bool HasNext()
		{
			// Reports whether a complete element starts at Position by reading its header and then
			// restoring Position, ContentLength and Tag; IsIndefinite and IsEndOfContents keep the
			// peeked header's values.
			int savedPosition = this.Position;
			int savedLength = this.ContentLength;
			int savedTag = this.Tag;
			bool result;
			try
			{
				if (this.Position < this.Length)
				{
					this.ReadHeader();
					if (this.IsEndOfContents)
					{
						result = false;
					}
					else
					{
						// Inside an indefinite parent the content size is not checked here.
						if (this.ParentIsIndefinite)
						{
							result = true;
						}
						else
						{
							// False when the definite content is not yet all present, e.g.
							// ContentLength 10 with 6 bytes left after the header.
							if (this.ContentLength > this.Buffer.Length - this.Position)
							{
								result = false;
							}
							else
							{
								result = true;
							}
						}
					}
				}
				else
				{
					result = false;
				}
			}
			catch (ServerException ex)
			{
				// Running out of bytes mid-header means there is no next element; any other decode
				// error propagates.
				if (ex.ErrorCode() == 447)
				{
					result = false;
				}
				else
				{
					throw ex;
				}
			}
			this.Position = savedPosition;
			this.ContentLength = savedLength;
			this.Tag = savedTag;
			return result;
		}

		/// <summary>
		/// Drops the bytes before Position into a new array of the remaining Length and restarts at
		/// 0; the SeekElement cache is not reset.
		/// </summary>
		internal void TrimConsumed()
		{
			this.Length -= this.Position;
			byte[] previous = this.Buffer;
			this.Buffer = new byte[this.Length];
			ArrayCopier.a(previous, this.Position, this.Buffer, 0, this.Length);
			this.Position = 0;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void SliceToElement()
		{
			// Narrows this stream to the content of the element at Position: Buffer becomes an
			// array of exactly ContentLength bytes and the cursor and seek cache restart at 0.
			// While that content is incomplete it throws 447, leaving Buffer as it was but
			// Position already past the header.
			this.ReadHeader();
			if (this.ContentLength > this.Buffer.Length - this.Position)
			{
				throw new ServerException(447, "No more data.");
			}
			byte[] element = new byte[this.ContentLength];
			ArrayCopier.a(this.Buffer, this.Position, element, 0, this.ContentLength);
			this.Buffer = element;
			this.Length = this.ContentLength;
			this.lastSeekIndex = 0;
			this.lastSeekPosition = 0;
			this.Position = 0;
		}

		/// <summary>
		/// Joins arcs with dots, each printed as an unsigned 32-bit number through the 0xFFFFFFFF
		/// mask, so arc -1 prints as 4294967295 and [1, 2, 840] as 1.2.840.
		/// </summary>
		internal static string FormatOid(int[] arcs)
		{
			System.Text.StringBuilder 
				builder = new System.Text.StringBuilder();
			int count = arcs.Length;
			int index = 0;
			while (index < count)
			{
				builder.Append(0xFFFFFFFFL & arcs[index]);
				if (index < count - 1)
				{
					builder.Append('.');
				}
				index++;
			}
			return builder.ToString();
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal BerStream TryReadElement()
		{
			// Wraps the next element's content in a new stream, or returns null when HasNext finds
			// none complete; the element's tag lands in the result's encodeTag (GetEncodeTag), not
			// its Tag.
			return this.HasNext() ? new BerStream(this.ReadContentBytes(), this.Tag)
				 : null;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal BerStream ReadChild()
		{
			return new BerStream(this.ReadContentBytes(), this.Tag);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal BerStream ReadChildAt(int index)
		{
			return new BerStream(this.ReadBytesAt(index), this.Tag);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal BerStream TryReadChildAt(int index)
		{
			// Null when element index starts at or beyond Buffer.Length.
			this.SeekElement(index);
			return this.Position >= this.Buffer.Length ? null : new BerStream(this.ReadContentBytes(), this.Tag);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal int ReadIntAt(int index)
		{
			this.SeekElement(index);
			return this.ReadInteger();
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal int ReadInteger()
		{
			// Reads two's-complement content: value starts as -1 when the first byte has its top
			// bit set and each byte is then shifted in, so FF 38 gives -200 and 00 C8 gives 200.
			this.ReadHeader();
			int index;
			if (this.ContentLength > 4)
			{
				for (index = 0; index < this.ContentLength - 4; index++)
				{
					if (this.PeekByte() != 0)
					{
						throw new ServerException(446, "Error decoding.");
					}
				}
			}
			int value = (this.PeekByte() & 128) != 0 ? -1 : 0;
			index = 0;
			while (index < this.ContentLength)
			{
				value = (value << 8) | this.ReadByte();
				index++;
			}
			return value;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal long ReadUInt32At(int index)
		{
			// At most five content bytes are accepted, a fifth only behind a leading 00, and the
			// result is masked to 32 bits, so 00 FF FF FF FF yields 4294967295.
			this.SeekElement(index);
			this.ReadHeader();
			int first = this.PeekByte();
			if (this.ContentLength > 5 || (this.ContentLength == 5 && first != 0))
			{
				throw new ServerException(446, "Error decoding.");
			}
			int value = (first & 128) != 0 ? -1 : 0;
			int count = 0;
			while (count < this.ContentLength)
			{
				value = (value << 8) | this.ReadByte();
				count++;
			}
			return value & 0xFFFFFFFFL;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal long ReadInt64At(int index)
		{
			// The 64-bit counterpart of ReadUInt32At: up to nine bytes, the ninth only behind a
			// leading 00, sign-extended from the first byte and not masked.
			this.SeekElement(index);
			this.ReadHeader();
			int first = this.PeekByte();
			if (this.ContentLength > 9 || (this.ContentLength == 9 && first != 0))
			{
				throw new ServerException(446, "Error decoding.");
			}
			long value = (first & 128) != 0 ? -1L : 0L;
			int count = 0;
			while (count < this.ContentLength)
			{
				value = (value << 8) | (long)this.ReadByte();
				count++;
			}
			return value;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal byte[] ReadBytesAt(int index)
		{
			this.SeekElement(index);
			return this.ReadContentBytes();
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		protected internal virtual BerStream CreateChildView()
		{
			// Opens a view on the constructed element at Position: it shares Buffer and begins at
			// the content; for definite length it ends at the content end, while for indefinite
			// length its Length stays Buffer.Length and the 00 00 marker ends it.
			this.ReadHeader();
			BerStream child = null;
			child = new BerStream(this.Buffer, this.Tag, this);
			child.Position = this.Position;
			if (!this.IsIndefinite)
			{
				child.Length = this.Position + this.ContentLength;
			}
			return child;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		protected internal virtual void SkipEndMarker()
		{
			// Closes a child view: it must be at its end (else 446), a view of an indefinite
			// element steps over the two end-marker bytes, and the parent then resumes at the
			// child's position.
			if (!this.IsAtEnd())
			{
				throw new ServerException(446, "Error decoding.");
			}
			if (this.ParentIsIndefinite)
			{
				this.Position += 2;
			}
			if (this.Parent != null)
			{
				this.Parent.Position = this.Position;
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal byte[] ReadContentBytes()
		{
			// Returns the content of the element at Position and moves past it; definite content
			// comes straight from Buffer, while indefinite content is treated as a constructed
			// string whose nested pieces are read one by one and joined.
			this.ReadHeader();
			if (!this.IsIndefinite)
			{
				// 447 while the content is not all in Buffer yet.
				if (this.ContentLength > this.Buffer.Length - this.Position)
				{
					throw new ServerException(447, "No more data.");
				}
				byte[] content = new byte[this.ContentLength];
				ArrayCopier.a(this.Buffer, this.Position, content, 0, this.ContentLength);
				this.Position += this.ContentLength;
				return content;
			}
			if ((this.Tag | 32) == 0)
			{
				throw new ServerException(446, "Error decoding.");
			}
			// Steps back over the two-byte header (tag, 0x80) just read so CreateChildView can
			// read it again and open a view on the content.
			this.Position -= 2;
			BerStream sequence = this.CreateChildView();
			ByteBuffer buffer = new ByteBuffer();
			// A nested piece that is itself indefinite recurses through the same path;
			// SkipEndMarker then leaves this stream's Position after the 00 00 marker.
			while (!sequence.IsAtEnd())
			{
				buffer.Append(sequence.ReadContentBytes());
			}
			sequence.SkipEndMarker();
			return buffer.ToArray();
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal string ReadIpAddressAt(int index)
		{
			// Exactly four bytes, printed as dotted decimal, e.g. 0A 00 00 01 gives 10.0.0.1.
			byte[] address = this.ReadBytesAt(index);
			if (address.Length != 4)
			{
				throw new ServerException(446, "Error decoding.");
			}
			return ((address[0] & unchecked((int)(0xFF)))) + "." + (address[1] & 
				unchecked((int)(0xFF))) + "." + ((address[2] & unchecked((int)(0xFF)))) + "." + (address
				[3] & unchecked((int)(0xFF)));
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal byte[] ReadBitString()
		{
			// The first content byte counts the unused bits of the last byte and must be 0 to 7;
			// the returned array still begins with it.
			byte[] content = this.ReadContentBytes();
			if (this.ContentLength == 0 || content[0] > 7)
			{
				throw new ServerException(446, "Error decoding.");
			}
			return content;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal int[] ReadOidAt(int index)
		{
			this.SeekElement(index);
			return this.ReadOidArcs();
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal string ReadOid()
		{
			return FormatOid(this.ReadOidArcs());
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal int[] ReadOidArcs()
		{
			// Decodes base-128 subidentifiers, where a byte with its top bit set continues the
			// current one: 2A 86 48 gives 42 and 6 * 128 + 72 = 840. Slot 0 stays free so the
			// first subidentifier can be split into two arcs, 42 becoming 1 and 2, giving [1, 2,
			// 840].
			int count = 1;
			int[] arcs = new int[255];
			this.ReadHeader();
			if (this.ContentLength == 0)
			{
				throw new ServerException(446, "Error decoding.");
			}
			int remaining = this.ContentLength;
			while (remaining > 0)
			{
				int arc = 0;
				int octet;
				do
				{
					octet = this.ReadByte();
					// Rejects a subidentifier once its top seven bits are in use, since another
					// seven-bit shift would overflow int.
					if ((arc & unchecked((int)(0xFE000000))) != 0)
					{
						throw new ServerException(446, "Error decoding: subidentifier too loong."
							);
					}
					arc = (arc << 7) + (octet & unchecked((int)(0x7F)));
					remaining--;
				}
				while ((octet & unchecked((int)(0x80))) != 0);
				// At most 255 entries, counting the split first pair as two.
				if (count == 255)
				{
					throw new ServerException(446, "Error decoding: MaxObjID value (" + 255 + ") has been reached."
						);
				}
				arcs[count++] = arc;
			}
			int[] result = new int[count];
			ArrayCopier.a(arcs, 0, result, 0, count);
			int first = result[1];
			result[0] = first / 40;
			result[1] = first % 40;
			return result;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal string ReadOidStringAt(int index)
		{
			return FormatOid(this.ReadOidAt(index));
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void ReadNull()
		{
			this.ReadHeader();
			if (this.ContentLength != 0)
			{
				throw new ServerException(446, "Error decoding: malformed NULL.");
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal int PeekTagAt(int index)
		{
			// Tag byte of element index, left unconsumed.
			this.SeekElement(index);
			return this.PeekByte();
		}

		/// <summary>
		/// Next byte without consuming it, or -1 once Position has reached Length.
		/// </summary>
		internal int TryPeekTag()
		{
			try
			{
				return this.PeekByte();
			}
			catch (ServerException)
			{
				return -1;
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void ReadHeader()
		{
			// Only single-byte tags are handled: a tag whose low five bits are all set (the
			// multi-byte tag form) raises 305.
			this.Tag = this.ReadByte();
			if ((this.Tag & 31) == 31)
			{
				throw new ServerException(305, "Unsupported version."
					);
			}
			this.ReadLength();
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void ReadLength()
		{
			// A byte under 0x80 is the length itself; otherwise its low seven bits count the
			// length bytes that follow, so 82 01 2C means 300. A lone 0x80 means indefinite
			// length, and more than four length bytes or a negative total raise 446.
			int lengthByte = this.ReadByte();
			this.IsEndOfContents = (this.Tag & -33) == 0 && (lengthByte & -33
				) == 0;
			if (this.IsEndOfContents)
			{
				return;
			}
			if ((lengthByte & unchecked((int)(0x80))) > 0)
			{
				lengthByte = (byte)(lengthByte & unchecked((int)(0x7F)));
				this.IsIndefinite = lengthByte == 0;
				if (this.IsIndefinite)
				{
					return;
				}
				if (lengthByte > 4)
				{
					throw new ServerException(446, "Error decoding.");
				}
				this.ContentLength = 0;
				int index = 0;
				while (index < lengthByte)
				{
					this.ContentLength = (this.ContentLength << 8) | this.ReadByte();
					index++;
				}
				if (this.ContentLength < 0)
				{
					throw new ServerException(446, "Error decoding.");
				}
			}
			else
			{
				this.IsIndefinite = false;
				this.ContentLength = lengthByte;
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		protected internal virtual int PeekByte()
		{
			if (this.Position < this.Length)
			{
				return ((int)this.Buffer[this.Position] & unchecked((int)(0xFF)));
			}
			throw new ServerException(447, "No more data.");
		}

		internal int GetPosition()
		{
			return this.Position;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal int ReadByte()
		{
			if (this.Position < this.Length)
			{
				return ((int)this.Buffer[this.Position++] & unchecked((int)(0xFF)));
			}
			throw new ServerException(447, "No more data.");
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void SeekElement(int index)
		{
			// Moves to the start of sibling element index, counted from the start of Buffer, by
			// skipping header plus ContentLength of each earlier element, and a lower index
			// restarts from 0; e.g. SeekElement(3) after SeekElement(1) skips just elements 1 and
			// 2.
			if (index < this.lastSeekIndex)
			{
				this.lastSeekIndex = (this.lastSeekPosition = 0);
			}
			this.Position = this.lastSeekPosition;
			while (this.lastSeekIndex < index)
			{
				this.ReadHeader();
				this.Position += this.ContentLength;
				this.lastSeekIndex++;
			}
			this.lastSeekPosition = this.Position;
		}

		internal void SetEncodeTag(int tag)
		{
			this.encodeTag = tag;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteEncoded(EncodedValue value)
		{
			// Passes value.Bytes to output.ee; for an indefinite value NestedLength becomes its
			// end-marker length plus the output size before it, which makes this stream's own
			// Encode choose indefinite form too.
			if (value.EndMarkerLength > 0)
			{
				this.NestedLength = value.EndMarkerLength + (int)this.output.GetSize();
			}
			try
			{
				this.output.ee(value.Bytes);
			}
			catch (System.IO.IOException ex)
			{
				throw new ServerException(ex);
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteRaw(byte[] data)
		{
			try
			{
				this.output.ee(data);
			}
			catch (System.IO.IOException ex)
			{
				throw new ServerException(ex);
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteOctetString(byte[] value)
		{
			this.WriteTaggedBytes(value, 4);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteInteger2(int value)
		{
			// Uses WriteUnsigned's trimming under INTEGER tag 2, while WriteInteger(int) and
			// WriteEnumerated go through WriteSigned.
			this.WriteUnsigned(value, 2);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteInteger(int value)
		{
			this.WriteSigned(value, 2);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteInteger(long value)
		{
			this.WriteSigned64(value, 2);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteBoolean(bool value, int tag)
		{
			// One content byte under the given tag: 255 for true, 0 for false.
			try
			{
				WriteTagAndLength(this.output, tag, 1);
				this.output.ed(value ? 255 : 0);
			}
			catch (System.IO.IOException ex)
			{
				throw new ServerException(ex);
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteBoolean(bool value)
		{
			this.WriteBoolean(value, 1);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteUnsigned2(int value, int tag)
		{
			this.WriteUnsigned(value, tag);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteEnumerated(int value)
		{
			this.WriteSigned(value, 10);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteTaggedBytes2(byte[] value, int tag)
		{
			this.WriteTaggedBytes(value, tag);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteOctetString2(byte[] value)
		{
			this.WriteTaggedBytes(value, 4);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteIpAddress(string address)
		{
			this.WriteIpAddress(address, 4);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteNull()
		{
			this.WriteTagOnly(5);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteOid(string oid, int 
			tag)
		{
			this.WriteOidArcs(ParseOid(oid), tag);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteOid(string oid)
		{
			this.WriteOidArcs(ParseOid(oid), 6);
		}

		internal void SetSequenceTag()
		{
			this.encodeTag = 48;
		}

		internal void SetSetTag()
		{
			this.encodeTag = 49;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteUnsigned(int value, int tag)
		{
			// Encodes value in the fewest two's-complement octets: a leading byte is dropped while
			// the top nine bits are all 0 or all 1, so 0x80 becomes 00 80 and -1 a single FF. Each
			// later pass takes the top byte of value and shifts the next one up.
			uint mask = 4286578688u;
			int octets = 4;
			while (((value & mask) == 0 || (value & mask) == mask) && octets > 1)
			{
				octets--;
				value <<= 8;
			}
			try
			{
				WriteTagAndLength(this.output, tag, octets);
			}
			catch (System.IO.IOException ex)
			{
				throw new ServerException(ex);
			}
			mask = 4278190080u;
			while (octets > 0)
			{
				this.output.ed((byte)((value & mask) >> (24)));
				value <<= 8;
				octets--;
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteSigned(int value, int tag)
		{
			// When the top byte of value has its high bit set, a 00 octet goes first and octets
			// becomes 5; otherwise leading bytes are dropped while the top nine bits are zero, so
			// 200 becomes 00 C8.
			bool padded = false;
			int octets = 4;
			uint mask = 4278190080u;
			if (((value & mask) >> 24 & 128u) != 0)
			{
				padded = true;
				octets++;
			}
			mask = 4286578688u;
			while ((value & mask) == 0 && octets > 1)
			{
				octets--;
				value <<= 8;
			}
			try
			{
				WriteTagAndLength(this.output, tag, octets);
			}
			catch (System.IO.IOException ex)
			{
				throw new ServerException(ex);
			}
			if (padded)
			{
				this.output.ed(0);
				octets--;
			}
			mask = 4278190080u;
			while (octets > 0)
			{
				this.output.ed((byte)((value & mask) >> (24)));
				value <<= 8;
				octets--;
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteSigned64(long value, int 
			tag)
		{
			// Always encodes all eight bytes, or nine with a leading 00 when the top bit is set,
			// without trimming; each pass takes the top byte of high and moves the top byte of low
			// into high.
			bool padded = false;
			int octets = 8;
			uint low = (uint)value & uint.MaxValue;
			uint high = ((uint)(value >> 32));
			uint mask = 4278190080u;
			if (((((high & mask) >> 24 & 128u) != 0)))
			{
				padded = true;
				octets++;
			}
			try
			{
				WriteTagAndLength(this.output, tag, octets);
			}
			catch (System.IO.IOException ex)
			{
				throw new ServerException(ex);
			}
			if (padded)
			{
				this.output.ed(0);
				octets--;
			}
			while (octets > 0)
			{
				this.output.ed((byte)((high & mask) >> (24)));
				high = (high << 8) | ((low & mask) >> (24));
				low <<= 8;
				octets--;
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteTaggedBytes(byte[] value, int 
			tag)
		{
			// Null raises 445; otherwise the tag, the definite length of value and its bytes.
			if (value == null)
			{
				throw new ServerException(445, "Error encoding.");
			}
			try
			{
				WriteTagAndLength(this.output, tag, value.Length);
				this.output.ee(value);
			}
			catch (System.IO.IOException ex)
			{
				throw new ServerException(ex);
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteBitString(byte[] value, int tag)
		{
			// The first byte is the unused-bit count and must be 0 to 7, the same rule
			// ReadBitString applies on input.
			if (value == null || value.Length == 0 || value[0] > 7)
			{
				throw new ServerException(445, "Error encoding.");
			}
			this.WriteTaggedBytes(value, tag);
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteIpAddress(string address, int 
			tag)
		{
			// The address goes through HostAddressHelper, and an UnknownHostException is reported
			// as ServerException 445.
			try
			{
				this.WriteTaggedBytes(HostAddressHelper.ToBytes(HostAddressHelper.ResolveHost(address)), tag);
			}
			catch (UnknownHostException)
			{
				throw new ServerException(445, "Error encoding: IPAddress not known."
					);
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteTagOnly(int tag)
		{
			try
			{
				WriteTagAndLength(this.output, tag, 0);
			}
			catch (System.IO.IOException ex)
			{
				throw new ServerException(ex);
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		private void WriteOidArcs(int[] arcs, int tag)
		{
			// Builds an OID body: the first two arcs share one value, 40 * first + second, and
			// each later arc is split into seven-bit groups, high group first, with 0x80 on all
			// but the last, so 1.2.840 gives 2A 86 48. Fewer than two arcs give a single 0 and
			// nothing after it.
			int count = arcs.Length;
			int index = 0;
			MemoryBuffer stream = new MemoryBuffer();
			if (count < 2)
			{
				stream.ed(0);
				index++;
			}
			else
			{
				stream.ed(40 * arcs[0] + arcs[1]);
				index += 2;
			}
			while (index < count)
			{
				uint arc = (uint)arcs[index++];
				if (arc < 127)
				{
					stream.bi(arc);
				}
				else
				{
					uint highMask = 127u;
					int highShift = 0;
					uint mask = 127u;
					int shift = 0;
					// Finds the highest seven-bit group with any bit set; mask becomes 0 once it
					// shifts past bit 31, ending the loop.
					while (!(mask == 0))
					{
						if ((arc & mask) != 0)
						{
							highMask = mask;
							highShift = shift;
						}
						mask <<= 7;
						shift += 7;
					}
					while (!(highMask == 127))
					{
						// The group mask at shift 28 keeps only four bits (0xF0000000), so
						// shifting it right gives 0x01E00000; this restores the full seven-bit
						// mask 0x0FE00000 for the next group.
						if (highMask == 31457280)
						{
							highMask = 266338304u;
						}
						stream.bi(((arc & highMask) >> highShift) | 128u);
						highMask >>= 7;
						highShift -= 7;
					}
					stream.bi(arc & highMask);
				}
			}
			byte[] encoded = stream.ToArray();
			try
			{
				WriteTagAndLength(this.output, tag, encoded.Length);
				this.output.ee(encoded);
			}
			catch (System.IO.IOException ex)
			{
				throw new ServerException(ex);
			}
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal void WriteElement(BerStream element)
		{
			// Nests a child: its output under its encodeTag with a definite length of the output
			// size, or unwrapped when that tag is 0; the child's NestedLength and UseShortForm are
			// not consulted here.
			try
			{
				if (element.encodeTag != 0)
				{
					WriteTagAndLength(this.output, element.encodeTag, (int)element.output.GetSize());
				}
				this.output.ee(element.output.ToArray());
			}
			catch (System.IO.IOException 
				ex)
			{
				throw new ServerException(ex);
			}
		}
		/// <exception cref="System.IO.IOException"/>
		private static void WriteTagAndLength(SourceStream stream, int tag, int 
			length)
		{
			stream.ed(tag);
			WriteLength(stream, length);
		}
		/// <exception cref="System.IO.IOException"/>
		private static void WriteIndefiniteHeader(SourceStream stream, int tag)
		{
			// Indefinite header: the tag, then 0x80; Encode adds the matching 00 00.
			stream.ed(tag);
			stream.ed(128);
		}
		/// <exception cref="System.IO.IOException"/>
		private static void WriteLength(SourceStream stream, int length)
		{
			// Lengths under 128 take one byte; larger ones give 0x80 | n followed by the n
			// significant bytes high first, so 300 gives 82 01 2C.
			if (length < 128)
			{
				stream.ed(length);
				return;
			}
			int octets = 0;
			int index = 0;
			while (index < 4)
			{
				if (((length >> (8 * index))) != 0)
				{
					octets = index + 1;
				}
				index++;
			}
			stream.ed(octets | 128);
			int remaining = octets;
			while (remaining > 0)
			{
				stream.bi((uint)((length >> (8 * remaining - 8)) & unchecked((int
					)(0xFF))));
				remaining--;
			}
		}

		internal bool IsShortForm()
		{
			return this.UseShortForm;
		}

		internal void SetShortForm(bool value)
		{
			this.UseShortForm = value;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal byte[] GetEncodedBytes()
		{
			EncodedValue encoded = this.Encode();
			return encoded.Bytes;
		}
		/// <exception cref="PowerShellServer.core.ServerException"/>
		internal EncodedValue Encode()
		{
			// With a nonzero encodeTag, output is wrapped in indefinite form (tag, 0x80, content,
			// 00 00) when NestedLength is set or UseShortForm is false, reporting EndMarkerLength
			// NestedLength + 2, and in definite form otherwise. With encodeTag 0 the content is
			// returned as is and NestedLength passes through, so an untagged stream still signals
			// indefinite content to WriteEncoded.
			EncodedValue result = new EncodedValue();
			if (this.encodeTag != 0)
			{
				MemoryBuffer stream = new MemoryBuffer();
				try
				{
					if (this.NestedLength > 0 || !this.UseShortForm)
					{
						WriteIndefiniteHeader(stream, this.encodeTag);
						result.EndMarkerLength = this.NestedLength + 2;
					}
					else
					{
						WriteTagAndLength(stream, this.encodeTag, (int)this.output.GetSize());
					}
					stream.ee(this.output.ToArray());
					if (result.EndMarkerLength != 0)
					{
						// new byte[2] is zero-filled, giving the 00 00 end-of-contents marker.
						stream.ee(new byte[2]);
					}
					result.Bytes = stream.ToArray();
				}
				catch (System.IO.IOException 
					ex)
				{
					throw new ServerException(ex);
				}
			}
			else
			{
				result.Bytes = this.output.ToArray();
				result.EndMarkerLength = this.NestedLength;
			}
			return result;
		}
	}
}

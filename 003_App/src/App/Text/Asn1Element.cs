/*
 * Models BER-encoded ASN.1 elements: each subclass sets a default tag, writes itself through a
 * BerCodec, and can be filled from bytes. Parsing is incremental. ReadElement calls ReadLength to
 * parse the tag and length header, then ReadContent to copy the content. When the buffer holds too
 * little data, both return without advancing, so a caller can call again with more bytes while the
 * element keeps its progress in its fields. Once the content is complete, Finish lets a subclass
 * turn the raw Content into a typed value. Several classes also carry static pass-through helpers
 * whose last two integer parameters are ignored.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace App.Text {
	sealed class StringElement : Asn1Element {
		internal string Text = StringDecryptor.DecodeString3(1452862072);
		public StringElement() {
			Tag = 23;
			// Marking the element as not primitive makes ReadElement skip VerifyTag, so any tag is
			// accepted when reading.
			SetPrimitive(false);
		}
		public override void Write(BerCodec writer) {
			writer.WriteBytes(BinaryCodec.EncodeUtf8(Text), Tag);
		}
		protected internal override void Finish() {
			// Finish adopts the tag actually read, so a later Write re-emits the same tag rather
			// than 23.
			Text = BinaryCodec.ToText(Content);
			Tag = TagByte;
		}
	}
	sealed class DigestElement : ValueElement {
		public DigestElement() {
			Tag = 22;
		}
		/// <summary>
		/// Forwards to HashAlgorithm.ComputeHash over the stream; key1 and key2 are not used.
		/// </summary>
		internal static byte[] ComputeDigest(HashAlgorithm algorithm, System.IO.Stream stream, int key1, int key2) {
			return algorithm.ComputeHash(stream);
		}
	}
	class KeyAlgorithmReader : Asn1Element {
		internal static string ReadKeyAlgorithm(X509Certificate certificate, int key1, int key2) {
			return certificate.GetKeyAlgorithm();
		}
	}
	sealed class BitStringElement : Asn1Element {
		public BitStringElement() {
			Tag = 3;
		}
		public override void Write(BerCodec writer) {
			// The content goes to WriteBitString rather than WriteBytes, so the writer handles the
			// bit-string encoding of Content.
			writer.WriteBitString(Content, Tag);
		}
	}
	class IntegerElement : Asn1Element {
		internal int Value;
		public IntegerElement() {
			Tag = 2;
		}
		public override void Write(BerCodec writer) {
			writer.WriteTaggedInt(Value, Tag);
		}
		internal static int IndexInList(System.Collections.ArrayList list, object item, int key1, int key2) {
			return list.IndexOf(item);
		}
		protected internal override void Finish() {
			// More than four content octets cannot fit an int and are rejected.
			if ((ContentLength > 4))
				throw new CodecException(446, StringDecryptor.DecryptString3(1537393815));
			// This sign-extends from the first octet. ReadElement completes zero-length elements
			// without calling Finish, so Content[0] exists here. For example, FF 7F starts at -1,
			// then becomes (-1<<8)|0xFF = -1, then (-1<<8)|0x7F = -129.
			Value = (((((Content[0] & 128)) != 0)) ? -1 : 0);
			for (int x = 0; (x < ContentLength); ++x)
				Value = ((Value << 8) | Content[x]);
		}
	}
	sealed class HelperElement : Asn1Element {
		public HelperElement() {
			Tag = 12;
		}
		public override void Write(BerCodec writer) {
			writer.WriteBytes(Content, Tag);
		}
		internal static string Concatenate(string first, string second, string third, int key1, int key2) {
			return first + second + third;
		}
		internal static object GetItem(System.Collections.ArrayList list, int index, int key1, int key2) {
			return list[index];
		}
		internal static void SetTimeOfDay(System.DateTime time, int key1, int key2) {
			// Assigning DateAndTime.TimeOfDay sets the time of day of the machine's clock.
			Microsoft.VisualBasic.DateAndTime.TimeOfDay = time;
		}
		internal static string ExceptionMessage(Exception exception, int key1, int key2) {
			return exception.Message;
		}
		internal static bool QueueWork(WaitCallback callback, object state, int key1, int key2) {
			return ThreadPool.QueueUserWorkItem(callback, state);
		}
	}
	sealed class ConstructedElement : Asn1Element {
		public ConstructedElement() {
			// Like StringElement, this skips tag checking while reading.
			Primitive = false;
		}
		protected internal override void Finish() {
			// The element takes whatever tag byte was read as its Tag.
			CommitTag();
		}
	}
	class NullElement : Asn1Element {
		public NullElement() {
			Tag = 2;
		}
		public override void Write(BerCodec writer) {
			writer.WriteBytes(Content, Tag);
		}
		internal static string NewLine(int key1, int key2) {
			return System.Environment.NewLine;
		}
	}
	/// <summary>
	/// Base element that writes Content under Tag and reads one TLV. Its flags record parse
	/// progress across repeated ReadElement calls: IsEndOfContent is true once the header has been
	/// parsed, and Completed is true once the whole element has been consumed.
	/// </summary>
	class Asn1Element {
		internal int Tag = 5;
		internal byte[] Content = new byte[0];
		internal bool Primitive = true, LengthKnown = true;
		internal int HeaderLength = 0;
		internal int TagByte = 0;
		internal int ContentLength = 0;
		internal bool IsIndefinite = false, IsEndOfContent = false, Completed = false;
		public Asn1Element() {
		}
		public void SetTag(int tag) {
			Tag = tag;
		}
		public void SetPrimitive(bool primitive) {
			Primitive = primitive;
		}
		public void SetLengthKnown(bool lengthKnown) {
			LengthKnown = lengthKnown;
		}
		public bool IsLengthKnown() {
			return LengthKnown;
		}
		public virtual void Write(BerCodec writer) {
			writer.WriteBytes(Content, Tag);
		}
		public void Decode(byte[] data) {
			ReadElement(data, 0);
			// Decode needs the whole element in one buffer, because a partial buffer leaves
			// Completed false.
			if (!Completed)
				throw new CodecException(447, StringDecryptor.DecodeString3(1452862018));
		}
		/// <param name="data">The buffer containing the TLV structure.</param>
		/// <param name="offset"> the offset in the buffer of the prefixed TLV structure.</param>
		/// <returns>the offset of the next position after this ASN.1 primitive element in the buffer.</returns>
		public virtual int ReadElement(byte[] data, int offset) {
			// Once complete, further calls consume nothing.
			if (Completed)
				return offset;
			if (!IsEndOfContent) {
				offset = ReadLength(data, offset);
				// If the header is still not parsed, there were too few bytes, or ReadLength
				// marked Completed on a 00 00 pair. Either way, return without reading content.
				if (!IsEndOfContent)
					return offset;
				// A definite zero length finishes at once, with no content and no Finish call.
				if (!IsIndefinite && ContentLength == 0) {
					Completed = true;
					return offset;
				}
				if (Primitive)
					VerifyTag();
			}
			offset = ReadContent(data, offset);
			if (Completed)
				Finish();
			return offset;
		}
		/// <param name="data">The buffer containing the TLV structure.</param>
		/// <param name="offset"> the offset of the first element of the Contents.</param>
		protected internal virtual int ReadContent(byte[] data, int offset) {
			// The base element cannot hold indefinite-length content, so that case fails here.
			if (IsIndefinite)
				throw new CodecException(702, StringDecryptor.DecodeString4(748154561));
			// This waits, without advancing, until the header is parsed and all ContentLength
			// bytes are present.
			if (!IsEndOfContent || (offset + ContentLength) > (data.Length))
				return offset;
			Content = BinaryCodec.Slice(data, offset, ContentLength);
			offset += ContentLength;
			Completed = true;
			// For definite lengths, this only sets Completed.
			offset = SkipEocMarker(data, offset);
			return offset;
		}
		internal static int ReadInt32(byte[] data, int offset, int key1, int key2) {
			return BitConverter.ToInt32(data, offset);
		}
		internal static System.Text.StringBuilder AppendChars(System.Text.StringBuilder builder, char[] chars, int start, int count, int key1, int key2) {
			return builder.Append(chars, start, count);
		}
		protected internal virtual void Finish() {
		}
		/// <param name="data">The buffer containing BER encoded ASN.1 fragment.</param>
		/// <param name="offset">The offset in the data buffer.</param>
		public int ReadLength(byte[] data, int offset) {
			// A tag and a length octet are both needed. With fewer than two bytes left, the offset
			// comes back unchanged.
			if ((((data.Length - offset)) < 2))
				return offset;
			TagByte = PeekByte(data, offset++);
			int x = 1;
			// High-tag-number form, with all five low tag bits set, is not supported.
			if ((TagByte & 31) == 31)
				throw new CodecException(305, StringDecryptor.DecryptText(226261351));
			int y = PeekByte(data, offset++);
			x++;
			// Ignoring bit 0x20, a 00 00 pair is taken as an end-of-contents marker and completes
			// the element immediately.
			Completed = (((TagByte & -33)) == 0) && (((y & -33)) == 0);
			if (Completed)
				return offset;
			if ((int)((y & 128)) > 0) {
				y = (byte)(y & -129);
				// Long-form count 0 (length octet 0x80) means indefinite length. HeaderLength is
				// left unset in that case.
				IsIndefinite = (y == 0);
				if (IsIndefinite) {
					IsEndOfContent = true;
					return offset;
				}
				// More than four length octets would overflow an int.
				if (y > 4)
					throw new CodecException(446, StringDecryptor.DecryptText(226261348));
				ContentLength = 0;
				if ((offset + y) > (data.Length))
					return offset - 2;
				for (int k = 0; (k < y); ++k) {
					// The length is big-endian. For example, 82 01 00 gives ContentLength 256 and
					// HeaderLength 4.
					ContentLength = ((ContentLength << 8) | PeekByte(data, offset++));
					x++;
				}
			}
			else
				ContentLength = y;
			IsEndOfContent = true;
			HeaderLength = x;
			return offset;
		}
		protected internal int PeekByte(byte[] data, int offset) {
			return (data[offset] & 255);
		}
		public byte[] GetEncoded() {
			return Encode().Buffer;
		}
		public EnvironmentProbe Encode() {
			BerCodec writer = new BerCodec();
			Write(writer);
			return writer.ReadBlock();
		}
		protected internal void VerifyTag() {
			// Tags are compared with the constructed bit 0x20 masked off, so 0x30 matches 0x10.
			if ((int)((TagByte & -33)) != (Tag & -33))
				throw new CodecException(222, CodecException.X(new object[] {
					StringDecryptor.DecryptString3(1537393812),
					Tag,
					StringDecryptor.DecodeString4(748154562),
					TagByte
				}, 917, 939));
		}
		public void CommitTag() {
			Tag = TagByte;
		}
		public int SkipEocMarker(byte[] data, int offset) {
			// In indefinite form, the content must be followed by 00 00. If fewer than two bytes
			// remain, the offset is returned unchanged, but Completed is still set below.
			if ((IsIndefinite)) {
				if ((offset + 1) >= data.Length)
					return offset;
				if ((PeekByte(data, offset) | PeekByte(data, offset + 1)) != 0)
					throw new CodecException(446, StringDecryptor.DecryptString3(1537393815));
				offset += 2;
			}
			Completed = true;
			return offset;
		}
	}
	class ValueElement : Asn1Element {
		public ValueElement() {
			Tag = 4;
		}
		public ValueElement(byte[] content) {
			Tag = 4;
			Content = content;
		}
		public override void Write(BerCodec writer) {
			writer.WriteBytes(Content, Tag);
		}
		internal static System.Text.RegularExpressions.GroupCollection MatchGroups(System.Text.RegularExpressions.Match match, int key1, int key2) {
			return match.Groups;
		}
		internal static System.TypeCode TypeCodeOf(Type type, int key1, int key2) {
			return System.Type.GetTypeCode(type);
		}
	}
	class ObjectIdentifierElement : Asn1Element {
		internal string Oid;
		public ObjectIdentifierElement() {
			Tag = 6;
		}
		public override void Write(BerCodec writer) {
			writer.WriteObjectId(Oid, Tag);
		}
		protected internal override void Finish() {
			Oid = FormatArcs(DecodeArcs());
		}
		private int[] DecodeArcs() {
			int count = 1;
			// Slot 0 is reserved. The first subidentifier lands in slot 1 and is later split into
			// two arcs, so at most 254 subidentifiers are accepted.
			int[] arcs = new int[255];
			if (ContentLength == 0)
				throw new CodecException(446, StringDecryptor.DecodeString3(1452862019));
			int position = 0;
			int remaining = ContentLength;
			while (remaining > 0) {
				int value = 0;
				int octet;
				do {
					octet = Content[position++] & 255;
					// If any of the top seven bits are set, the next 7-bit shift would overflow an
					// int.
					if ((value & 4261412864L) != 0L)
						throw new CodecException(446, StringDecryptor.DecryptString2(2062723212));
					// Each octet contributes its low seven bits, and a set high bit means more
					// octets follow.
					value = (value << 7) + (octet & -129);
					remaining--;
				} while ((octet & 128) != 0);
				if (count == 255)
					throw new CodecException(446, ErrorHelper.J(StringDecryptor.DecodeString(1698793385), (object)255, StringDecryptor.DecryptString3(1537393814), 917, 949));
				arcs[count++] = value;
			}
			int[] result = new int[count];
			ArrayCopier.d(arcs, 0, result, 0, count);
			// The first subidentifier encodes two arcs as 40*a+b. For example, 2A 86 48 decodes to
			// 42 and 840, which become 1, 2, 840.
			int first = result[1];
			result[0] = first / 40;
			result[1] = first % 40;
			return result;
		}
		private static string FormatArcs(int[] arcs) {
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			int length = arcs.Length;
			for (int z = 0; z < length; z++) {
				// Masking with 0xFFFFFFFF widens the arc to a non-negative long before it is
				// passed to Q.
				TextAppender.Q(builder, 4294967295L & arcs[z], 97, 70);
				// A dot goes between arcs but not after the last, giving text such as 1.2.840.
				if (z < length - 1)
					AdapterInfoMapper.AppendChar(builder, '.', 691, 725);
			}
			return builder.ToString();
		}
	}
}

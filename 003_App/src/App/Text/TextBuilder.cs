/*
 * Wraps a StringBuilder whose capacity is 2048 characters unless another is given, and sends every
 * append, read and length change through helper calls on it. Each Append returns the same
 * instance, so calls chain. Byte input is decoded with the encoding BinaryCodec.DefaultEncoding
 * returns, while ToBytes goes through BinaryCodec.EncodeUtf8.
 */
using System.Reflection;
using System.Text;

namespace App.Text
{
	[DefaultMember("Item")]
	internal sealed class TextBuilder
	{
		public int Length
		{
			get
			{
				return BuilderHelper.J(this.builder, 803, 874);
			}
			set
			{
				PeldeLix.PowerShellServer.Commands.Certificate.r(this.builder, value, 531, 632);
			}
		}

		internal TextBuilder(string text) : this()
		{
			this.Append(text);
		}

		internal TextBuilder() : this(2048)
		{
		}

		internal TextBuilder(int capacity)
		{
			this.builder = new StringBuilder(capacity);
		}

		internal void SetLength(int length)
		{
			// Goes through the Length setter, so both routes behave alike.
			this.Length = length;
		}

		public TextBuilder Append(byte value)
		{
			Multiplier.AppendByte(this.builder, value, 703, 729);
			return this;
		}

		public TextBuilder Append(object value)
		{
			// The object is first turned into a string, then follows the string path.
			return this.Append(NetworkHelpers.ToText(value, 254, 147));
		}

		public TextBuilder Append(TextBuilder other)
		{
			// Copies other's text as it is now; later changes to other don't appear here.
			return this.Append(other.ToText());
		}

		public TextBuilder Append(byte[] data)
		{
			// Covers the whole array as offset 0 and count data.Length; a null array throws before
			// any helper runs.
			return this.AppendBytes(data, 0, data.Length);
		}

		public TextBuilder AppendBytes(byte[] data, int offset, int count)
		{
			// Bytes are decoded to characters first, so with a multi-byte encoding the appended
			// character count can be smaller than count.
			PacketCodec.AppendChars(this.builder, nsoftware.Sys.Internal.Public.CSystemCrypto.GetCharsFromBytes(BinaryCodec.DefaultEncoding(), data, offset, count, 809, 815), 767, 656);
			return this;
		}

		public TextBuilder Append(string value)
		{
			RecordSession.AppendText(this.builder, value, 200, 165);
			return this;
		}

		public TextBuilder Append(char value)
		{
			AdapterInfoMapper.AppendChar(this.builder, value, 809, 847);
			return this;
		}

		public TextBuilder AppendChars(char[] chars, int offset, int count)
		{
			Asn1Element.AppendChars(this.builder, chars, offset, count, 1012, 919);
			return this;
		}

		public char CharAt(int index)
		{
			return HashHelper.r(this.builder, index, 601, 567);
		}

		public byte[] ToBytes()
		{
			return BinaryCodec.EncodeUtf8(this.ToText());
		}

		public string ToText()
		{
			return NetworkHelpers.ToText(this.builder, 393, 484);
		}

		public string Substring(int start, int length)
		{
			return CloneableBase.BuildString(this.builder, start, length, 1011, 937);
		}

		private StringBuilder builder;
	}
}

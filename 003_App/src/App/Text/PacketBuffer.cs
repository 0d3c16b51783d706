/*
 * A growable byte buffer for building and parsing binary messages. Writes append at Position, grow
 * Buffer when needed and advance both Position and Length. Reads consume bytes from Position and
 * check them against Length. Both directions share one Position, so a buffer that has just been
 * written must be rewound with ResetPosition before it is read back. Integer byte order is left to
 * the IntegerAccessor returned by the virtual CreateAccessor, and blocks and strings carry a
 * 4-byte length prefix.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography.X509Certificates;

namespace App.Text {
	internal class PacketBuffer {
		internal PacketBuffer()
		{
			// This virtual call runs before any subclass constructor body, so an override sees
			// only field initializers.
			this.Accessor = this.CreateAccessor();
		}

		internal PacketBuffer(byte[] data, int offset, int count) : this()
		{
			this.Attach(data, offset, count);
		}

		internal PacketBuffer(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// The array is preallocated but Length is reset to 0. Writes then fill it in place; with
		/// capacity 16, the first 16 bytes need no reallocation.
		/// </summary>
		internal PacketBuffer(int capacity) : this(new byte[capacity])
		{
			this.Length = 0;
		}

		protected internal virtual IntegerAccessor CreateAccessor()
		{
			IntegerAccessor accessor = new DirectIntegerAccessor();
			return accessor;
		}

		/// <summary>
		/// The array is stored as given. Length becomes its full size, and Position is left
		/// unchanged.
		/// </summary>
		public void SetBuffer(byte[] data)
		{
			this.Buffer = data;
			this.Length = data.Length;
		}

		public void Attach(byte[] data, int offset, int count)
		{
			// A whole array is adopted directly. Otherwise the Slice result becomes the buffer, so
			// Length equals count.
			if (offset == 0 && count == data.Length)
			{
				this.SetBuffer(data);
			}
			else
			{
				this.SetBuffer(BinaryCodec.Slice(data, offset, count));
			}
		}

		/// <summary>
		/// Bounded only by the array, not by Length or Position.
		/// </summary>
		public byte PeekByte(int index)
		{
			byte result;
			result = this.Buffer[index];
			return result;
		}

		/// <summary>
		/// Fixed-offset accessors do not grow the buffer or move Position or Length, so offset +
		/// size must already lie inside Buffer.
		/// </summary>
		public void WriteInt16At(int offset, long value)
		{
			this.Accessor.WriteValue(value, this.Buffer, offset, 2);
		}

		public int ReadInt16At(int offset)
		{
			int result;
			// The cast keeps the low 16 bits and sign-extends them, so an accessor result of 65535
			// becomes -1.
			result = (short)this.Accessor.ReadValue(this.Buffer, offset, 2);
			return result;
		}

		public void WriteInt32At(int offset, long value)
		{
			this.Accessor.WriteValue(value, this.Buffer, offset, 4);
		}

		public void WriteInt24At(int offset, int value)
		{
			this.Accessor.WriteValue(value, this.Buffer, offset, 3);
		}

		public int ReadInt24At(int offset)
		{
			int result;
			// No 24-bit sign extension is applied; the int is whatever the accessor returns.
			result = (int)this.Accessor.ReadValue(this.Buffer, offset, 3);
			return result;
		}

		public byte[] SubArray(int offset, int count)
		{
			byte[] result;
			result = BinaryCodec.Slice(this.Buffer, offset, count);
			return result;
		}

		public virtual int GetLength()
		{
			int result;
			result = this.Length;
			return result;
		}

		public virtual void CopyOut(int offset, int count, byte[] target, int targetOffset)
		{
			{
				// count is adjusted by CSystemTime.SmallerOf, first against the bytes after offset
				// and then against the room left in target.
				count = CSystemTime.SmallerOf(this.Length - offset, count, 460, 472);
				count = CSystemTime.SmallerOf(target.Length - targetOffset, count, 89, 77);
				ArrayCopier.Copy(this.Buffer, offset, target, targetOffset, count);
			}
		}

		public int GetPosition()
		{
			int result;
			result = this.Position;
			return result;
		}

		public void ResetPosition()
		{
			this.Position = 0;
		}

		public virtual byte[] ToArray()
		{
			byte[] result = null;
			{
				// When Length fills the array, the live Buffer itself is returned, and changes
				// through it affect this object.
				if (this.Length != this.Buffer.Length)
				{
					result = BinaryCodec.Slice(this.Buffer, 0, this.Length);
				}
				else
				{
					result = this.Buffer;
				}
			}
			return result;
		}

		public byte[] GetBuffer()
		{
			byte[] result;
			result = this.Buffer;
			return result;
		}

		public byte[] GetBytesFrom(int offset)
		{
			byte[] result;
			// Measured against Length, not Position.
			result = BinaryCodec.Slice(this.Buffer, offset, this.Length - offset);
			return result;
		}

		protected internal void EnsureCapacity(int count)
		{
			// Growth is to exactly Position + count. For an 8-byte buffer with Position 6 and
			// count 4, num is 2 and the new array holds 10 bytes. Only the first Position bytes
			// are carried over.
			int num = this.Position + count - this.Buffer.Length;
			if (num > 0)
			{
				byte[] array = new byte[this.Buffer.Length + num];
				ArrayCopier.Copy(this.Buffer, 0, array, 0, this.Position);
				this.Buffer = array;
			}
		}

		public void WriteAll(byte[] data)
		{
			this.WriteData(data, 0, data.Length);
		}

		public void WriteData(byte[] data, int offset, int count)
		{
			{
				this.EnsureCapacity(count);
				ArrayCopier.Copy(data, offset, this.Buffer, this.Position, count);
				this.Position += count;
			}
			// Length grows by count even when the write lands over earlier bytes after
			// ResetPosition.
			this.Length += count;
		}

		public void WriteNullTerminatedString(string value)
		{
			byte[] array = BinaryCodec.EncodeUtf8(value);
			int num = 0;
			// Copying stops at the first zero byte. For "hello", 5 bytes are written, then a
			// single 0 terminator, 6 in all.
			while (num < array.Length && array[num] != 0)
			{
				num++;
			}
			this.WriteData(array, 0, num);
			if (num == array.Length)
			{
				this.WriteByteValue(0);
			}
		}

		public void WriteBool(bool value)
		{
			// Encoded as one byte, 1 for true and 0 for false.
			this.WriteByte(value ? ((byte)1) : ((byte)0));
		}

		public void WriteByteValue(int value)
		{
			this.WriteByte((byte)value);
		}

		public void WriteByte(byte value)
		{
			{
				this.EnsureCapacity(1);
				this.Buffer[this.Position++] = value;
			}
			this.Length++;
		}

		public void WriteUInt16(int value)
		{
			this.WriteInteger(value, 2);
		}

		public void WriteInt16(short value)
		{
			this.WriteInteger((int)value, 2);
		}

		public void WriteInt24(int value)
		{
			this.WriteInteger(value, 3);
		}

		public void WriteInt32(int value)
		{
			this.WriteInteger(value, 4);
		}

		public void WriteUInt32(long value)
		{
			// Taking a long lets values up to 4294967295 fit the 4 bytes.
			this.WriteInteger(value, 4);
		}

		public void WriteInt64(long value)
		{
			this.WriteInteger(value, 8);
		}

		/// <summary>
		/// All sized writes come here: capacity is reserved, the accessor encodes value at
		/// Position, then Position and Length advance by size.
		/// </summary>
		private void WriteInteger(long value, int size)
		{
			{
				this.EnsureCapacity(size);
				this.Accessor.WriteValue(value, this.Buffer, this.Position, size);
				this.Position += size;
			}
			this.Length += size;
		}

		public void WriteEncodedString(string value, string encoding)
		{
			// The bytes from BinaryCodec.ReadProtectedFile for value and encoding are written as a
			// length-prefixed block.
			this.WriteBlock(BinaryCodec.ReadProtectedFile(value, encoding));
		}

		public void WriteString(string value)
		{
			this.WriteBlock(BinaryCodec.EncodeUtf8(value));
		}

		public virtual void WriteBlock(byte[] data)
		{
			this.WriteBlockSegment(data, 0, data.Length);
		}

		public void WriteBlockSegment(byte[] data, int offset, int count)
		{
			{
				// Room is reserved for the 4-byte prefix and the payload together. A 10-byte
				// payload adds 14 bytes: the prefix holding 10, then the data.
				this.EnsureCapacity(count + 4);
				this.WriteInt32(count);
				this.WriteData(data, offset, count);
			}
		}

		public void WritePadding(int count)
		{
			{
				this.EnsureCapacity(count);
				// The padding bytes come from CryptoUtil.FillRandomSegment rather than zeros.
				CryptoUtil.FillRandomSegment(this.Buffer, this.Position, count);
			}
			this.Position += count;
			this.Length += count;
		}

		protected internal void EnsureAvailable(int count)
		{
			// Throws when fewer than count bytes remain. With Position 8 and Length 10, a request
			// for 4 bytes fails.
			if (this.Position + count > this.Length)
			{
				throw new CodecException(0, StringDecryptor.DecryptString2(2062723296));
			}
		}

		public int ReadBytes(byte[] target, int offset, int count)
		{
			int result = default;
			{
				// A partial read does not throw; the returned count says how many bytes were
				// actually copied.
				count = CSystemTime.SmallerOf(this.Length - this.Position, count, 473, 461);
				ArrayCopier.Copy(this.Buffer, this.Position, target, offset, count);
				this.Position += count;
			}
			result = count;
			return result;
		}

		public byte[] ReadExactBytes(int count)
		{
			byte[] result = null;
			{
				// The check comes first, so the following ReadBytes always copies the full count.
				this.EnsureAvailable(count);
				byte[] array = new byte[count];
				this.ReadBytes(array, 0, count);
				result = array;
			}
			return result;
		}

		public string ReadNullTerminatedString()
		{
			string result = null;
			{
				int num = 0;
				num = this.Position;
				// The scan ends at the first zero byte or at Length. For "ab\0" at Position 0, num
				// stops at 2, two bytes are decoded and Position becomes 3.
				while (num < this.Length && this.Buffer[num] != 0)
				{
					num++;
				}
				if (num > this.Length)
				{
					throw new CodecException(0, StringDecryptor.DecodeString(1698793418));
				}
				string text = BinaryCodec.DecodeRange(this.Buffer, this.Position, num - this.Position);
				this.Position = num + 1;
				result = text;
			}
			return result;
		}

		public bool ReadBool()
		{
			bool result;
			result = (this.ReadByte() != 0);
			return result;
		}

		public byte ReadByte()
		{
			byte result = default;
			{
				this.EnsureAvailable(1);
				result = this.Buffer[this.Position++];
			}
			return result;
		}

		public long ReadIntegerOfSize(int size)
		{
			long result = default;
			{
				this.EnsureAvailable(size);
				// The value is read through the accessor before Position advances past it, so a
				// failed availability check leaves Position unchanged.
				long num = this.Accessor.ReadValue(this.Buffer, this.Position, size);
				this.Position += size;
				result = num;
			}
			return result;
		}

		public short ReadInt16()
		{
			short result;
			// The cast to short sign-extends the 2-byte value.
			result = (short)this.ReadIntegerOfSize(2);
			return result;
		}

		public int ReadInt24()
		{
			int result;
			result = (int)this.ReadIntegerOfSize(3);
			return result;
		}

		public int ReadInt32()
		{
			int result;
			result = (int)this.ReadIntegerOfSize(4);
			return result;
		}

		public string ReadEncodedString(string encoding)
		{
			string result;
			result = BinaryCodec.DecodeSafe(this.ReadBlock(), encoding);
			return result;
		}

		public string ReadString()
		{
			string result;
			result = BinaryCodec.ToText(this.ReadBlock());
			return result;
		}

		public virtual byte[] ReadBlock()
		{
			byte[] result;
			// The 4-byte prefix gives the byte count of the payload that follows.
			result = this.ReadExactBytes(this.ReadInt32());
			return result;
		}

		public virtual byte[] ReadBitBlock()
		{
			byte[] result;
			// The prefix counts bits and is rounded up to whole bytes: 9 bits reads 2 bytes, and 0
			// reads none.
			result = this.ReadExactBytes((this.ReadInt32() + 7) / 8);
			return result;
		}

		internal static void ApplySocketBlocking(Socket socket, bool blocking, int check, int key)
		{
			socket.Blocking = blocking;
		}

		internal static string PtrToUnicodeString(IntPtr pointer, int check, int key)
		{
			string result = null;
			{
				result = Marshal.PtrToStringUni(pointer);
			}
			return result;
		}

		/// <summary>
		/// Starts as the shared ComponentBase.EmptyBytes; the first write replaces it through
		/// EnsureCapacity.
		/// </summary>
		protected internal byte[] Buffer = ComponentBase.EmptyBytes;

		/// <summary>
		/// Count of valid bytes; Buffer may be longer.
		/// </summary>
		protected internal int Length = 0;

		/// <summary>
		/// Replaced in every constructor by CreateAccessor.
		/// </summary>
		protected internal IntegerAccessor Accessor = null;

		/// <summary>
		/// Cursor shared by reads and sequential writes.
		/// </summary>
		protected internal int Position = 0;
	}
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace PowerShellServer.core
{
    /// <summary>
    /// An SSH packet buffer (003 PacketBuffer with the 004 member names): big-endian
    /// integers, strings with a 4-byte length (RFC 4251), read from a position and
    /// appended at the end
    /// </summary>
    public class ByteWriter
    {
        private byte[] buffer;
        private int length;
        private int position;

        public ByteWriter()
        {
            buffer = new byte[256];
        }

        /// <summary>A reader over the data, positioned at its start</summary>
        public ByteWriter(byte[] data)
        {
            buffer = data;
            length = data.Length;
        }

        // ---- the content

        /// <summary>Length of the content</summary>
        public int c()
        {
            return length;
        }

        /// <summary>The read position</summary>
        public int i()
        {
            return position;
        }

        /// <summary>The underlying array (its content is the first c() bytes)</summary>
        public byte[] h()
        {
            return buffer;
        }

        /// <summary>A copy of the content</summary>
        public byte[] e()
        {
            return a(0, length);
        }

        public byte[] ToByteArray()
        {
            return e();
        }

        /// <summary>A copy of the content from the offset on</summary>
        public byte[] l(int offset)
        {
            return a(offset, length - offset);
        }

        public byte[] a(int offset, int count)
        {
            byte[] result = new byte[count];
            Array.Copy(buffer, offset, result, 0, count);
            return result;
        }

        public void a(int offset, int count, byte[] target, int targetOffset)
        {
            Array.Copy(buffer, offset, target, targetOffset, count);
        }

        /// <summary>The byte at the index, the read position unchanged</summary>
        public byte b(int index)
        {
            return buffer[index];
        }

        // ---- writing

        private void Ensure(int count)
        {
            if (length + count > buffer.Length)
            {
                byte[] larger = new byte[Math.Max(buffer.Length * 2, length + count)];
                Array.Copy(buffer, 0, larger, 0, length);
                buffer = larger;
            }
        }

        /// <summary>Appends the bytes as they are</summary>
        public void b(byte[] data, int offset, int count)
        {
            Ensure(count);
            Array.Copy(data, offset, buffer, length, count);
            length += count;
        }

        public void b(byte[] data)
        {
            b(data, 0, data.Length);
        }

        public void Write(byte[] data)
        {
            b(data, 0, data.Length);
        }

        public void a(byte value)
        {
            Ensure(1);
            buffer[length++] = value;
        }

        public void n(int value)
        {
            a((byte)value);
        }

        public void WriteByte(byte value)
        {
            a(value);
        }

        public void a(bool value)
        {
            a((byte)(value ? 1 : 0));
        }

        public void Write(bool value)
        {
            a(value);
        }

        private void WriteInteger(long value, int size)
        {
            Ensure(size);
            ByteUtilities.WriteBigEndian(value, buffer, length, size);
            length += size;
        }

        public void h(int value)
        {
            WriteInteger(value, 4);
        }

        public void WriteInt(int value)
        {
            WriteInteger(value, 4);
        }

        public void WriteInt32(int value)
        {
            WriteInteger(value, 4);
        }

        public void WriteLong(long value)
        {
            WriteInteger(value, 8);
        }

        /// <summary>Appends a string: 4-byte length, then the bytes</summary>
        public void a(byte[] data, int offset, int count)
        {
            WriteInteger(count, 4);
            b(data, offset, count);
        }

        /// <summary>Appends a string (or an mpint given as its two's complement bytes)</summary>
        public void a(byte[] data)
        {
            a(data, 0, data.Length);
        }

        public void WriteArray(byte[] data)
        {
            a(data, 0, data.Length);
        }

        public void b(string value)
        {
            a(Encoding.UTF8.GetBytes(value));
        }

        public void Write(string value)
        {
            b(value);
        }

        public void a(string value, string charset)
        {
            a(Encoding.GetEncoding(charset).GetBytes(value));
        }

        /// <summary>Appends random bytes (the KEXINIT cookie)</summary>
        public void j(int count)
        {
            byte[] random = new byte[count];
            RandomNumberGenerator.Create().GetBytes(random);
            b(random);
        }

        // ---- reading

        private void Need(int count)
        {
            if (position + count > length)
            {
                throw new ServerException(1002, "Unexpected end of SSH packet.");
            }
        }

        public void o(int count)
        {
            Need(count);
            position += count;
        }

        public byte f()
        {
            Need(1);
            return buffer[position++];
        }

        public byte ReadByte()
        {
            return f();
        }

        public bool g()
        {
            return f() != 0;
        }

        public bool ReadBoolean()
        {
            return g();
        }

        /// <summary>Reads an unsigned big-endian integer of the size</summary>
        public long i(int size)
        {
            Need(size);
            long value = ByteUtilities.ReadBigEndian(buffer, position, size);
            position += size;
            return value;
        }

        public int b()
        {
            return (int)i(4);
        }

        public int ReadInt()
        {
            return b();
        }

        public long ReadLong()
        {
            return i(8);
        }

        /// <summary>Reads a string's bytes</summary>
        public byte[] m()
        {
            int count = b();
            Need(count);
            byte[] data = a(position, count);
            position += count;
            return data;
        }

        public byte[] ReadByteString()
        {
            return m();
        }

        public string a()
        {
            return Encoding.UTF8.GetString(m());
        }

        public string ReadString()
        {
            return a();
        }

        public string a(string charset)
        {
            return Encoding.GetEncoding(charset).GetString(m());
        }

        /// <summary>Reads a number stored as its bit count, then (bits + 7) / 8 bytes (ssh.com key files)</summary>
        public byte[] p()
        {
            int count = (b() + 7) / 8;
            Need(count);
            byte[] data = a(position, count);
            position += count;
            return data;
        }
    }
}

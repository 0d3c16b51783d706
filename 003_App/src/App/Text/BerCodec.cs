using System;
using System.Text;
using Microsoft.VisualBasic;
using System.Windows.Forms;

namespace App.Text
{
    /// <summary> Encapsulates an ASN.1 DER-encoded value or part thereof that is to
    /// be parsed or built.
    /// </summary>
    internal sealed class BerCodec
    {
        protected internal byte[] Data = ComponentBase.EmptyBytes;
        protected internal int Position = 0;

        private int lengthStart = 0;
        private int valueStart = 0;
        protected internal int Length = 0; // End of this item
        protected internal int Header = 0; // Tag of the current item
        protected internal int PayloadLength = 0; // Length of the current item
        protected internal bool IsEmptyLength = false;
        protected internal bool IsNested = false;
        protected internal bool IsEndOfContents = false;
        private int outputTag = 0;
        // This is where the item data is built up when writing
        private EncryptedMemoryStream output = null;
        protected internal BerCodec Parent = null;
        internal bool UseDefiniteLength = true;
        internal int ContentLength = 0;

        internal BerCodec(byte[] data, int tag, BerCodec parent)
        {
            Data = data;
            outputTag = tag;
            IsNested = parent.IsEmptyLength;
            this.Length = data.Length;
            Parent = parent;
        }

        internal BerCodec(byte[] data)
        {
            Data = data;
            this.Length = data.Length;
        }

        internal BerCodec()
        {
            output = new EncryptedMemoryStream();
        }

        /// <summary> get the current tag
        /// </summary>
        /// <returns> the current tag
        /// </returns> 
        internal int GetHeader()
        {
            int header = Header;
            return header;
        }

        /// <returns> true if no further item remains
        /// </returns>
        internal bool IsExhausted()
        {
            bool exhausted = !this.HasMoreData();
            return exhausted;
        }

        /// <returns>
        /// true if another item exists; the read position is left unchanged
        /// </returns>
        protected internal bool HasMoreData()
        {
            bool result = default;
            int savedPosition = Position;
            int savedLength = PayloadLength;
            int savedHeader = Header;

            try
            {
                if (Position >= this.Length)
                {
                    result = false;
                }
                else
                {
                    this.ReadHeader();
                    if (IsEndOfContents)
                    {
                        result = false;
                    }
                    else
                    {
                        result = IsNested ? true : (Position + PayloadLength - 1 < Data.Length);
                    }
                }
            }
            catch (CodecException ex)
            {
                if (ex.GetCode() == 447)
                {
                    result = false;
                }
                else
                {
                    throw ex;
                }
            }

            Position = savedPosition;
            PayloadLength = savedLength;
            Header = savedHeader;

            return result;
        }

        /// <summary> Narrows the data to the payload of the current item
        /// </summary>
        /// <exception cref="CodecException">if length or data are malformed, ie not
        /// DER-encoded
        /// </exception>
        internal void TrimToPayload()
        {
            byte[] payload = default;
            bool fits = default;

            this.ReadHeader();
            fits = Position + PayloadLength <= Data.Length;

            if (!fits)
            {
                throw new CodecException(447, StringDecryptor.DecryptString(1421193856));
            }
            else
            {
                payload = new byte[PayloadLength];
                ArrayCopier.Copy(Data, Position, payload, 0, PayloadLength);
                Data = payload;
            }

            this.Length = PayloadLength;
            lengthStart = valueStart = 0;
            Position = 0;
        }

        internal static string FormatObjectId(int[] arcs)
        {
            bool isLast = default;

            var builder = new StringBuilder();
            int count = arcs.Length;

            for (int index = 0; index < count; index++)
            {
                TextAppender.Append(builder, 4294967295L & arcs[index], 260, 291);
                isLast = index >= count - 1;

                if (!isLast)
                {
                    AdapterInfoMapper.AppendChar(builder, '.', 1015, 913);
                }
            }

            return builder.ToString();
        }

        /// <summary> Reads the current item as a signed integer value.
        /// </summary>
        /// <returns> The integer value of the current item
        /// </returns>
        /// <exception cref="CodecException">if length or data are malformed, ie not DER-encoded
        /// </exception> 
        internal int ReadLength()
        {
            int index = default, value = default;

            this.ReadHeader();
            if (PayloadLength > 4)
            {
                for (index = 0; index < PayloadLength - 4; ++index)
                {
                    if (PeekByte() != 0)
                    {
                        throw new CodecException(446, StringDecryptor.DecryptString3(1537393815));
                    }
                }
            }

            value = (PeekByte() & 128) == 0 ? 0 : -1;

            index = 0;
            while (index < PayloadLength)
            {
                value = value << 8 | ReadByte();
                ++index;
            }

            return value;
        }

        /// <summary> get the contents of the current item as a subparser
        /// </summary>
        /// <returns> a parser for the contents of the current item.
        /// </returns>
        protected internal BerCodec CreateSubReader()
        {
            BerCodec result = default;

            this.ReadHeader();
            BerCodec reader = null;
            reader = new BerCodec(Data, Header, this);
            reader.Position = Position;

            if (!IsEmptyLength)
            {
                reader.Length = Position + PayloadLength;
            }

            result = reader;

            return result;
        }

        /// <summary> Checks that no item remains and hands the read position back to the parent
        /// </summary>
        /// <exception cref="CodecException">if another item remains
        /// </exception>
        protected internal void SyncParent()
        {
            if (!this.IsExhausted())
            {
                throw new CodecException(446, StringDecryptor.DecryptString2(2062723203));
            }

            if (IsNested)
            {
                // step over the end-of-contents octets
                Position += 2;
            }

            if (Parent != null)
            {
                Parent.Position = Position;
            }
        }

        /// <summary> Returns the contents of the current item.
        /// </summary>
        /// <returns> returns the current item as a byte array
        /// </returns>
        /// <exception cref="CodecException">if length or data are malformed, ie not DER-encoded
        /// </exception> 
        internal byte[] ReadElement()
        {
            byte[] content = default;
            BerCodec reader = default;
            ByteBuffer collected = default;
            byte[] result = default;

            this.ReadHeader();

            if (!IsEmptyLength)
            {
                if (Position + PayloadLength > Data.Length)
                {
                    throw new CodecException(447, StringDecryptor.DecryptString(1421193856));
                }

                content = new byte[PayloadLength];
                ArrayCopier.Copy(Data, Position, content, 0, PayloadLength);
                Position += PayloadLength;

                result = content;
            }
            else
            {
                if ((Header | 32) == 0)
                {
                    throw new CodecException(446, StringDecryptor.DecryptString(1421193859));
                }

                Position -= 2;

                reader = this.CreateSubReader();
                collected = new ByteBuffer();
                while (!reader.IsExhausted())
                {
                    collected.AppendAllBytes(reader.ReadElement());
                }

                reader.SyncParent();
                result = collected.ToArray();
            }

            return result;
        }

        /// <summary> Return an OID as the x.x.x. notation string
        /// </summary>
        /// <returns> the OID as x.x.x.
        /// </returns>
        /// <exception cref="CodecException">if length or data are malformed, ie not DER-encoded
        /// </exception> 
        internal string ReadObjectIdText()
        {
            string text = FormatObjectId(this.ReadObjectIdArcs());
            return text;
        }

        /// <summary> return the current item's OID as an array of integers, one for each term in the OID.
        /// </summary>
        /// <returns> the current tag's OID as an array of integers
        /// </returns>
        /// <exception cref="CodecException">if length or data are malformed, ie not DER-encoded
        /// </exception> 
        internal int[] ReadObjectIdArcs()
        {
            int value = default, remaining = default, octet = default;
            int[] trimmed = default;
            int count;
            int[] arcs;
            int[] result;
            bool empty;

            count = 1;
            arcs = new int[255];

            this.ReadHeader();

            empty = PayloadLength == 0;

            if (empty)
            {
                throw new CodecException(446, StringDecryptor.DecodeString4(748154563));
            }

            remaining = PayloadLength;

            while (remaining > 0)
            {
                value = 0;

                do
                {
                    octet = this.ReadByte();

                    if ((value & 4261412864L) != 0)
                    {
                        throw new CodecException(446, StringDecryptor.DecodeString4(748154572));
                    }

                    value = (value << 7) + (octet & -129);
                    remaining--;
                }
                while ((octet & 128) != 0);

                if (count == 255)
                {
                    throw new CodecException(446, ErrorHelper.Format(StringDecryptor.DecryptString(1421193858), 255, StringDecryptor.DecryptText(226261349), 812, 780));
                }

                arcs[count++] = value;
            }

            trimmed = new int[count];
            ArrayCopier.Copy(arcs, 0, trimmed, 0, count);

            value = trimmed[1];
            trimmed[0] = value / 40;
            trimmed[1] = value % 40;

            result = trimmed;

            return result;
        }

        /// <summary> reads an item whose content has to be empty</summary>
        /// <exception cref="CodecException">if length or data are malformed, ie not DER-encoded
        /// </exception> 
        internal void ReadEmptyContent()
        {
            bool empty = default;

            this.ReadHeader();

            empty = PayloadLength == 0;

            if (!empty)
            {
                throw new CodecException(446, StringDecryptor.DecodeString(1698793384));
            }
        }

        /// <summary> Reads the tag and the length of the next item
        /// </summary>
        /// <seealso cref="Header">
        /// </seealso>
        /// <seealso cref="PayloadLength">
        /// </seealso>
        /// <exception cref="CodecException">if length or data are malformed, ie not DER-encoded
        /// </exception> 
        internal void ReadHeader()
        {
            bool singleByteTag = default;

            Header = this.ReadByte();
            singleByteTag = !((Header & 31) == 31);

            if (!singleByteTag)
            {
                throw new CodecException(305, StringDecryptor.DecodeString2(838501858));
            }
            else
            {
                this.ReadLengthPrefix();
            }
        }

        internal void ReadLengthPrefix()
        {
            int lengthByte = default, index = default;

            lengthByte = this.ReadByte();
            IsEndOfContents = (Header & -33) == 0 && (lengthByte & -33) == 0;

            if (IsEndOfContents)
            {
                return;
            }

            if ((lengthByte & 128) <= 0)
            {
                IsEmptyLength = false;
                PayloadLength = lengthByte;
            }
            else
            {
                lengthByte = (byte)(lengthByte & -129);
                IsEmptyLength = lengthByte == 0;

                if (!IsEmptyLength)
                {
                    if (lengthByte > 4)
                    {
                        throw new CodecException(446, StringDecryptor.DecodeString4(748154563));
                    }

                    PayloadLength = 0;
                    index = 0;
                    while (index < lengthByte)
                    {
                        PayloadLength = PayloadLength << 8 | this.ReadByte();
                        index++;
                    }
                }
            }
        }

        /// <summary> Returns the next byte without advancing
        /// </summary>
        /// <returns> the next byte
        /// </returns>
        protected internal int PeekByte()
        {
            int value = default;
            bool atEnd = default;

            atEnd = Position >= this.Length;

            if (atEnd)
            {
                throw new CodecException(447, StringDecryptor.DecryptString2(2062723202));
            }
            else
            {
                value = Data[Position] & 255;
            }

            return value;
        }

        /// <summary> This next byte in the current item
        /// </summary>
        /// <returns> the next byte in the current item
        /// </returns>
        internal int ReadByte()
        {
            int value = default;
            bool atEnd = default;
            int index;

            atEnd = Position >= this.Length;
            if (atEnd)
            {
                throw new CodecException(447, StringDecryptor.Decode(1153487706));
            }
            else
            {
                byte[] data = Data;
                Position = (index = Position) + 1;
                value = data[index] & 255;
            }

            return value;
        }

        internal void SetUseDefiniteLength(bool value)
        {
            UseDefiniteLength = value;
        }

        internal byte[] ReadBlockData()
        {
            EnvironmentProbe block = this.ReadBlock();
            byte[] data = block.Buffer;

            return data;
        }

        internal EnvironmentProbe ReadBlock()
        {
            EnvironmentProbe result = default;
            EnvironmentProbe block = null;
            EncryptedMemoryStream framed = null;

            block = new EnvironmentProbe();

            if (outputTag == 0)
            {
                block.Buffer = output.ToArray();
                block.Attempts = ContentLength;
            }
            else
            {
                framed = new EncryptedMemoryStream();
                try
                {
                    if (ContentLength <= 0 && UseDefiniteLength)
                    {
                        WriteTagAndLength(framed, outputTag, (int)output.Length());
                    }
                    else
                    {
                        WriteIndefiniteStart(framed, outputTag);
                        block.Attempts = ContentLength + 2;
                    }

                    framed.Write(output.ToArray());

                    if (block.Attempts != 0)
                    {
                        framed.Write(new byte[2]);
                    }

                    block.Buffer = framed.ToArray();
                }
                catch (System.IO.IOException ex)
                {
                    throw new CodecException(ex);
                }
            }

            result = block;

            return result;
        }

        internal static int[] EncodeObjectId(string text)
        {
            int[] result = default;
            int[] arcs;
            int count, start, end, length;
            int[] trimmed;

            arcs = new int[255];
            count = 0;
            start = 0;
            end = 0;
            length = StringLengthHelper.GetLength(text, 741, 736);

            while (end < length)
            {
                start = end;
                while (start < length && !StringPredicate.IsDigit(NetworkHelpers.GetCharAt(text, start, 326, 293), 713, 754))
                {
                    start++;
                }

                end = start;
                while (end < length && StringPredicate.IsDigit(NetworkHelpers.GetCharAt(text, end, 779, 872), 252, 199))
                {
                    end++;
                }

                if (start != end)
                {
                    arcs[count++] = (int)HmacVariantB.ParseInt64(BinaryCodec.SubstringRange(text, start, end), 665, 704);
                }
            }

            trimmed = new int[count];
            ArrayCopier.Copy(arcs, 0, trimmed, 0, count);
            result = trimmed;

            return result;
        }

        /// <summary> Sets the tag that is written for the whole item on output
        /// </summary>
        /// <param name="mode"> the tag
        /// </param>
        internal void SetMode(int mode)
        {
            outputTag = mode;
        }

        /// <summary> Appends the data of a block to the current buffer
        /// </summary>
        /// <param name="block"> the block to append</param>
        /// <exception cref="CodecException">if putting of item data fails. Since this is merely a data structure without
        /// IO backuping, it will not happen.
        /// </exception> 
        internal void WriteBlock(EnvironmentProbe block)
        {
            bool hasLength = default;

            hasLength = block.Attempts <= 0 ? false : true;

            if (hasLength)
            {
                ContentLength = block.Attempts + (int)output.Length();
            }

            try
            {
                output.Write(block.Buffer);
            }
            catch (System.IO.IOException ex)
            {
                throw new CodecException(ex);
            }
        }

        /// <summary> Output an INTEGER int value
        /// </summary>
        /// <param name="value"> the int value
        /// </param>
        /// <exception cref="CodecException">if putting of item data fails. Since this is merely a data structure without
        /// IO backuping, it will not happen.
        /// </exception> 
        internal void WriteInt(int value)
        {
            this.WriteTaggedInt(value, 2);
        }

        /// <summary> Output a NULL TLV to the current buffer
        /// </summary>
        /// <exception cref="CodecException">if putting of item data fails. Since this is merely a data structure without
        /// IO backuping, it will not happen.
        /// </exception> 
        internal void WriteNull()
        {
            this.WriteTag(5);
        }

        /// <summary> Output an OID TLV to the current buffer, given the string representation.
        /// </summary>
        /// <param name="text"> the string representation of the OID (x.x.x...)
        /// </param>
        /// <param name="kind">      not used
        /// </param>
        /// <exception cref="CodecException">if putting of item data fails. Since this is merely a data structure without
        /// IO backuping, it will not happen.
        /// </exception> 
        internal void WriteObjectId(string text, int kind)
        {
            this.WriteObjectIdArcs(EncodeObjectId(text), 6);
        }

        /// <summary> Output an OID TLV to the current buffer, given the string representation.
        /// </summary>
        /// <param name="text">      the string representation of the OID (x.x.x...)
        /// </param>
        /// <exception cref="CodecException">if putting of item data fails. Since this is merely a data structure without
        /// IO backuping, it will not happen.
        /// </exception> 
        internal void WriteObjectIdText(string text)
        {
            this.WriteObjectIdArcs(EncodeObjectId(text), 6);
        }

        /// <summary> Sets the SEQUENCE tag (0x30) for the whole item
        /// </summary>
        internal void SetSequenceMode()
        {
            outputTag = 48;
        }


        /// <summary> Output an integer value to the current buffer
        /// </summary>
        /// <param name="value"> the integer value
        /// </param>
        /// <param name="tag">		the typecode for the output
        /// </param>
        /// <exception cref="CodecException">if putting of item data fails. Since this is merely a data structure without
        /// IO backuping, it will not happen.
        /// </exception> 
        internal void WriteTaggedInt(int value, int tag)
        {
            uint mask = default;
            int count = default;

            mask = 4286578688u;
            count = 4;

            while (((value & mask) == 0 || (value & mask) == mask) && count > 1)
            {
                count--;
                value <<= 8;
            }

            try
            {
                WriteTagAndLength(output, tag, count);
            }
            catch (System.IO.IOException ex)
            {
                throw new CodecException(ex);
            }

            mask = 4278190080u;
            while (count > 0)
            {
                output.Write((int)((value & mask) >> 24));

                value <<= 8;
                count--;
            }
        }

        /// <summary> Output a byte array to the current buffer
        /// </summary>
        /// <param name="data"> the byte array
        /// </param>
        /// <param name="tag">      the type code for the output
        /// </param>
        /// <exception cref="CodecException">if putting of item data fails. Since this is merely a data structure without
        /// IO backuping, it will not happen.
        /// </exception> 
        internal void WriteBytes(byte[] data, int tag)
        {
            bool present = default;

            present = data == null ? false : true;

            if (!present)
            {
                throw new CodecException(445, StringDecryptor.DecryptString2(2062723201));
            }

            try
            {
                WriteTagAndLength(output, tag, data.Length);
                output.Write(data);
            }
            catch (System.IO.IOException ex)
            {
                throw new CodecException(ex);
            }
        }

        /// <summary> Output a bit string to the current buffer.
        /// Requires at least one byte.
        /// </summary>
        /// <param name="data"> a byte array containing the first byte is the number
        /// of unused bits, the following bits the actual bits of the bit string.
        /// </param>
        /// <param name="tag">      typecode
        /// </param>
        /// <exception cref="CodecException">if the first byte of the Byte array is not in the value range
        /// 0-7 or if the array length is zero, or if the array is (null)
        /// </exception> 
        internal void WriteBitString(byte[] data, int tag)
        {
            bool valid = default;

            valid = data == null ? false : true;
            valid = valid && data.Length != 0;
            valid = valid && data[0] <= 7;

            if (!valid)
            {
                throw new CodecException(445, StringDecryptor.DecodeString(1698793387));
            }

            this.WriteBytes(data, tag);
        }

        /// <summary> Output an empty TLV with the given tag to the current buffer
        /// </summary>
        /// <param name="tag">      the typecode for the output
        /// </param>
        /// <exception cref="CodecException">if putting of item data fails. Since this is merely a data structure without
        /// IO backuping, it will not happen.
        /// </exception> 
        internal void WriteTag(int tag)
        {
            try
            {
                WriteTagAndLength(output, tag, 0);
            }
            catch (System.IO.IOException ex)
            {
                throw new CodecException(ex);
            }
        }

        /// <summary> Output an array of Object Identifier components to the current buffer
        /// </summary>
        /// <param name="arcs">      the array of integer components of an OID (x.x.x....)
        /// </param>
        /// <param name="tag"> typecode
        /// </param>
        /// <exception cref="CodecException">if putting of item data fails. Since this is merely a data structure without
        /// IO backuping, it will not happen.
        /// </exception> 
        private void WriteObjectIdArcs(int[] arcs, int tag)
        {
            int count = default, index = default;
            uint value = default, mask = default, probe = default;
            int shift = default, probeShift = default;
            EncryptedMemoryStream encoded = default;
            byte[] bytes;

            count = arcs.Length;
            index = 0;

            encoded = new EncryptedMemoryStream();

            if (count >= 2)
            {
                encoded.Write(40 * arcs[0] + arcs[1]);
                index += 2;
            }
            else
            {
                encoded.Write(0);
                index++;
            }

            while (index < count)
            {
                value = (uint)arcs[index++];

                if (value < 127u)
                {
                    encoded.Write((long)value);
                    continue;
                }

                mask = 127u;
                shift = 0;

                for (probe = 127u, probeShift = 0; probe != 0u; probe <<= 7, probeShift += 7)
                {
                    if ((value & probe) != 0u)
                    {
                        mask = probe;
                        shift = probeShift;
                    }
                }

                while (mask != 127u)
                {
                    if (mask == 31457280u)
                    {
                        mask = 266338304u;
                    }

                    encoded.Write((long)((value & mask) >> shift | 128u));

                    mask >>= 7;
                    shift -= 7;
                }

                encoded.Write((long)(value & mask));
            }

            bytes = encoded.ToArray();

            try
            {
                WriteTagAndLength(output, tag, bytes.Length);
                output.Write(bytes);
            }
            catch (System.IO.IOException ex)
            {
                throw new CodecException(ex);
            }
        }

        /// <summary> Copy the contents of another codec's buffer to the current buffer
        /// </summary>
        /// <param name="other"> the other codec
        /// </param>
        /// <exception cref="CodecException">if putting of item data fails. Since this is merely a data structure without
        /// IO backuping, it will not happen.
        /// </exception> 
        internal void WriteReader(BerCodec other)
        {
            try
            {
                if (other.outputTag != 0)
                {
                    WriteTagAndLength(output, other.outputTag, (int)other.output.Length());
                }

                output.Write(other.output.ToArray());
            }
            catch (System.IO.IOException ex)
            {
                throw new CodecException(ex);
            }
        }

        private static void WriteTagAndLength(BufferedStreamBase stream, int tag, int length)
        {
            stream.Write(tag);
            WriteLengthBytes(stream, length);
        }

        private static void WriteIndefiniteStart(BufferedStreamBase stream, int tag)
        {
            stream.Write(tag);
            stream.Write(128);
        }

        private static void WriteLengthBytes(BufferedStreamBase stream, int length)
        {
            int byteCount = default, index = default;

            if (length < 128)
            {
                stream.Write(length);
            }
            else
            {
                byteCount = 0;

                for (index = 0; index < 4; index++)
                {
                    if (length >> 8 * index != 0)
                    {
                        byteCount = index + 1;
                    }
                }

                stream.Write(byteCount | 128);

                index = byteCount;
                while (index > 0)
                {
                    stream.Write((long)((length >> (8 * index - 8)) & 255));
                    index--;
                }
            }
        }
    }
}

namespace PowerShellServer.core
{
    /// <summary>
    /// One BER element (the role of 003 Asn1Element under the names the 004 node files use): its tag, its content
    /// and the state of a decode that may be fed in parts. A plain instance holds any element as raw content.
    /// </summary>
    internal class Asn1Element
    {
        internal int ExpectedTag = 5;

        internal byte[] Content = new byte[0];

        /// <summary>whether the element is present (optional elements are written and read only then)</summary>
        internal bool Complete = true;

        internal bool Finished = false;

        internal bool HeaderRead = false;

        internal bool Indefinite = false;

        internal int DecodedTag = 0;

        internal int ContentLength = 0;

        internal int HeaderLength = 0;

        private bool checkTag = true;

        public void SetTag(int tag)
        {
            ExpectedTag = tag;
        }

        public void SetCheckTag(bool check)
        {
            checkTag = check;
        }

        public bool IsComplete()
        {
            return Complete;
        }

        public void SetComplete(bool complete)
        {
            Complete = complete;
        }

        /// <summary>takes the tag that was decoded as the element's tag</summary>
        public void CaptureTag()
        {
            ExpectedTag = DecodedTag;
        }

        public virtual void WriteTo(BerStream output)
        {
            output.WriteTaggedBytes(Content, ExpectedTag);
        }

        public byte[] GetBytes()
        {
            BerStream output = new BerStream();
            WriteTo(output);
            return output.GetEncodedBytes();
        }

        public void Decode(byte[] data)
        {
            ReadFrom(data, 0);
            if (!Finished)
            {
                throw new ServerException(447, "Error decoding: not enough data.");
            }
        }

        /// <summary>reads the element from data at offset; returns the offset after what was read</summary>
        public virtual int ReadFrom(byte[] data, int offset)
        {
            if (Finished)
            {
                return offset;
            }
            if (!HeaderRead)
            {
                offset = ReadHeader(data, offset);
                if (!HeaderRead || Finished)
                {
                    return offset;
                }
                if (!Indefinite && ContentLength == 0)
                {
                    Finished = true;
                    FinishContent();
                    return offset;
                }
                if (checkTag && (DecodedTag & ~32) != (ExpectedTag & ~32))
                {
                    throw new ServerException(222, "Unexpected tag: expected " + ExpectedTag + ", found " + DecodedTag + ".");
                }
            }
            offset = ReadContent(data, offset);
            if (Finished)
            {
                FinishContent();
            }
            return offset;
        }

        protected internal virtual int ReadContent(byte[] data, int offset)
        {
            if (Indefinite)
            {
                throw new ServerException(702, "Indefinite length encoding of primitive elements is not supported.");
            }
            if (offset + ContentLength > data.Length)
            {
                return offset;
            }
            Content = ByteUtilities.k(data, offset, ContentLength);
            offset += ContentLength;
            return ReadTrailer(data, offset);
        }

        protected internal virtual void FinishContent()
        {
        }

        /// <summary>reads the tag and length; an end-of-contents marker finishes the element</summary>
        public int ReadHeader(byte[] data, int offset)
        {
            if (data.Length - offset < 2)
            {
                return offset;
            }
            int start = offset;
            DecodedTag = ReadByte(data, offset++);
            if ((DecodedTag & 31) == 31)
            {
                throw new ServerException(305, "Multi-byte tags are not supported.");
            }
            int length = ReadByte(data, offset++);
            HeaderRead = true;
            if (DecodedTag == 0 && length == 0)
            {
                Finished = true;
                return offset;
            }
            if ((length & 128) != 0)
            {
                length &= 127;
                Indefinite = length == 0;
                if (length > 4)
                {
                    throw new ServerException(446, "Error decoding: length too long.");
                }
                if (offset + length > data.Length)
                {
                    HeaderRead = false;
                    return start;
                }
                ContentLength = 0;
                for (int i = 0; i < length; i++)
                {
                    ContentLength = (ContentLength << 8) | ReadByte(data, offset++);
                }
            }
            else
            {
                ContentLength = length;
            }
            HeaderLength = offset - start;
            return offset;
        }

        /// <summary>the end of the element: the end-of-contents marker of an indefinite length</summary>
        public int ReadTrailer(byte[] data, int offset)
        {
            if (Indefinite)
            {
                if (offset + 1 >= data.Length)
                {
                    return offset;
                }
                if ((ReadByte(data, offset) | ReadByte(data, offset + 1)) != 0)
                {
                    throw new ServerException(446, "Error decoding: end of contents expected.");
                }
                offset += 2;
            }
            Finished = true;
            return offset;
        }

        protected internal int ReadByte(byte[] data, int offset)
        {
            return data[offset] & 255;
        }
    }
}

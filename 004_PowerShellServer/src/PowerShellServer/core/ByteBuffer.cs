using System;

namespace PowerShellServer.core
{
    internal class ByteBuffer
    {
        private byte[] buffer;
        private int count;
        private int fixedCapacity;
        public void SetSuppressGc(bool value)
        {
            gcOnGrow = value;
        }
        private string xwebName = ByteUtilities.a().WebName;
        private bool gcOnGrow = false;
        internal ByteBuffer()
        {
            this.buffer = new byte[256];
            this.fixedCapacity = -1;
        }
        internal ByteBuffer(string str)
            : this(ByteUtilities.f(str))
        {
        }
        internal ByteBuffer(byte[] buf)
            : this(buf, 0, buf.Length)
        {
        }
        internal ByteBuffer(byte[] buf, int offset, int length)
        {
            this.fixedCapacity = -1;
            this.Assign(buf, offset, length);
        }
        internal ByteBuffer(int capacity)
        {
            this.buffer = new byte[capacity];
            this.fixedCapacity = capacity;
        }
        internal ByteBuffer SetEncoding(string encodingName)
        {
            this.xwebName = encodingName;
            return this;
        }
        internal void Reset()
        {
            this.count = 0;
            if (!(this.fixedCapacity == -1 || this.buffer.Length == this.fixedCapacity))
                this.buffer = new byte[this.fixedCapacity];
        }
        internal ByteBuffer Assign(byte[] buf, int offset, int length)
        {
            if (this.buffer != null && this.buffer.Length > length)
            {
                ArrayCopier.a(buf, offset, this.buffer, 0, length);
            }
            else
            {
                this.buffer = ByteUtilities.k(buf, offset, length);
            }
            this.count = length;
            return this;
        }
        internal ByteBuffer Assign(byte[] buf, int length)
        {
            return this.Assign(buf, 0, length);
        }
        internal ByteBuffer Assign(byte[] buf)
        {
            return this.Assign(buf, buf.Length);
        }
        internal ByteBuffer Assign(string str)
        {
            return this.Assign(ByteUtilities.a(str, this.xwebName));
        }
        internal ByteBuffer Write(byte[] buf)
        {
            return this.count == 0 ? this.Assign(buf) : this.Append(buf);
        }
        internal ByteBuffer Write(byte[] buf, int offset, int length)
        {
            return this.count == 0 ? this.Assign(buf, offset, length) : this.Append(buf, offset, length);
        }
        internal ByteBuffer Append(ByteBuffer dbuf)
        {
            this.Append(dbuf.ToArray());
            return this;
        }
        internal ByteBuffer Append(string str)
        {
            return this.Append(ByteUtilities.a(str, this.xwebName));
        }
        internal ByteBuffer Append(byte[] buf)
        {
            return this.Append(buf, 0, buf.Length);
        }
        internal ByteBuffer Append(byte[] buf, int offset, int length)
        {
            if (buf != null)
            {
                int iLen = length;
                this.EnsureCapacity(iLen);
                ArrayCopier.a(buf, offset, this.buffer, this.count, iLen);
                this.count += iLen;
            }
            return this;
        }
        internal ByteBuffer Append(int n)
        {
            return this.Append(ByteUtilities.d(n));
        }
        internal ByteBuffer Append(int msb, int lsb)
        {
            return this.Append(ByteUtilities.b(msb, lsb));
        }
        internal ByteBuffer Append(long l)
        {
            return this.Append(ByteUtilities.b(l, 8));
        }
        internal ByteBuffer Append(byte b)
        {
            this.EnsureCapacity(1);
            this.buffer[this.count++] = b;
            return this;
        }
        internal ByteBuffer Remove(int startRemove, int endRemove)
        {
            if (!(startRemove < 0 || startRemove >= endRemove || endRemove > this.count))
            {
                ArrayCopier.a(this.buffer, endRemove, this.buffer, startRemove, this.count - endRemove);
                this.count -= endRemove - startRemove;
            }
            return this;
        }
        internal ByteBuffer Truncate(int startRemove)
        {
            return this.Remove(startRemove, this.count);
        }
        internal ByteBuffer Replace(byte[] beginBuf, byte[] endBuf, int offSet)
        {
            while (0 <= offSet && offSet < this.count)
            {
                int iSearchIndex = this.IndexOf(beginBuf, offSet);
                if (iSearchIndex == -1)
                    break;
                int endIndex = iSearchIndex + beginBuf.Length;
                int eEndIndex = iSearchIndex + endBuf.Length;
                int iBufLen = eEndIndex - endIndex;
                this.EnsureCapacity(iBufLen);
                ArrayCopier.a(this.buffer, endIndex, this.buffer, eEndIndex, this.count - endIndex);
                ArrayCopier.a(endBuf, 0, this.buffer, iSearchIndex, endBuf.Length);
                offSet = iSearchIndex + endBuf.Length;
                this.count += iBufLen;
            }
            return this;
        }
        internal ByteBuffer Replace(byte[] beginBuf, byte[] endBuf)
        {
            return this.Replace(beginBuf, endBuf, 0);
        }
        private void EnsureCapacity(int lenIn)
        {
            int iLen = this.count + lenIn;
            if (this.buffer.Length < iLen)
            {
                byte[] newBuf = new byte[iLen + iLen / 4];
                ArrayCopier.a(this.buffer, 0, newBuf, 0, this.count);
                this.buffer = newBuf;
                if (gcOnGrow)
                    System.GC.Collect();
            }
        }
        internal static bool StartsWith(byte[] bufFull, byte[] bufCompare)
        {
            if (!(bufFull.Length >= bufCompare.Length))
                return false;
            for (int i = 0; i < bufCompare.Length; i++)
            {
                if (bufFull[i] != bufCompare[i])
                    return false;
            }
            return true;
        }
        internal static bool EndsWith(byte[] bufFull, byte[] bufCompare)
        {
            if (!(bufFull.Length >= bufCompare.Length))
                return false;
            for (int i = 1; i <= bufCompare.Length; i++)
            {
                if (bufFull[bufFull.Length - i] != bufCompare[bufCompare.Length - i])
                {
                    return false;
                }
            }
            return true;
        }
        internal static int IndexOf(byte[] buf, byte[] subBuf, int offSet)
        {
            return ByteBuffer.IndexOf(buf, subBuf, offSet, buf.Length);
        }
        internal static int IndexOf(byte[] buf, byte[] subBuf, int offSet, int maxIndex)
        {
            int maxSearch = maxIndex - subBuf.Length + 1;
            if (subBuf.Length == 0 || maxSearch < 0)
                return -1;
            byte FirstSub = subBuf[0];
            for (int i = offSet; i < maxSearch; i++)
            {
                if (buf[i] == FirstSub)
                {
                    int j;
                    for (j = 1; j < subBuf.Length; j++)
                    {
                        if (buf[i + j] != subBuf[j])
                            break;
                    }
                    if (j == subBuf.Length)
                        return i;
                }
            }
            return -1;
        }
        internal static int IndexOf(byte[] buf, byte[] subBuf)
        {
            return ByteBuffer.IndexOf(buf, subBuf, 0, buf.Length);
        }
        internal int IndexOf(byte[] subBuf, int offSet)
        {
            return ByteBuffer.IndexOf(this.buffer, subBuf, offSet, this.count);
        }
        internal int IndexOf(byte[] subBuf, int offSet, int maxIndex)
        {
            return ByteBuffer.IndexOf(this.buffer, subBuf, offSet, maxIndex);
        }
        internal int IndexOf(byte[] subBuf)
        {
            return ByteBuffer.IndexOf(this.buffer, subBuf, 0, this.count);
        }
        internal static int LastIndexOf(byte[] buf, byte[] subBuf, int offSet, int minIndex)
        {
            offSet -= subBuf.Length - 1;
            if (offSet < 0)
            {
                return -1;
            }
            byte FirstSub = subBuf[0];
            for (int i = offSet; i > minIndex; --i)
            {
                if (buf[i] == FirstSub)
                {
                    int j;
                    for (j = 1; j < subBuf.Length; j++)
                    {
                        if (buf[i + j] != subBuf[j])
                            break;
                    }
                    if (j == subBuf.Length)
                        return i;
                }
            }
            return -1;
        }
        internal static int LastIndexOf(byte[] buf, byte[] subBuf)
        {
            return ByteBuffer.LastIndexOf(buf, subBuf, buf.Length - 1, -1);
        }
        internal int LastIndexOf(byte[] subBuf, int offSet)
        {
            return ByteBuffer.LastIndexOf(this.buffer, subBuf, offSet, -1);
        }
        internal int LastIndexOf(byte[] subBuf)
        {
            return ByteBuffer.LastIndexOf(this.buffer, subBuf, this.count - 1, -1);
        }
        internal byte GetByte(int index)
        {
            return this.buffer[index];
        }
        internal byte[] ToArray()
        {
            byte[] dst = new byte[this.count];
            ArrayCopier.a(this.buffer, 0, dst, 0, this.count);
            return dst;
        }
        internal byte[] Slice(int startIndex, int endIndex)
        {
            byte[] dst = new byte[endIndex - startIndex];
            ArrayCopier.a(this.buffer, startIndex, dst, 0, endIndex - startIndex);
            return dst;
        }
        internal byte[] SliceFrom(int startIndex)
        {
            return this.Slice(startIndex, this.count);
        }
        internal int GetCount()
        {
            return this.count;
        }
        internal byte[] GetBuffer()
        {
            return this.buffer;
        }
        internal static bool ContentEquals(byte[] bufOne, byte[] bufOn)
        {
            if (bufOne == null || bufOn == null || bufOne.Length != bufOn.Length)
                return false;
            for (int i = 0; i < bufOne.Length; i++)
            {
                if (bufOne[i] != bufOn[i])
                    return false;
            }
            return true;
        }
        internal static bool RangeEquals(byte[] bufOne, int startIndexOne, byte[] bufOn, int startIndexOn, int length)
        {
            if (bufOne == null || bufOn == null)
            {
                return false;
            }
            if (startIndexOne < 0)
            {
                startIndexOne = 0;
            }
            if (startIndexOn < 0)
            {
                startIndexOn = 0;
            }
            if (bufOne.Length - startIndexOne != bufOn.Length - startIndexOn)
            {
                return false;
            }
            for (int i = 0; i < length; i++)
            {
                if (bufOne[startIndexOne + i] != bufOn[startIndexOn + i])
                {
                    return false;
                }
            }
            return true;
        }
        internal static int IndexOfAny(byte[] bufFull, byte[][] bufSearchs)
        {
            for (int i = 0; i < bufSearchs.Length; i++)
            {
                if (ByteBuffer.ContentEquals(bufSearchs[i], bufFull))
                {
                    return i;
                }
            }
            return -1;
        }
        public string GetText2()
        {
            return ByteUtilities.e(buffer, 0, count);
        }
        public string GetText(int index, int length)
        {
            return ByteUtilities.a(buffer, index, length - index, xwebName);
        }
        public string GetText()
        {
            return ByteUtilities.a(buffer, 0, count, xwebName);
        }
    }
}

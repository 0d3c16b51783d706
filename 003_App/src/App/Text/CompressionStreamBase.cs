/*
 * Holds the shared state of a compressing stream whose subclasses supply Transform. SetInput
 * records the input range, output bits collect in the BitWriter, and ReadBytes or Flush drain
 * them. Writer is null by default and must be assigned before Reset, IsFinished, ReadBytes or
 * Flush is called.
 */
namespace App.Text
{
    internal abstract class CompressionStreamBase
    {
        internal byte[] OutputWindow=null;
        internal int StreamState;
        internal int Mode;
        internal byte[] InputBuffer=null;
        internal int InputOffset=0;
        internal int InputEnd = 0;
        internal long TotalBytes = 0;
        internal BitWriter Writer=null;
        internal static short Sentinel = -1;
        internal int Status;
        #region abstract_methods
        public abstract int Transform(byte[] Q, int J, int X);
        #endregion //abstract_methods
        public virtual void Reset()
        {
            this.Status = 0;
            this.TotalBytes = 0L;
            this.Writer.Reset();
            this.StreamState = 1;
            this.Mode = 1;
        }
       
        /// <summary>
        /// True only while Status is still 0 and no stored bytes remain; bits still pending in the
        /// accumulator are not counted.
        /// </summary>
        public bool IsFinished()
        {
            if (this.Status != 0)
            {
                return false;
            }
            return this.Writer.IsEmpty();
        }
        public int ReadBytes(
            byte[] buffer,
            int offset,
            int count
        )
        {
            int c = this.Writer.ReadInto(buffer, offset, count);
            this.TotalBytes = this.TotalBytes + (long)c;
            return c;
        }
        public int Flush(
            byte[] buffer,
            int offset,
            int count
        )
        {
            // Pending bits are closed by three zero bits and padded to a byte boundary. Then a
            // zero 16-bit length and its complement 65535 follow. Bytes drained here are not added
            // to TotalBytes.
            if (this.Writer.BitCount > 0)
            {
                this.Writer.WriteBits(0, 3);
                this.Writer.Flush();
                this.Writer.WriteBits(0, 16);
                this.Writer.WriteBits(65535, 16);
            }
            int c = this.Writer.ReadInto(buffer, offset, count);
            return c;
        }
        public void SetInput(
            byte[] buffer,
            int offset,
            int count)
        {
            this.InputBuffer = buffer;
            this.InputOffset = offset;
            this.InputEnd = offset + count;
        }
        public void Finish()
        {
            this.Status = 3;
        }
    }
}

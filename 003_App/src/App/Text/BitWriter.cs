/*
 * Packs bit fields of varying width, lowest bit first, into a growable byte array and lets callers
 * drain the finished bytes. WriteBits stacks each value above the bits already pending in
 * BitAccumulator and stores two bytes whenever 16 or more are pending. Flush stores the leftover
 * partial bytes and clears the accumulator. ReadInto hands out the bytes between ReadOffset and
 * WritePosition and rewinds both once they meet, so the array is reused instead of growing.
 */
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
    internal sealed class BitWriter
    {
        protected internal byte[] Data;
        internal int ReadOffset;
        internal int WritePosition;
        internal int BitAccumulator;
        internal int BitCount;
        /// <summary>
        /// WriteBits grows the array once WritePosition passes this mark; the mark stays 20 bytes
        /// below the end so the two bytes written next always fit.
        /// </summary>
        internal int FlushThreshold;
        #region Contructors and Destructors
        public BitWriter()
        {
            this.Data = new byte[33068];
            this.FlushThreshold = 33048;
        }
        #endregion
        public void Reset()
        {
            this.ReadOffset = 0;
            this.WritePosition = 0;
            this.BitCount = 0;
        }
        public void Grow()
        {
            // Doubling moves the initial 33068 bytes to 66136, with the threshold moved to 66116.
            byte[] c = new byte[this.Data.Length * 2];
            ArrayCopier.d(this.Data, 0, c, 0, this.Data.Length);
            this.Data = c;
            this.FlushThreshold = this.Data.Length - 20;
        }
        public void Flush()
        {
            // Flush stores at most two bytes, so it grows only when the array is completely full.
            // For example, 11 pending bits give the low byte and then bits 8 to 10 padded with
            // zeros.
            if (this.WritePosition == this.Data.Length)
            {
                this.Grow();
            }
            if (this.BitCount > 0)
            {
                this.Data[this.WritePosition++] = (byte)this.BitAccumulator;
                if (this.BitCount > 8)
                {
                    this.Data[this.WritePosition++] = (byte)(this.BitAccumulator >> 8);
                }
            }
            this.BitAccumulator = 0;
            this.BitCount = 0;
        }
        public void WriteBits(
            int value,
            int count)
        {
            // The value must have no bits set above count, or they leak into later fields.
            // Example: with 14 bits pending, writing 5 in 3 bits gives 17 pending bits; the low 16
            // are stored as two bytes and one bit stays.
            this.BitAccumulator = this.BitAccumulator | value << this.BitCount;
            this.BitCount = this.BitCount + count;
            if (this.BitCount < 16)
            {
                return;
            }
            if (this.WritePosition > this.FlushThreshold)
            {
                this.Grow();
            }
            this.Data[this.WritePosition++] = (byte)this.BitAccumulator;
            this.Data[this.WritePosition++] = (byte)(this.BitAccumulator >> 8);
            this.BitAccumulator = this.BitAccumulator >> 16;
            this.BitCount = this.BitCount - 16;
        }
        public bool IsEmpty()
        {
            bool c;
            bool e = this.WritePosition == 0;
            c = e;
            return c;
        }
        public int ReadInto(
            byte[] buffer,
            int offset,
            int count
        )
        {
            // One whole pending byte is moved into the array first so the reader sees it; fewer
            // than 8 leftover bits stay pending.
            if (this.BitCount >= 8)
            {
                this.Data[this.WritePosition++] = (byte)this.BitAccumulator;
                this.BitAccumulator >>= 8;
                this.BitCount -= 8;
            }
            count = CSystemTime.SmallerOf(count, this.WritePosition - this.ReadOffset, 146, 134);
            ArrayCopier.d(this.Data, this.ReadOffset, buffer, offset, count);
            ReadOffset += count;
            if (ReadOffset == this.WritePosition)
            {
                this.WritePosition = 0;
                this.ReadOffset = 0;
            }
            return count;
        }
        /// <summary>
        ///   <para>Fills the array with random bytes that do not contain a zero byte.</para>
        /// </summary>
        /// <param term="rng">
        ///   <para>The RNG object.</para>
        /// </param>
        /// <param term="data">
        ///   <para>The array that should be filled with random bytes.</para>
        /// </param>
        internal static void FillNonZero(
            System.Security.Cryptography.RandomNumberGenerator rng,
            byte[] data,
            int key1,
            int key2
            )
        {
            while ((key2 ^ key1) != 53)
            {
            }
            rng.GetNonZeroBytes(data);
        }
    }
}

/*
 * Runs a three-schedule block transform over 8-byte blocks for a DecryptorBase-based decryptor.
 * The constructor builds three 32-word key schedules from the key, and DecryptBuffer passes the
 * base's BlockBuffer and all three schedules to XteaBlockCodec. The codec packs the block into two
 * little-endian words, runs the DesKeyLoader routines a and o in a fixed order, and writes the
 * words back in place.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace App.Text
{
    internal sealed class XteaCryptoTransform : DecryptorBase
    {
        private uint[] keySchedule1 = new uint[32];
        private uint[] keySchedule2 = new uint[32];
        private uint[] keySchedule3 = new uint[32];
        internal XteaCryptoTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        : base(iv,8,8,mode,padding)
        {
            DesKeyLoader.Q(key,0,this.keySchedule1);
            DesKeyLoader.Q(key,8,this.keySchedule2);
            // A 24-byte key gives the third schedule from bytes 16 to 23; any other length makes
            // the third schedule the same array as the first, so schedule 1 is used at both ends
            // of the sequence.
            if(key.Length==24)
            {
                this.keySchedule3 = new uint[32]; 
                DesKeyLoader.Q(key,16,this.keySchedule3);
            }
            else
            {this.keySchedule3 = this.keySchedule1;}

            Reusable = true;
            MultiBlock = true;
        }
        protected override void DecryptBuffer()
        {
            // CFB and OFB use the forward transform in both directions, so in these modes the
            // buffer takes the EncryptBlocks sequence even here.
            if(this.Mode == CipherMode.CFB || this.Mode == CipherMode.OFB)
            {
                XteaBlockCodec.EncryptBlocks(this.BlockBuffer,this.keySchedule1,this.keySchedule2,this.keySchedule3);
                return;
            }
            XteaBlockCodec.DecryptBlocks(this.BlockBuffer,this.keySchedule1,this.keySchedule2,this.keySchedule3);
        }
        internal static short ToNetworkOrderShort(short value, int check1, int check2)
        {
            // Returns the value in big-endian byte order; for example, 0x0102 becomes 0x0201 on a
            // little-endian host and stays unchanged on a big-endian one.
            return IPAddress.HostToNetworkOrder(value);
        }
        internal static X509Extension GetCurrentExtension(X509ExtensionEnumerator enumerator, int check1, int check2)
        {
            // Returns the enumerator's current element, so MoveNext must already have returned
            // true.
            return enumerator.Current;
        }
    }


    internal sealed class XteaBlockCodec : TripleDesCipher
    {
        internal static void EncryptBlocks(byte[] data, uint[] key1, uint[] key2, uint[] key3)
        {
            int offset;
            uint[] block = new uint[2];
            int i = offset = 0;
            for (; i < 2; i++)
            {
                // Packs four bytes little-endian, so bytes 01 02 03 04 give 0x04030201; each mask
                // keeps its shifted byte in its own 8-bit lane.
                block[i] = (uint)(data[offset++] & 255 | data[offset++] << 8 & 65280 | data[offset++] << 16 & 16711680) | (uint)data[offset++] << 24 & 4278190080u;
            }
            // DecryptBlocks mirrors this a(k1), o(k2), a(k3) order, so any change here must be
            // matched there.
            DesKeyLoader.a(block, key1);
            DesKeyLoader.o(block, key2);
            DesKeyLoader.a(block, key3);
            i = offset = 0;
            for (; i < 2; i++)
            {
                // Writes the words back over the same 8 bytes in the same little-endian layout, so
                // the caller's array is changed in place.
                data[offset++] = (byte)block[i];
                data[offset++] = (byte)(block[i] >> 8);
                data[offset++] = (byte)(block[i] >> 16);
                data[offset++] = (byte)(block[i] >> 24);
            }
        }

        internal static void DecryptBlocks(byte[] data, uint[] key1, uint[] key2, uint[] key3)
        {
            int offset, i;
            uint[] block = new uint[2];
            i = offset = 0;
            for (; i < 2; i ++)
            {
                block[i] = (uint)(data[offset++] & 255 | data[offset++] << 8 & 65280 | data[offset++] << 16 & 16711680) | (uint)data[offset++] << 24 & 4278190080u;
            }
            // Runs the schedules in order 3, 2, 1 with a and o swapped, the reverse of
            // EncryptBlocks.
            DesKeyLoader.o(block, key3);
            DesKeyLoader.a(block, key2);
            DesKeyLoader.o(block, key1);
            i = offset = 0;
            for (; i < 2; i++)
            {
                data[offset] = (byte)block[i];
                data[offset + 1] = (byte)(block[i] >> 8);
                data[offset + 2] = (byte)(block[i] >> 16);
                data[offset + 3] = (byte)(block[i] >> 24);
                offset += 4;
            }
        }

        internal static ICryptoTransform CreateDecryptorFrom(SymmetricAlgorithm algorithm, byte[] key, byte[] iv, int check1, int check2)
        {
            // Hands key and IV straight to the given algorithm's CreateDecryptor.
            return algorithm.CreateDecryptor(key, iv);
        }
    }
}

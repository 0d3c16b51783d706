using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace PowerShellServer.core
{
    /// <summary>
    /// Base of the engine's 64-bit block ciphers (AesCipher = Triple-DES)
    /// </summary>
    internal abstract class BlockCipherBase : SymmetricAlgorithm
    {
        protected BlockCipherBase()
        {
            this.BlockSizeValue = 64;
            this.FeedbackSizeValue = 64;
            this.LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
        }

        public override byte[] Key
        {
            get { return base.Key; }
            set { ApplyKey(value); }
        }

        public virtual void ApplyKey(byte[] key)
        {
            this.KeyValue = (byte[])key.Clone();
            this.KeySizeValue = key.Length * 8;
        }

        public override void GenerateKey()
        {
            ApplyKey(CryptoHelper.a(this.KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            this.IVValue = CryptoHelper.a(this.BlockSizeValue / 8);
        }

        /// <summary>sets odd parity in the 8 DES key bytes at offset</summary>
        internal static void c(byte[] key, int offset)
        {
            for (int i = offset; i < offset + 8; i++)
            {
                int ones = 0;
                for (int bit = 1; bit < 8; bit++)
                {
                    ones += (key[i] >> bit) & 1;
                }
                key[i] = (byte)((key[i] & 0xFE) | (ones % 2 == 0 ? 1 : 0));
            }
        }
    }

    /// <summary>
    /// ECB/CBC over one block operation (ProcessBlock on WorkBlock), no padding
    /// </summary>
    internal abstract class BlockTransformBase : ICryptoTransform
    {
        protected internal byte[] WorkBlock;
        protected internal CipherMode Mode;
        protected internal bool Reusable;
        protected internal bool MultiBlock;
        private byte[] chain;
        private int blockSize;
        private bool decrypt;

        protected BlockTransformBase(byte[] iv, int blockSize, CipherMode mode, bool decrypt)
        {
            if (mode != CipherMode.ECB && mode != CipherMode.CBC)
            {
                throw new CryptographicException("Cipher mode " + mode + " is not supported.");
            }
            this.blockSize = blockSize;
            this.Mode = mode;
            this.decrypt = decrypt;
            this.WorkBlock = new byte[blockSize];
            this.chain = new byte[blockSize];
            if (iv != null)
            {
                Array.Copy(iv, this.chain, blockSize);
            }
        }

        protected abstract void ProcessBlock();

        public int InputBlockSize { get { return blockSize; } }
        public int OutputBlockSize { get { return blockSize; } }
        public bool CanTransformMultipleBlocks { get { return MultiBlock; } }
        public bool CanReuseTransform { get { return Reusable; } }

        public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            for (int done = 0; done + blockSize <= count; done += blockSize)
            {
                Array.Copy(input, inputOffset + done, WorkBlock, 0, blockSize);
                byte[] cipherText = decrypt ? (byte[])WorkBlock.Clone() : null;
                if (Mode == CipherMode.CBC && !decrypt)
                {
                    Xor(WorkBlock, chain);
                }
                ProcessBlock();
                if (Mode == CipherMode.CBC)
                {
                    if (decrypt)
                    {
                        Xor(WorkBlock, chain);
                        chain = cipherText;
                    }
                    else
                    {
                        Array.Copy(WorkBlock, chain, blockSize);
                    }
                }
                Array.Copy(WorkBlock, 0, output, outputOffset + done, blockSize);
            }
            return count - count % blockSize;
        }

        public byte[] TransformFinalBlock(byte[] input, int inputOffset, int count)
        {
            byte[] output = new byte[count - count % blockSize];
            TransformBlock(input, inputOffset, count, output, 0);
            return output;
        }

        private static void Xor(byte[] block, byte[] with)
        {
            for (int i = 0; i < block.Length; i++)
            {
                block[i] ^= with[i];
            }
        }

        public void Dispose()
        {
        }
    }

    internal abstract class EncryptTransformBase : BlockTransformBase
    {
        protected EncryptTransformBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding)
            : base(iv, blockSize, mode, false)
        {
        }
    }

    internal abstract class DecryptTransformBase : BlockTransformBase
    {
        protected DecryptTransformBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding)
            : base(iv, blockSize, mode, true)
        {
        }
    }

    /// <summary>
    /// Single-DES block operations for AesBlockOps: the "schedule" holds the 8 key bytes in its first two words,
    /// the block is two little-endian words; the DES itself is the .NET DES in ECB mode
    /// </summary>
    internal class KeyWordPacker
    {
        private static ConditionalWeakTable<uint[], ICryptoTransform[]> transforms = new ConditionalWeakTable<uint[], ICryptoTransform[]>();

        internal static void a(byte[] key, int offset, uint[] schedule)
        {
            schedule[0] = BitConverter.ToUInt32(key, offset);
            schedule[1] = BitConverter.ToUInt32(key, offset + 4);
        }

        /// <summary>DES-encrypts the block</summary>
        internal static void b(uint[] block, uint[] schedule)
        {
            Run(block, transforms.GetValue(schedule, Create)[0]);
        }

        /// <summary>DES-decrypts the block</summary>
        internal static void a(uint[] block, uint[] schedule)
        {
            Run(block, transforms.GetValue(schedule, Create)[1]);
        }

        private static void Run(uint[] block, ICryptoTransform des)
        {
            byte[] data = new byte[8];
            BitConverter.GetBytes(block[0]).CopyTo(data, 0);
            BitConverter.GetBytes(block[1]).CopyTo(data, 4);
            des.TransformBlock(data, 0, 8, data, 0);
            block[0] = BitConverter.ToUInt32(data, 0);
            block[1] = BitConverter.ToUInt32(data, 4);
        }

        private static ICryptoTransform[] Create(uint[] schedule)
        {
            byte[] key = new byte[8];
            BitConverter.GetBytes(schedule[0]).CopyTo(key, 0);
            BitConverter.GetBytes(schedule[1]).CopyTo(key, 4);
            DES des = DES.Create();
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.None;
            return new ICryptoTransform[] { des.CreateEncryptor(key, new byte[8]), des.CreateDecryptor(key, new byte[8]) };
        }
    }
}

using System.Security.Cryptography;

namespace PowerShellServer.core
{
	internal class AesEncryptor : EncryptTransformBase
	{
		internal AesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			KeyWordPacker.a(key, 0, this.keySchedule1);
			KeyWordPacker.a(key, 8, this.keySchedule2);
			// A 16-byte key reuses the first schedule as the third, so key1 and key3 refer to the
			// same array.
			if (key.Length == 24)
			{
				this.keySchedule3 = new uint[32];
				KeyWordPacker.a(key, 16, this.keySchedule3);
			}
			else
			{
				this.keySchedule3 = this.keySchedule1;
			}
			this.Reusable = true;
			this.MultiBlock = true;
		}

		protected override void ProcessBlock()
		{
			// This call is made for every mode, and WorkBlock is transformed in place.
			AesBlockOps.EncryptBlock(this.WorkBlock, this.keySchedule1, this.keySchedule2, this.keySchedule3);
		}

		private uint[] keySchedule1 = new uint[32];

		private uint[] keySchedule2 = new uint[32];

		private uint[] keySchedule3 = new uint[32];
	}
}

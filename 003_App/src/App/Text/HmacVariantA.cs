namespace App.Text
{
	/// <summary>
	/// HMAC-MD5 of the managed crypto factory and the TLS engine: the engine's HmacMd5, also made with its key.
	/// </summary>
	internal partial class HmacVariantA : PowerShellServer.core.HmacMd5
	{
		public HmacVariantA()
		{
		}

		public HmacVariantA(byte[] key)
		{
			Key = key;
		}
	}
}

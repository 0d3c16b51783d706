namespace App.Text
{
	/// <summary>
	/// HMAC-SHA1 of the managed crypto factory and the TLS engine: the engine's HmacSha1, also made with its key.
	/// </summary>
	internal partial class HmacVariantB : PowerShellServer.core.HmacSha1
	{
		public HmacVariantB()
		{
		}

		public HmacVariantB(byte[] key)
		{
			Key = key;
		}
	}
}

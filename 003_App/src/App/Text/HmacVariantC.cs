namespace App.Text
{
	/// <summary>
	/// HMAC-SHA256 of the managed crypto factory and the TLS engine: the engine's HmacWithKey, also made with its key.
	/// </summary>
	internal class HmacVariantC : PowerShellServer.core.HmacWithKey
	{
		public HmacVariantC()
		{
		}

		public HmacVariantC(byte[] key)
		{
			Key = key;
		}
	}
}

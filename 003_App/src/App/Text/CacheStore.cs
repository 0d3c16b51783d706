using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The TLS session cache: 004's EntryCache under the names 003 uses.
	/// </summary>
	internal class CacheStore : EntryCache
	{
		internal void Put(CacheItem item)
		{
			Add(item);
		}

		internal CacheItem Find(byte[] key)
		{
			return (CacheItem)Get(key);
		}
	}
}

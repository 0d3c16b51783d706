using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// One cached TLS session (id, master secret, owner): 004's CacheEntry under the names 003 uses.
	/// </summary>
	internal class CacheItem : CacheEntry
	{
		internal CacheItem(byte[] key, byte[] data) : base(key, data)
		{
		}

		internal byte[] GetKeyBytes()
		{
			return GetKey();
		}

		internal byte[] GetValueBytes()
		{
			return GetData();
		}

		internal void SetLabel(string label)
		{
			SetOwner(label);
		}

		internal bool MatchesLabel(string label)
		{
			return IsOwnedBy(label);
		}

		internal bool KeyEquals(byte[] key)
		{
			return MatchesKey(key);
		}

		/// <summary>Still within its lifetime (004's IsExpired answers that).</summary>
		internal bool IsFresh()
		{
			return IsExpired();
		}
	}
}

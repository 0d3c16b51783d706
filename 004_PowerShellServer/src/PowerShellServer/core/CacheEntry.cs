/*
 * Pairs a key byte array with its data, remembering the value ArrayCopier.a() gave at construction
 * and an optional owner string. EntryCache indexes entries by GetKeyString and uses IsOlderThan,
 * which compares those construction values, to pick what to evict.
 */
namespace PowerShellServer.core
{
	internal class CacheEntry
	{
		public CacheEntry(byte[] key, byte[] data)
		{
			this.key = key;
			this.data = data;
			this.created = ArrayCopier.a();
		}

		public byte[] GetKey()
		{
			return this.key;
		}

		public byte[] GetData()
		{
			return this.data;
		}

		public void SetOwner(string owner)
		{
			this.owner = owner;
		}

		public bool IsOwnedBy(string owner)
		{
			// A null argument never matches, even when no owner has been set.
			return owner != null && owner.Equals(this.owner);
		}

		public string GetKeyString()
		{
			return CacheEntry.ComputeKeyString(this.key);
		}

		public bool IsExpired()
		{
			return this.key != null && this.key.Length != 0 && ArrayCopier.a() < this.created + CacheEntry.Lifetime;
		}

		public bool IsOlderThan(CacheEntry other)
		{
			// A null other counts as newer, so the first entry compared in a scan becomes the
			// candidate; equal values return false, so the earlier candidate is kept.
			return other == null || this.created < other.created;
		}

		public static string ComputeKeyString(byte[] key)
		{
			return ByteUtilities.e(Base64Converter.a(key, true));
		}

		public bool MatchesKey(byte[] other)
		{
			// Throws when other or the stored key is null; arrays of different length never match.
			if (other.Length != this.key.Length)
			{
				return false;
			}
			for (int i = 0; i < other.Length; i++)
			{
				if (other[i] != this.key[i])
				{
					return false;
				}
			}
			return true;
		}

		private byte[] key;

		private byte[] data;

		private long created;

		private string owner;

		/// <summary>
		/// Static and writable, so assigning it changes the IsExpired result for every existing
		/// entry at once.
		/// </summary>
		public static long Lifetime = 36000000L;
	}
}

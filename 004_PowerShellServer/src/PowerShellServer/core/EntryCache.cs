/*
 * Keeps CacheEntry objects in a Hashtable keyed by CacheEntry.GetKeyString, with every access
 * serialized on syncRoot. Add replaces any entry with the same key string and calls Prune when the
 * count exceeds capacity; Get looks up by the same string form. Prune removes the entry
 * IsOlderThan finds oldest plus the keys it collected during its scan.
 */
using System.Collections;
using System.Threading;

namespace PowerShellServer.core
{
	internal class EntryCache
	{
		public int GetCapacity()
		{
			return this.capacity;
		}

		public void SetCapacity(int capacity)
		{
			// A new capacity takes effect on the next Add; lowering it removes nothing now.
			this.capacity = capacity;
		}

		public void Add(CacheEntry entry)
		{
			object obj;
			Monitor.Enter(obj = this.syncRoot);
			try
			{
				PlatformUtil.SetDictionaryValue(this.entries, entry.GetKeyString(), entry);
				if (PlatformUtil.GetCount(this.entries) > this.capacity)
				{
					// Runs after inserting, so the count briefly exceeds capacity; with capacity 0
					// every Add prunes.
					this.Prune();
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}

		public CacheEntry Get(byte[] key)
		{
			object obj;
			Monitor.Enter(obj = this.syncRoot);
			CacheEntry result;
			try
			{
				// Uses the same ComputeKeyString as Add, so equal byte contents find the entry
				// regardless of array identity.
				string text = CacheEntry.ComputeKeyString(key);
				CacheEntry entry = (CacheEntry)PlatformUtil.GetDictionaryValue(this.entries, text);
				if (entry != null && !entry.IsExpired())
				{
					PlatformUtil.SetDictionaryValue(this.entries, text, null);
					entry = null;
				}
				result = entry;
			}
			finally
			{
				Monitor.Exit(obj);
			}
			return result;
		}

		private void Prune()
		{
			CacheEntry oldest = null;
			IEnumerator enumerator = PlatformUtil.GetDictionaryEnumerator(this.entries);
			// Keys are collected during enumeration and changed afterwards because modifying a
			// Hashtable while enumerating it throws InvalidOperationException.
			ObjectList stale = new ObjectList();
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				CacheEntry entry = (CacheEntry)PlatformUtil.GetDictionaryValue(this.entries, text);
				if (!entry.IsExpired())
				{
					stale.Add(text);
				}
				if (entry.IsOlderThan(oldest))
				{
					oldest = entry;
				}
			}
			if (oldest != null)
			{
				PlatformUtil.SetDictionaryValue(this.entries, oldest.GetKeyString(), null);
			}
			for (int i = 0; i < stale.CountItems(); i++)
			{
				PlatformUtil.SetDictionaryValue(this.entries, (string)stale.ItemAt(i), null);
			}
		}

		public const int DefaultCapacity = 200;

		private Hashtable entries = new Hashtable();

		private object syncRoot = new object();

		private int capacity = 200;
	}
}

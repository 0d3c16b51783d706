using System.Collections;

namespace App.Text
{
	/// <summary>
	/// One output object of Invoke-PowerShellServer: its type name (key), its value text (name; empty for
	/// an object with properties) and its properties by name.
	/// </summary>
	internal sealed class SessionStore
	{
		private string key;
		private string name;
		private Hashtable table = new Hashtable();

		public string GetKey()
		{
			return key;
		}

		public void SetKey(string value)
		{
			key = value;
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string value)
		{
			name = value;
		}

		public void Register(SessionEntry entry)
		{
			table[entry.GetKey()] = entry;
		}

		public Hashtable GetTable()
		{
			return table;
		}

		public SessionEntry Find(string key)
		{
			return (SessionEntry)table[key];
		}
	}
}

namespace App.Text
{
	/// <summary>One property of an object Invoke-PowerShellServer gets back: name, type name, null flag and value text.</summary>
	internal sealed class SessionEntry
	{
		private string key;
		private string name;
		private bool active;
		private string value;

		public string GetKey()
		{
			return key;
		}

		public void SetKey(string value)
		{
			key = value;
		}

		/// <summary>The type name.</summary>
		public string GetName()
		{
			return name;
		}

		public void SetName(string value)
		{
			name = value;
		}

		/// <summary>Whether the value is null.</summary>
		public bool IsActive()
		{
			return active;
		}

		public void SetActive(bool value)
		{
			active = value;
		}

		public string GetValue()
		{
			return value;
		}

		public void SetValue(string value)
		{
			this.value = value;
		}
	}
}

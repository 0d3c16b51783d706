namespace PowerShellServer.core
{
	/// <summary>
	/// One "Name: value" header line of MessageHeaders.
	/// </summary>
	internal class HeaderField
	{
		private string name;

		private string value;

		internal HeaderField(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		internal string GetName()
		{
			return name;
		}

		internal string GetValue()
		{
			return value;
		}

		internal void SetValue(string value)
		{
			this.value = value;
		}

		/// <summary>Header names compare without case.</summary>
		internal bool NameEquals(string name)
		{
			return string.Compare(this.name, name, true) == 0;
		}
	}
}

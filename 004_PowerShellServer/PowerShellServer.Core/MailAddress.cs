namespace PowerShellServer.core
{
	/// <summary>
	/// One address of an address header (AddressTokenizer): display name, address and the
	/// kind of header it came from.
	/// </summary>
	internal class MailAddress
	{
		private string displayName;

		private string address;

		private int kind;

		internal MailAddress(string displayName, string address, string comment, int kind)
		{
			this.displayName = displayName;
			this.address = address;
			this.kind = kind;
		}

		/// <summary>The kind of header.</summary>
		internal int GetOsMajorVersion()
		{
			return kind;
		}

		/// <summary>The address as a header writes it: "name" &lt;address&gt;, or the bare address.</summary>
		internal string GetFrameworkName()
		{
			if (displayName == null || displayName.Length == 0)
				return address;
			return "\"" + displayName + "\" <" + address + ">";
		}
	}
}

using Microsoft.Win32;

namespace App.Text
{
	/// <summary>
	/// The system proxy (FirewallAutoDetect): the current user's Internet settings in the registry.
	/// </summary>
	internal static class db
	{
		private const string Key = "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";

		private static object Read(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
			{
				return key == null ? null : key.GetValue(name);
			}
		}

		/// <summary>Whether a proxy is set.</summary>
		internal static bool Jm()
		{
			object value = Read("ProxyEnable");
			return value is int && (int)value != 0;
		}

		/// <summary>The proxy list ("http=host:port;...").</summary>
		internal static string Js()
		{
			return Read("ProxyServer") as string ?? "";
		}
	}
}

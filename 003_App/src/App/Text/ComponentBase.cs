using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// Base of the client library's components: 004's ConnectionBase, with its constants under the names 003 uses.
	/// </summary>
	internal class ComponentBase : ConnectionBase
	{
		public static string NullMarker = EmptyText;
		public static string CombinedPath = NewLine;
		public static byte[] LfByte = LfBytes;

		protected internal ComponentBase(object syncRoot) : base(syncRoot)
		{
		}

		/// <summary>whether the platform's security (CryptoAPI stores) is used: only on Windows (PowerShell 7 on Linux is no Mono, yet has no CryptoAPI)</summary>
		public static bool EnabledFlag
		{
			get { return UsePlatformSecurity && System.Environment.OSVersion.Platform == System.PlatformID.Win32NT; }
		}
	}
}

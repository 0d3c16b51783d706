using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The client library's constants: 004's EnvironmentInfo, with the empty text (Prefix), no bytes (Payload)
	/// and the line end (Buffer) under the names 003 uses.
	/// </summary>
	internal class RuntimeInfo : EnvironmentInfo
	{
		internal static string Prefix = EmptyString;
		internal static byte[] Payload = EmptyByteArray;
		internal static byte[] Buffer = CrLfByteArray;
	}
}

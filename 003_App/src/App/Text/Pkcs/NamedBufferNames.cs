using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The names the certificate files give the members of 004's NamedBuffer, the built copy of NamedPayload (a certificate
	/// extension: its OID and value).
	/// </summary>
	internal static class NamedBufferNames
	{
		internal static string GetName(this NamedBuffer entry)
		{
			return entry.GetFrameworkName();
		}

		internal static byte[] GetPayload(this NamedBuffer entry)
		{
			return entry.GetOsMajorVersion();
		}

		internal static void SetPayload(this NamedBuffer entry, byte[] value)
		{
			entry.SetContent(value);
		}
	}
}

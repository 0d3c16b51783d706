// The junk-int helpers (shared/MAP.md 5.2) that the Win32 interop files call, keyed like those of JunkHelpers.cs:
// each checks the XOR of its two keys and does one BCL operation.
using System;
using System.Net;
using System.Text;

namespace App.Text
{
	// CryptProvider throws it with a Win32 error code and a message, as a CodecException.
	partial class CompatHelper : CodecException
	{
		internal CompatHelper(int code, string message) : base(code, message) { }
	}
}

namespace nsoftware.Sys.Internal.Public
{
	partial class CSystemTime
	{
		internal static int SmallerOf(int a, int b, int k1, int k2) { return (k1 ^ k2) == 20 ? Math.Min(a, b) : 0; }
		internal static int GetPointerSize(int k1, int k2) { return (k1 ^ k2) == 125 ? IntPtr.Size : 0; }
	}
	partial class SMIMECryptProv
	{
		internal static Encoding GetAsciiEncoding(int k1, int k2) { return (k1 ^ k2) == 77 ? Encoding.ASCII : null; }
		internal static int IndexOfText(string text, string value, int k1, int k2) { return (k1 ^ k2) == 9 ? text.IndexOf(value) : -1; }
	}
	partial class Kerberos
	{
		internal static bool TryParseAddress(string text, ref IPAddress address, int k1, int k2) { return (k1 ^ k2) == 95 && IPAddress.TryParse(text, out address); }
	}
}

namespace PeldeLix.PowerShellServer.Commands
{
	partial class PowerShellServerException
	{
		internal static TimeSpan SecondsToTimeSpan(ulong seconds, int k1, int k2) { return (k1 ^ k2) == 74 ? TimeSpan.FromSeconds(seconds) : TimeSpan.Zero; }
	}
}

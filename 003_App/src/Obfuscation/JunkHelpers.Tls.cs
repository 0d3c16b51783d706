// The helpers (shared/MAP.md 5.2) that the 003 TLS engine (TlsConnection, SshSession, TlsSecurityParameters) calls,
// keyed like those in JunkHelpers.cs where the call carries the two int keys; the key-less ones are plain helpers of
// the same holder classes.
using System;
using System.Net.Sockets;
using System.Threading;

namespace App.Text
{
	partial class HashtableAccessor
	{
		internal static string JC(Socket socket) { return PowerShellServer.core.PlatformUtil.GetRemoteAddress(socket); }
		internal static int JT(Socket socket) { return PowerShellServer.core.PlatformUtil.GetRemotePort(socket); }
		internal static Thread Jm() { return PowerShellServer.core.PlatformUtil.GetCurrentThread(); }
		internal static void Jp(object target) { lock (target) Monitor.PulseAll(target); }
		internal static bool w(object target, int milliseconds) { lock (target) return Monitor.Wait(target, milliseconds); }
		/// <summary>The host's first IPv6 (or IPv4) address, as text.</summary>
		internal static string L(string host, bool ipv6) { return PowerShellServer.core.PlatformUtil.ResolveHostAddressString(host, ipv6); }
	}
	partial class ArrayCopier
	{
		internal static long XX() { return PowerShellServer.core.PlatformUtil.CurrentTimeMillis(); }
		internal static long GetTimeMillis() { return PowerShellServer.core.PlatformUtil.CurrentTimeMillis(); }
	}
}

namespace nsoftware.Sys.Internal.Public
{
	partial class CICMPDLL
	{
		internal static string JoinFour(object a, object b, object c, object d, int k1, int k2) { return (k1 ^ k2) == 63 ? string.Concat(a, b, c, d) : null; }
	}
}

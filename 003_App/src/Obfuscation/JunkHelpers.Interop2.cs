// The junk-int helpers (shared/MAP.md 5.2) that built files call on the interop classes that came in last, keyed like
// those of JunkHelpers.cs: each checks the XOR of its two keys and does one BCL operation.
using System.Threading;

namespace nsoftware.Sys.Internal.Public
{
	// TlsConnection calls it; Internal/Public/CAPIBlob.cs does not declare it.
	partial class CAPIBlob
	{
		internal static void PulseMonitor(object target, int k1, int k2) { if ((k1 ^ k2) == 71) Monitor.Enter(target); }
	}
}

using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	// FILETIME (minwinbase.h): 100-nanosecond intervals since 1601-01-01 UTC.
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	internal struct MYFILETIME {
		public uint dwLowDateTime;
		public uint dwHighDateTime;
	}
}

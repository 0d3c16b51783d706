using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	// servent (winsock.h, 32-bit layout), as getservbyname/getservbyport return it; aliases is a char**.
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	internal struct servent {
		public IntPtr name;
		public int aliases;
		public short port;
		public IntPtr proto;
	}
}

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	// SecBuffer (sspi.h).
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	internal struct SecBuffer {
		public int cbBuffer;
		public int BufferType;
		public IntPtr pvBuffer;
	}
}

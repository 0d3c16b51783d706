using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	// SecBufferDesc (sspi.h): pBuffers points at cBuffers SecBuffer structures.
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	internal struct SecBufferDesc {
		public int ulVersion;
		public int cBuffers;
		public IntPtr pBuffers;
	}
}

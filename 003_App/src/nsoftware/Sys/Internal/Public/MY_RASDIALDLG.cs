using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	// RASDIALDLG (rasdlg.h), the dialog settings of RasDialDlg.
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	internal struct MY_RASDIALDLG {
		public int dwSize;
		public IntPtr hwndOwner;
		public int dwFlags;
		public int xDlg;
		public int yDlg;
		public int dwSubEntry;
		public int dwError;
		public IntPtr reserved;
		public IntPtr reserved2;
	}
}

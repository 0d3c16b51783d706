using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	// CRYPT_KEY_PROV_INFO (wincrypt.h), the CERT_KEY_PROV_INFO_PROP_ID property of a certificate.
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	internal struct CRYPT_KEY_PROV_INFO {
		public IntPtr pwszContainerName;
		public IntPtr pwszProvName;
		public int dwProvType;
		public int dwFlags;
		public int cProvParam;
		public IntPtr rgProvParam;
		public int dwKeySpec;
	}
}

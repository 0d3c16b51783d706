using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	// CRYPT_OID_INFO (wincrypt.h), as CryptFindOIDInfo returns it; ExtraInfo is a CRYPT_DATA_BLOB.
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct CRYPT_OID_INFO {
		public int cbSize;
		public IntPtr pszOID;
		public char* pwszName;
		public int dwGroupId;
		public int dwValue;
		public int ExtraInfo_cbData;
		public IntPtr ExtraInfo_pbData;
	}
}

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	// CERT_CHAIN_CONTEXT (wincrypt.h), as CertGetCertificateChain returns it; TrustStatus is a CERT_TRUST_STATUS.
	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	internal struct CERT_CHAIN_CONTEXT {
		public int cbSize;
		public int TrustStatus_dwErrorStatus;
		public int TrustStatus_dwInfoStatus;
		public int cChain;
		public IntPtr rgpChain;
		public int cLowerQualityChainContext;
		public IntPtr rgpLowerQualityChainContext;
		public int fHasRevocationFreshnessTime;
		public int dwRevocationFreshnessTime;
	}
}

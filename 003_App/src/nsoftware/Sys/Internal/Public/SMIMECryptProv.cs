/*
 * Holds one CryptoAPI provider handle, acquired in the constructor for a named provider with type
 * PROV_RSA_FULL and no container name. If the first attempt fails with NTE_BAD_KEYSET, the
 * constructor creates the key set. Deref hands out the raw handle and Release frees it. A null or
 * empty provider name leaves the handle zero and makes no call.
 */
namespace nsoftware.Sys.Internal.Public {
	using System;

	// CryptAcquireContext API support class.
	internal sealed partial class SMIMECryptProv {
		#region Constants 
		/// <summary>
		/// Kept as uint because 0x80090016 exceeds int.MaxValue; it is compared with the int
		/// last-error code through an unchecked cast, which yields -2146893802.
		/// </summary>
		private const uint NTE_BAD_KEYSET		= 0x80090016;

		// CryptoAPI defines for CryptAcquireContext.
		private const int PROV_RSA_FULL			= 1;
		private const int PROV_RSA_SIG			= 2;
		private const int PROV_DSS				= 3;
		private const int PROV_FORTEZZA			= 4;
		private const int PROV_MS_EXCHANGE		= 5;
		private const int PROV_SSL				= 6;
		private const int PROV_RSA_SCHANNEL		= 12;
		private const int PROV_DSS_DH			= 13;
		private const int PROV_EC_ECDSA_SIG		= 14;
		private const int PROV_EC_ECNRA_SIG		= 15;
		private const int PROV_EC_ECDSA_FULL	= 16;
		private const int PROV_EC_ECNRA_FULL	= 17;
		private const int PROV_DH_SCHANNEL		= 18;
		private const int PROV_SPYRUS_LYNKS		= 20;
		private const int PROV_RNG				= 21;
		private const int PROV_INTEL_SEC		= 22;
		#endregion

		private IntPtr Prov = IntPtr.Zero;

		/// <summary>
		/// Zeroes Prov after releasing it, so a second call does nothing.
		/// </summary>
		public void Release() {
			if (Prov != IntPtr.Zero) {
				WinSSL.CryptReleaseContext(Prov, 0);
				Prov = IntPtr.Zero;
			}
		}

		public IntPtr Deref() {
			return Prov;
		}

		public SMIMECryptProv(string lpProvider) : this(lpProvider, 0) {}

		public SMIMECryptProv(string lpProvider, uint dwFlags) {
			uint dwProvType = PROV_RSA_FULL;
			string lpContainer = null;

			Release();	// just in case one is instantiated twice

			if ((lpProvider != null) && (lpProvider.Length != 0)) {
				// Any failure other than a bad-keyset code, or a failed retry with CRYPT_NEWKEYSET
				// added to the caller's flags, ends in NSSystemException with PRIVATE_KEY; a
				// successful retry leaves its handle in Prov.
				if (!WinSSL.CryptAcquireContext(ref Prov, lpContainer, lpProvider, dwProvType, dwFlags)) {
					// create new key container if necessary
					if (RtlLib.GetLastError() == unchecked((int) NTE_BAD_KEYSET)) {
						if (WinSSL.CryptAcquireContext(ref Prov, lpContainer, lpProvider, dwProvType, (uint) WinSSL.CRYPT_NEWKEYSET | dwFlags)) {
							return;
						}
					}

					throw new NSSystemException(NSSystemException.PRIVATE_KEY);
				}
			}
		}
	}
}

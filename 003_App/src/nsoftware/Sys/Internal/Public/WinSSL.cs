/*
 * Gathers CryptoAPI and SSPI flag constants, platform-bound function delegates and thin static
 * wrappers over SecurityInterop. The static constructor runs once, before any static member is
 * first used, and fills the public delegate fields. It picks the WinCE, Win32Windows or default
 * entry points for the SSPI message calls, and the coredll or regular entry points for the Crypt*
 * calls. The wrapper methods take and return IntPtr, casting to and from CERT_CONTEXT* and pinning
 * managed arrays or structs only for one call, so callers of the wrappers need no unsafe code.
 */
namespace nsoftware.Sys.Internal.Public {
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Net.Sockets;
	using App.Text;

	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class WinSSL {
		#region Constants
		/// <summary>
		/// ASC_ values are single-bit flags meant to be OR'd together. Some reuse bit positions
		/// found in the ISC_ set below: 0x8000 is ASC_REQ_EXTENDED_ERROR here but ISC_REQ_STREAM
		/// there, so a value only has meaning with the set it came from.
		/// </summary>
		public const int ASC_REQ_DELEGATE		= 0x00000001;
		public const int ASC_REQ_MUTUAL_AUTH		= 0x00000002;
		public const int ASC_REQ_REPLAY_DETECT	= 0x00000004;
		public const int ASC_REQ_SEQUENCE_DETECT	= 0x00000008;
		public const int ASC_REQ_CONFIDENTIALITY	= 0x00000010;
		public const int ASC_REQ_USE_SESSION_KEY	= 0x00000020;
		public const int ASC_REQ_ALLOCATE_MEMORY 	= 0x00000100;
		public const int ASC_REQ_USE_DCE_STYLE 	= 0x00000200;
		public const int ASC_REQ_DATAGRAM		= 0x00000400;
		public const int ASC_REQ_CONNECTION		= 0x00000800;
		public const int ASC_REQ_EXTENDED_ERROR	= 0x00008000;
		public const int ASC_REQ_STREAM		= 0x00010000;
		public const int ASC_REQ_INTEGRITY		= 0x00020000;

		/// <summary>
		/// Key-spec values, matching the int dwKeySpec of CryptGetUserKeyDelegate and the
		/// pdwKeySpec that CryptAcquireCertificatePrivateKey fills.
		/// </summary>
		public const int AT_KEYEXCHANGE		 = 1;
		public const int AT_SIGNATURE		 = 2;

		/// <summary>
		/// Each CERT_FIND_ value packs a compare kind into the bits above CERT_COMPARE_SHIFT and
		/// the subject info flag below. For example, CERT_FIND_SUBJECT_NAME is (2 &lt;&lt; 16) | 7
		/// = 0x20007, CERT_FIND_SUBJECT_STR_W is (8 &lt;&lt; 16) | 7 = 0x80007 and CERT_FIND_ANY is
		/// 0. C# const evaluation lets these use CERT_INFO_SUBJECT_FLAG even though it is declared
		/// further down. They feed the dwFindType argument of CertFindCertificateInStore.
		/// </summary>
		public const int CERT_COMPARE_SHIFT	= 16;
		public const int CERT_COMPARE_ANY		= 0;
		public const int CERT_COMPARE_NAME	= 2;
		public const int CERT_COMPARE_NAME_STR_A = 7;
		public const int CERT_COMPARE_NAME_STR_W = 8;
		public const int CERT_FIND_ANY		= CERT_COMPARE_ANY << CERT_COMPARE_SHIFT;
		public const int CERT_FIND_SUBJECT_NAME	= (CERT_COMPARE_NAME << CERT_COMPARE_SHIFT) | 
														CERT_INFO_SUBJECT_FLAG;
		public const int CERT_FIND_SUBJECT_STR_A	= (CERT_COMPARE_NAME_STR_A << CERT_COMPARE_SHIFT) | 
														CERT_INFO_SUBJECT_FLAG;
		public const int CERT_FIND_SUBJECT_STR_W	= (CERT_COMPARE_NAME_STR_W << CERT_COMPARE_SHIFT) | 
														CERT_INFO_SUBJECT_FLAG;

		public const int CERT_INFO_SUBJECT_FLAG	= 7;

		/// <summary>
		/// Property ids for the dwPropId argument of CertGetCertificateContextProperty.
		/// </summary>
		public const int CERT_KEY_PROV_INFO_PROP_ID = 2;
		public const int CERT_KEY_SPEC_PROP_ID		= 6;


		/// <summary>
		/// Dispositions for the dwAddDisposition argument of CertAddCertificateContextToStore; they
		/// are enumerated values 1 to 7, not bit flags, so exactly one is passed at a time.
		/// </summary>
		public const int CERT_STORE_ADD_NEW		= 1;
		public const int CERT_STORE_ADD_USE_EXISTING	= 2;
		public const int CERT_STORE_ADD_REPLACE_EXISTING	= 3;
		public const int CERT_STORE_ADD_ALWAYS		= 4;
		public const int CERT_STORE_ADD_REPLACE_EXISTING_INHERIT_PROPERTIES	= 5;
		public const int CERT_STORE_ADD_NEWER		= 6;
		public const int CERT_STORE_ADD_NEWER_INHERIT_PROPERTIES	= 7;

		/// <summary>
		/// Store provider ids for CertOpenStore, which takes them as an int lpszStoreProvider
		/// rather than as a provider name string.
		/// </summary>
		public const int CERT_STORE_PROV_MSG			= 1;
		public const int CERT_STORE_PROV_MEMORY		= 2;
		public const int CERT_STORE_PROV_FILE			= 3;
		public const int CERT_STORE_PROV_REG			= 4;

		public const int CERT_V1		= 0;
		public const int CERT_V2		= 1;
		public const int CERT_V3		= 2;

		/// <summary>
		/// Bit flags for the dwFlags argument of CryptAcquireCertificatePrivateKey.
		/// </summary>
		public const int CRYPT_ACQUIRE_CACHE_FLAG	= 0x00000001;
		public const int CRYPT_ACQUIRE_USE_PROV_INFO_FLAG	= 0x00000002;
		public const int CRYPT_ACQUIRE_COMPARE_KEY_FLAG	= 0x00000004;
		/// <summary>
		/// The X509_ structure types are small enumerated ints passed as lpszStructType to
		/// CryptDecodeObject; they are not flags and must not be combined.
		/// </summary>
		public const int CRYPT_ENCODE_DECODE_NONE	= 0;
		public const int X509_CERT					= 1;
		public const int X509_CERT_TO_BE_SIGNED		= 2;
		public const int X509_CERT_CRL_TO_BE_SIGNED	= 3;
		public const int X509_CERT_REQUEST_TO_BE_SIGNED= 4;
		public const int X509_EXTENSIONS			= 5;
		public const int X509_NAME_VALUE			= 6;
		public const int X509_NAME					= 7;
		public const int X509_PUBLIC_KEY_INFO		= 8;

		/// <summary>
		/// Key flags for the dwFlags of CryptGenKey and CryptImportKey. Some pairs share a value:
		/// CRYPT_NO_SALT and CRYPT_RECIPIENT are both 0x10, and CRYPT_PREGEN and CRYPT_INITIATOR
		/// are both 0x40, so which meaning applies depends on the call they are passed to.
		/// </summary>
		public const int CRYPT_EXPORTABLE		= 0x00000001;
		public const int CRYPT_USER_PROTECTED	= 0x00000002;
		public const int CRYPT_CREATE_SALT		= 0x00000004;
		public const int CRYPT_UPDATE_KEY		= 0x00000008;
		public const int CRYPT_NO_SALT			= 0x00000010;
		public const int CRYPT_PREGEN			= 0x00000040;
		public const int CRYPT_RECIPIENT		= 0x00000010;
		public const int CRYPT_INITIATOR		= 0x00000040;
		public const int CRYPT_ONLINE			= 0x00000080;
		public const int CRYPT_SF				= 0x00000100;
		public const int CRYPT_CREATE_IV		= 0x00000200;
		public const int CRYPT_KEK				= 0x00000400;
		public const int CRYPT_DATA_KEY			= 0x00000800;
		public const int CRYPT_VOLATILE			= 0x00001000;
		public const int CRYPT_SGCKEY			= 0x00002000;

		/// <summary>
		/// These are uint because CRYPT_VERIFYCONTEXT (0xF0000000) exceeds int.MaxValue; they OR
		/// directly with the uint dwFlags of CryptAcquireContextDelegate, as SMIMECryptProv does
		/// with CRYPT_NEWKEYSET.
		/// </summary>
		public const uint CRYPT_VERIFYCONTEXT	= 0xF0000000;
		public const uint CRYPT_NEWKEYSET		= 0x00000008;
		public const uint CRYPT_DELETEKEYSET	= 0x00000010;
		public const uint CRYPT_MACHINE_KEYSET	= 0x00000020;
		public const uint CRYPT_SILENT			= 0x00000040;


		public const int ISC_REQ_REPLAY_DETECT	= 0x00000004;
		public const int ISC_REQ_SEQUENCE_DETECT	= 0x00000008;
		public const int ISC_REQ_CONFIDENTIALITY	= 0x00000010;
		public const int ISC_REQ_ALLOCATE_MEMORY 	= 0x00000100;
		public const int ISC_RET_EXTENDED_ERROR	= 0x00004000;
		public const int ISC_REQ_STREAM			= 0x00008000;

		public const int SCHANNEL_RENEGOTIATE	= 0;
		public const int SCHANNEL_SHUTDOWN		= 1;
		public const int SCHANNEL_ALERT			= 2;

		public const int X509_ASN_ENCODING		= 0x00000001;
		public const int PKCS_7_ASN_ENCODING	= 0x00010000;
		/// <summary>
		/// MY_ENCODING is 0x00000001 | 0x00010000 = 0x00010001, so one value names both the X.509
		/// and PKCS #7 ASN encodings for the dwCertEncodingType arguments below.
		/// </summary>
		public const int MY_ENCODING			= X509_ASN_ENCODING | PKCS_7_ASN_ENCODING;
		#endregion

		#region Public Properties
		/// <summary>
		/// These are public static fields rather than methods so the static constructor can point
		/// each one at the platform's entry point; they are writable, and any assignment changes
		/// the target for every later caller.
		/// </summary>
		public static DeleteSecurityContextDelegate DeleteSecurityContext = null;
		public static DecryptMessageDelegate DecryptMessage = null;
		public static EncryptMessageDelegate EncryptMessage = null;

		public static ApplyControlTokenDelegate ApplyControlToken = null;

		/// <summary>
		/// The Crypt* delegates are bound in the static constructor's second step, separately from
		/// the SSPI message delegates above.
		/// </summary>
		public static CryptAcquireContextDelegate CryptAcquireContext = null;
		public static CryptReleaseContextDelegate CryptReleaseContext = null;
		public static CryptGenKeyDelegate CryptGenKey = null;
		public static CryptDestroyKeyDelegate CryptDestroyKey = null;
		public static CryptGetProvParamDelegate CryptGetProvParam = null;
		public static CryptGetKeyParamDelegate CryptGetKeyParam = null;
		public static CryptGetUserKeyDelegate CryptGetUserKey = null;
		public static CryptExportKeyDelegate CryptExportKey = null;
		public static CryptImportKeyDelegate CryptImportKey = null;
		#endregion

		/// <summary>
		/// The first switch picks the four SSPI message entry points. WinCE gets the Secur32-named
		/// and Seal/UnsealMessage variants, and Win32Windows gets the Schannel variants. Win32NT
		/// shares the default branch, so any platform not listed also gets the plain entry points.
		/// </summary>
		static unsafe WinSSL() {
			switch (Environment.OSVersion.Platform) {
				case PlatformID.WinCE:
					DeleteSecurityContext = new DeleteSecurityContextDelegate(SecurityInterop.DeleteSecurityContextSecur32);
					DecryptMessage = new DecryptMessageDelegate(SecurityInterop.UnsealMessage);
					EncryptMessage = new EncryptMessageDelegate(SecurityInterop.SealMessage);
					ApplyControlToken = new ApplyControlTokenDelegate(SecurityInterop.ApplyControlTokenSecur32);
					break;

				case PlatformID.Win32Windows:
					DeleteSecurityContext = new DeleteSecurityContextDelegate(SecurityInterop.DeleteSecurityContextSchannel);
					DecryptMessage = new DecryptMessageDelegate(SecurityInterop.UnsealMessageSchannel);
					EncryptMessage = new EncryptMessageDelegate(SecurityInterop.SealMessageSchannel);
					ApplyControlToken = new ApplyControlTokenDelegate(SecurityInterop.ApplyControlTokenSchannel);
					break;

				case PlatformID.Win32NT:
				default:
					DeleteSecurityContext = new DeleteSecurityContextDelegate(SecurityInterop.DeleteSecurityContext);
					DecryptMessage = new DecryptMessageDelegate(SecurityInterop.DecryptMessage);
					EncryptMessage = new EncryptMessageDelegate(SecurityInterop.EncryptMessage);
					ApplyControlToken = new ApplyControlTokenDelegate(SecurityInterop.ApplyControlToken);
					break;
			}

			// The Crypt* group distinguishes only WinCE, which gets the CoreDll variants; every
			// other platform, Win32Windows included, gets the regular ones.
			if (Environment.OSVersion.Platform !=  PlatformID.WinCE) {
				CryptAcquireContext = new CryptAcquireContextDelegate(SecurityInterop.CryptAcquireContext);
				CryptReleaseContext = new CryptReleaseContextDelegate(SecurityInterop.CryptReleaseContext);
				CryptGenKey = new CryptGenKeyDelegate(SecurityInterop.CryptGenKey);
				CryptDestroyKey = new CryptDestroyKeyDelegate(SecurityInterop.CryptDestroyKey);
				CryptGetProvParam = new CryptGetProvParamDelegate(SecurityInterop.CryptGetProvParam);
				CryptGetKeyParam = new CryptGetKeyParamDelegate(SecurityInterop.CryptGetKeyParam);
				CryptGetUserKey = new CryptGetUserKeyDelegate(SecurityInterop.CryptGetUserKey);
				CryptExportKey = new CryptExportKeyDelegate(SecurityInterop.CryptExportKey);
				CryptImportKey = new CryptImportKeyDelegate(SecurityInterop.CryptImportKey);
			} else {
				CryptAcquireContext = new CryptAcquireContextDelegate(SecurityInterop.CryptAcquireContextCoreDll);
				CryptReleaseContext = new CryptReleaseContextDelegate(SecurityInterop.CryptReleaseContextCoreDll);
				CryptGenKey = new CryptGenKeyDelegate(SecurityInterop.CryptGenKeyCoreDll);
				CryptDestroyKey = new CryptDestroyKeyDelegate(SecurityInterop.CryptDestroyKeyCoreDll);
				CryptGetProvParam = new CryptGetProvParamDelegate(SecurityInterop.CryptGetProvParamCoreDll);
				CryptGetKeyParam = new CryptGetKeyParamDelegate(SecurityInterop.CryptGetKeyParamCoreDll);
				CryptGetUserKey = new CryptGetUserKeyDelegate(SecurityInterop.CryptGetUserKeyCoreDll);
				CryptExportKey = new CryptExportKeyDelegate(SecurityInterop.CryptExportKeyCoreDll);
				CryptImportKey = new CryptImportKeyDelegate(SecurityInterop.CryptImportKeyCoreDll);
			}
		}

		#region Delegates
		/// <summary>
		/// Each delegate signature must match the SecurityInterop method bound to it in the static
		/// constructor, or the delegate construction there will not compile.
		/// </summary>
		public delegate int ApplyControlTokenDelegate(SecHandle PCtxtHandle, ref SecBufferDesc PSecBufferDesc);
		/// <summary>
		/// Callback type handed to CertEnumSystemStore; its bool result is what the enumeration
		/// receives after each store.
		/// </summary>
		public delegate bool StoreEnumCallbackDelegate(IntPtr pvSystemStore, uint dwFlags, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pArg);

		public delegate bool CryptAcquireContextDelegate(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);
		public delegate bool CryptReleaseContextDelegate(IntPtr phProv, uint dwFlags);
		public delegate bool CryptGenKeyDelegate(IntPtr hProv, int Algid, uint dwFlags, ref IntPtr phKey);
		public delegate bool CryptDestroyKeyDelegate(IntPtr phKey);
		public delegate bool CryptGetProvParamDelegate(IntPtr hProv, uint dwParam, byte[] pbData, ref int dwDataLen, uint dwFlags);
		public delegate bool CryptGetKeyParamDelegate(IntPtr hProv, uint dwParam, byte[] pbData, ref int dwDataLen, uint dwFlags);
		public delegate bool CryptGetUserKeyDelegate(IntPtr hProv, int dwKeySpec, ref IntPtr phUserKey);
		public delegate bool CryptExportKeyDelegate(IntPtr hKey, IntPtr hExpKey, int dwBlobType, int dwFlags, byte[] pbData, ref int pdwDataLen);
		public delegate bool CryptImportKeyDelegate(IntPtr hProv, byte[] pbData, int dwDataLen, IntPtr hPubKey,	uint dwFlags, ref IntPtr phKey); 
		
		public delegate int DeleteSecurityContextDelegate(SecHandle handle);
		/// <summary>
		/// These delegates take raw pointers, so callers must invoke them from an unsafe context.
		/// Their parameter order differs: DecryptMessage takes the sequence number before an int*
		/// that receives the protection value, while EncryptMessage takes that value directly,
		/// before the message pointer.
		/// </summary>
		public unsafe delegate int DecryptMessageDelegate(SecHandle phContext, void* pMessage, uint MessageSeqNo, int *pfQOP);
		public unsafe delegate int EncryptMessageDelegate(SecHandle phContext, uint pfQOP, void* pMessage, uint MessageSeqNo);
		#endregion

		#region WinSSL wrapper methods
		public static bool CertCloseStore(IntPtr hCertStore, int dwFlags) {
			return SecurityInterop.CertCloseStore(hCertStore, dwFlags);
		}

		public static IntPtr CertCreateCertificateContext(int dwCertEncodingType, byte[] pbCertEncoded, int cbCertEncoded) {
			return SecurityInterop.CertCreateCertificateContext(dwCertEncodingType, pbCertEncoded, cbCertEncoded);
		}

		public static bool CryptDecodeObject(int dwCertEncodingType, int lpszStructType, byte[] pbEncoded, int cbEncoded, int dwFlags, byte[] pvStructInfo, ref int pcbStructInfo) {
			return SecurityInterop.CryptDecodeObject(dwCertEncodingType, lpszStructType, pbEncoded, cbEncoded, dwFlags, pvStructInfo, ref pcbStructInfo);
		}

		/// <summary>
		/// Casts the IntPtr to CERT_CONTEXT* and passes null as the last argument, so no pointer to
		/// the copy placed in the store comes back to the caller.
		/// </summary>
		public static unsafe bool CertAddCertificateContextToStore(IntPtr hCertStore, IntPtr pCertContext, int dwAddDisposition) {
			return SecurityInterop.CertAddCertificateContextToStore(hCertStore, (CERT_CONTEXT*) pCertContext, dwAddDisposition, null);
		}

		public static bool CertDeleteCertificateFromStore(IntPtr CertContext) {
			return SecurityInterop.CertDeleteCertificateFromStore(CertContext);
		}

		/// <summary>
		/// Re-wraps the returned CERT_CONTEXT* in a new IntPtr so callers keep working only with
		/// IntPtr.
		/// </summary>
		public static unsafe IntPtr CertDuplicateCertificateContext(IntPtr certContext) {
			return new IntPtr(SecurityInterop.CertDuplicateCertificateContext((CERT_CONTEXT*) certContext));
		}

		public static bool CertEnumSystemStore(int dwFlags, IntPtr pvSystemStoreLocationPara, IntPtr pvArg, StoreEnumCallbackDelegate pfnEnum) {
			return SecurityInterop.CertEnumSystemStore(dwFlags, pvSystemStoreLocationPara, pvArg, pfnEnum);
		}

		/// <summary>
		/// A pPrevCertContext of IntPtr.Zero converts to a null CERT_CONTEXT*, which starts a
		/// search; passing back a previous result continues the search from it.
		/// </summary>
		public static unsafe IntPtr CertFindCertificateInStore(IntPtr hCertStore, int dwCertEncodingType, int dwFindFlags, int dwFindType, IntPtr pvFindPara, IntPtr pPrevCertContext) {
			return new IntPtr(SecurityInterop.CertFindCertificateInStore(hCertStore, dwCertEncodingType, dwFindFlags, dwFindType, pvFindPara, (CERT_CONTEXT*) pPrevCertContext));
		}

		public static void CertFreeCertificateChain(IntPtr pChainContext) {
			SecurityInterop.CertFreeCertificateChain(pChainContext);
		}

		public static unsafe int CertFreeCertificateContext(IntPtr certContext) {
			return SecurityInterop.CertFreeCertificateContext((CERT_CONTEXT*) certContext);
		}

		/// <summary>
		/// pcbData is passed by ref so the byte count the callee reports comes back to the caller;
		/// pvData is a raw pointer into memory the caller provides.
		/// </summary>
		public static unsafe bool CertGetCertificateContextProperty(IntPtr pCertContext, int dwPropId, IntPtr pvData, ref int pcbData) {
			return SecurityInterop.CertGetCertificateContextProperty((CERT_CONTEXT*) pCertContext, dwPropId, pvData, ref pcbData);
		}

		public static IntPtr CertOpenStore(int lpszStoreProvider, int dwEncodingType, IntPtr hCryptProv, int dwFlags, string pvPara) {
			return SecurityInterop.CertOpenStore(lpszStoreProvider, dwEncodingType, hCryptProv, dwFlags, pvPara);
		}

		/// <summary>
		/// Pins wszContainer with fixed for this one call so the garbage collector cannot move it
		/// while native code reads it; a null array gives a null pointer. The uint arguments are
		/// narrowed with (int) casts, which in the default unchecked context wrap values above
		/// int.MaxValue, so 0xF0000000 becomes -268435456.
		/// </summary>
		public static unsafe bool CertSetCertificateContextProperty(IntPtr storeCertificate, uint provType, uint keyFlags, char[] wszContainer) {
			fixed (char* container = wszContainer) return SecurityInterop.CertSetCertificateContextProperty((CERT_CONTEXT*) storeCertificate, (int) provType, (int) keyFlags, container);
		}

		/// <summary>
		/// The null argument fills an extra parameter that callers never see. hCryptProv,
		/// pdwKeySpec and pfCallerFreeProv are by ref so the callee fills them, and
		/// pfCallerFreeProv reports whether the caller must release the provider handle.
		/// </summary>
		public static unsafe bool CryptAcquireCertificatePrivateKey(IntPtr pCert,  int dwFlags, ref IntPtr hCryptProv, ref int pdwKeySpec, ref bool pfCallerFreeProv) {
			return SecurityInterop.CryptAcquireCertificatePrivateKey((CERT_CONTEXT*) pCert,  dwFlags, null, ref hCryptProv, ref pdwKeySpec, ref pfCallerFreeProv);
		}

		/// <summary>
		/// Forwards the arguments unchanged to SecurityInterop.GetOidName and returns its string.
		/// </summary>
		public static string CryptFindOIDInfoReturnString(uint dwKeyType, byte[] pvKey, int dwGroupId) {
			return SecurityInterop.GetOidName(dwKeyType, pvKey, dwGroupId);
		}

		/// <summary>
		/// blob is pinned through its address because a ref argument may point into a movable heap
		/// object, and whatever the callee writes into it lands in the caller's variable; the
		/// fourth argument is passed as null.
		/// </summary>
		public static unsafe bool PFXExportCertStore(IntPtr hCertStore, ref CRYPT_BLOB blob, string password, uint flags) {
			fixed (CRYPT_BLOB* pBlob = &blob) return SecurityInterop.PFXExportCertStoreEx(hCertStore, pBlob, password, null, flags);
		}
		#endregion
	}
}

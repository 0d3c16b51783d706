/*
 * Declares native bindings for Windows security APIs so managed code can call them directly. These
 * cover SSPI context and message calls, CryptoAPI provider and key calls, and crypt32 certificate
 * store, chain, PFX and message encrypt, sign and verify calls. Many APIs are bound more than once
 * with identical signatures, differing only in the library loaded and a suffix on the method name.
 * The class holds no state: GetOidName turns an OID lookup into a string, and two helpers forward
 * to ToLocalTime and Stream.Write once their pair of integer arguments passes a spin check.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	/// <summary>
	/// All members are static, so the class is never needed as an instance; the public constructor
	/// has nothing to set up.
	/// </summary>
	internal sealed class SecurityInterop : SecurityBase
	{
		/// <summary>
		/// The SecHandle is passed by value, and the int result is an SSPI status code where 0
		/// means success.
		/// </summary>
		[DllImport("security.dll", EntryPoint = "DeleteSecurityContext")]
		internal static extern int DeleteSecurityContext(SecHandle context);

		/// <summary>
		/// Same export as DeleteSecurityContext, loaded from secur32.dll instead.
		/// </summary>
		[DllImport("secur32.dll", EntryPoint = "DeleteSecurityContext")]
		internal static extern int DeleteSecurityContextSecur32(SecHandle context);

		/// <summary>
		/// Same export again, loaded from schannel.dll.
		/// </summary>
		[DllImport("schannel.dll", EntryPoint = "DeleteSecurityContext")]
		internal static extern int DeleteSecurityContextSchannel(SecHandle context);

		/// <summary>
		/// message must point to a SecBufferDesc whose buffers stay pinned for the call, because
		/// the buffers are decrypted in place; qualityOfProtection receives flags describing the
		/// protection that was applied.
		/// </summary>
		[DllImport("security.dll", EntryPoint = "DecryptMessage")]
		internal static extern unsafe int DecryptMessage(SecHandle context, void* message, uint sequenceNumber, int* qualityOfProtection);

		/// <summary>
		/// Binds the UnsealMessage export name with the same parameter order as DecryptMessage.
		/// </summary>
		[DllImport("secur32.dll", EntryPoint = "UnsealMessage")]
		internal static extern unsafe int UnsealMessage(SecHandle context, void* message, uint sequenceNumber, int* qualityOfProtection);

		[DllImport("schannel.dll", EntryPoint = "UnsealMessage")]
		internal static extern unsafe int UnsealMessageSchannel(SecHandle context, void* message, uint sequenceNumber, int* qualityOfProtection);

		/// <summary>
		/// The parameter order differs from DecryptMessage: the quality-of-protection value comes
		/// second and is passed by value, with the message descriptor third.
		/// </summary>
		[DllImport("security.dll", EntryPoint = "EncryptMessage")]
		internal static extern unsafe int EncryptMessage(SecHandle context, uint qualityOfProtection, void* message, uint sequenceNumber);

		/// <summary>
		/// SealMessage export name, taking parameters in the same order as EncryptMessage.
		/// </summary>
		[DllImport("secur32.dll", EntryPoint = "SealMessage")]
		internal static extern unsafe int SealMessage(SecHandle context, uint qualityOfProtection, void* message, uint sequenceNumber);

		[DllImport("schannel.dll", EntryPoint = "SealMessage")]
		internal static extern unsafe int SealMessageSchannel(SecHandle context, uint qualityOfProtection, void* message, uint sequenceNumber);

		/// <summary>
		/// Passing the SecBufferDesc by ref hands its address to the native side, but the buffers
		/// it points at must still be pinned by the caller.
		/// </summary>
		[DllImport("security.dll", EntryPoint = "ApplyControlToken")]
		internal static extern int ApplyControlToken(SecHandle context, ref SecBufferDesc input);

		[DllImport("secur32.dll", EntryPoint = "ApplyControlToken")]
		internal static extern int ApplyControlTokenSecur32(SecHandle context, ref SecBufferDesc input);

		[DllImport("schannel.dll", EntryPoint = "ApplyControlToken")]
		internal static extern int ApplyControlTokenSchannel(SecHandle context, ref SecBufferDesc input);

		/// <summary>
		/// CharSet.Auto lets the runtime choose the ANSI or wide export for the container and
		/// provider name strings; the handle written to provider must later go to
		/// CryptReleaseContext.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptAcquireContext", CharSet = CharSet.Auto)]
		internal static extern bool CryptAcquireContext(ref IntPtr provider, string container, string providerName, uint providerType, uint flags);

		/// <summary>
		/// Same signature as CryptAcquireContext, loaded from coredll.dll.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "CryptAcquireContext", CharSet = CharSet.Auto)]
		internal static extern bool CryptAcquireContextCoreDll(ref IntPtr provider, string container, string providerName, uint providerType, uint flags);

		[DllImport("advapi32.dll", EntryPoint = "CryptReleaseContext", CharSet = CharSet.Auto)]
		internal static extern bool CryptReleaseContext(IntPtr provider, uint flags);

		[DllImport("coredll.dll", EntryPoint = "CryptReleaseContext", CharSet = CharSet.Auto)]
		internal static extern bool CryptReleaseContextCoreDll(IntPtr provider, uint flags);

		/// <summary>
		/// On success key receives a handle that must be released with CryptDestroyKey.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptGenKey")]
		internal static extern bool CryptGenKey(IntPtr provider, int algorithmId, uint flags, ref IntPtr key);

		[DllImport("coredll.dll", EntryPoint = "CryptGenKey")]
		internal static extern bool CryptGenKeyCoreDll(IntPtr provider, int algorithmId, uint flags, ref IntPtr key);

		[DllImport("advapi32.dll", EntryPoint = "CryptDestroyKey")]
		internal static extern bool CryptDestroyKey(IntPtr key);

		[DllImport("coredll.dll", EntryPoint = "CryptDestroyKey")]
		internal static extern bool CryptDestroyKeyCoreDll(IntPtr key);

		/// <summary>
		/// A null data array makes the call report the needed size in dataLength, so callers
		/// usually call twice: once to size a buffer and once to fill it.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptGetProvParam")]
		internal static extern bool CryptGetProvParam(IntPtr provider, uint param, byte[] data, ref int dataLength, uint flags);

		[DllImport("coredll.dll", EntryPoint = "CryptGetProvParam")]
		internal static extern bool CryptGetProvParamCoreDll(IntPtr provider, uint param, byte[] data, ref int dataLength, uint flags);

		/// <summary>
		/// Uses the same size-query pattern as CryptGetProvParam.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptGetKeyParam")]
		internal static extern bool CryptGetKeyParam(IntPtr key, uint param, byte[] data, ref int dataLength, uint flags);

		[DllImport("coredll.dll", EntryPoint = "CryptGetKeyParam")]
		internal static extern bool CryptGetKeyParamCoreDll(IntPtr key, uint param, byte[] data, ref int dataLength, uint flags);

		/// <summary>
		/// The returned key handle must be released with CryptDestroyKey like any generated key.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptGetUserKey")]
		internal static extern bool CryptGetUserKey(IntPtr provider, int keySpec, ref IntPtr userKey);

		[DllImport("coredll.dll", EntryPoint = "CryptGetUserKey")]
		internal static extern bool CryptGetUserKeyCoreDll(IntPtr provider, int keySpec, ref IntPtr userKey);

		/// <summary>
		/// dataLength is in/out: it is the buffer size on entry and the written size on return, and
		/// a null data array only queries the size.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptExportKey")]
		internal static extern bool CryptExportKey(IntPtr key, IntPtr exportKey, int blobType, int flags, byte[] data, ref int dataLength);

		[DllImport("coredll.dll", EntryPoint = "CryptExportKey")]
		internal static extern bool CryptExportKeyCoreDll(IntPtr key, IntPtr exportKey, int blobType, int flags, byte[] data, ref int dataLength);

		[DllImport("advapi32.dll", EntryPoint = "CryptImportKey")]
		internal static extern bool CryptImportKey(IntPtr provider, byte[] data, int dataLength, IntPtr publicKey, uint flags, ref IntPtr key);

		[DllImport("coredll.dll", EntryPoint = "CryptImportKey")]
		internal static extern bool CryptImportKeyCoreDll(IntPtr provider, byte[] data, int dataLength, IntPtr publicKey, uint flags, ref IntPtr key);

		/// <summary>
		/// The duplicate raises the context's reference count, so each returned pointer needs its
		/// own CertFreeCertificateContext call.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertDuplicateCertificateContext")]
		internal static extern unsafe CERT_CONTEXT* CertDuplicateCertificateContext(CERT_CONTEXT* context);

		[DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateContext")]
		internal static extern unsafe int CertFreeCertificateContext(CERT_CONTEXT* context);

		/// <summary>
		/// SetLastError is set so Marshal.GetLastWin32Error gives the failure code after a false
		/// return.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertCloseStore", SetLastError = true)]
		internal static extern bool CertCloseStore(IntPtr store, int flags);

		/// <summary>
		/// The return value counts characters including the terminator; a null buffer with length 0
		/// returns the size to allocate.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertNameToStr", CharSet = CharSet.Auto)]
		internal static extern unsafe int CertNameToStr(int encodingType, ref CRYPT_BLOB name, uint strType, char* buffer, int bufferLength);

		/// <summary>
		/// The previous context passed in is released by the call, so a search loop feeds each
		/// result back as previous and stops when null comes back.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertFindCertificateInStore")]
		internal static extern unsafe CERT_CONTEXT* CertFindCertificateInStore(IntPtr store, int encodingType, int findFlags, int findType, IntPtr findPara, CERT_CONTEXT* previous);

		/// <summary>
		/// A zero encoded pointer makes the call only report the required byte count in
		/// encodedLength.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertStrToName", CharSet = CharSet.Auto)]
		internal static extern bool CertStrToName(int encodingType, string x500, int strType, IntPtr reserved, IntPtr encoded, ref int encodedLength, IntPtr error);

		/// <summary>
		/// para is marshalled as a string, so this binding fits only store providers whose
		/// parameter is a name; a zero handle signals failure.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertOpenStore", CharSet = CharSet.Auto)]
		internal static extern IntPtr CertOpenStore(int storeProvider, int encodingType, IntPtr cryptProvider, int flags, string para);

		/// <summary>
		/// A zero return means the blob could not be imported; a store that is returned is closed
		/// with CertCloseStore.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "PFXImportCertStore", CharSet = CharSet.Auto)]
		internal static extern unsafe IntPtr PFXImportCertStore(CRYPT_BLOB* pfx, string password, uint flags);

		/// <summary>
		/// pfx points to a blob structure; with its data pointer left null, the call fills in only
		/// the required size.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "PFXExportCertStoreEx", CharSet = CharSet.Auto)]
		internal static extern unsafe bool PFXExportCertStoreEx(IntPtr store, void* pfx, string password, void* reserved, uint flags);

		[DllImport("crypt32.dll", EntryPoint = "CertVerifyCertificateChainPolicy")]
		internal static extern unsafe bool CertVerifyCertificateChainPolicy(void* policyOid, void* chainContext, void* policyPara, void* policyStatus);

		/// <summary>
		/// Takes the context as a raw handle; the call releases that context itself, so it must not
		/// be freed afterwards.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertDeleteCertificateFromStore")]
		internal static extern bool CertDeleteCertificateFromStore(IntPtr context);

		/// <summary>
		/// Same export as CertDeleteCertificateFromStore, typed to accept a CERT_CONTEXT pointer
		/// directly.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertDeleteCertificateFromStore")]
		internal static extern unsafe bool CertDeleteCertificateFromStoreByContext(CERT_CONTEXT* context);

		/// <summary>
		/// chainContext receives a new chain that must later be released through
		/// CertFreeCertificateChain, whose IntPtr parameter needs a cast from this pointer.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertGetCertificateChain")]
		internal static extern unsafe int CertGetCertificateChain(IntPtr engine, CERT_CONTEXT* context, IntPtr time, void* additionalStore, void* chainPara, int flags, IntPtr reserved, ref CERT_CHAIN_CONTEXT* chainContext);

		[DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateChain")]
		internal static extern void CertFreeCertificateChain(IntPtr chainContext);

		/// <summary>
		/// The callback delegate must stay reachable until the call returns, or the collector may
		/// reclaim it while native code still calls it.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertEnumSystemStore")]
		internal static extern bool CertEnumSystemStore(int flags, IntPtr systemStoreLocationPara, IntPtr arg, WinSSL.StoreEnumCallbackDelegate callback);

		/// <summary>
		/// Returns the key length in bits, with 0 meaning the length could not be determined.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertGetPublicKeyLength")]
		internal static extern int CertGetPublicKeyLength(int encodingType, IntPtr publicKey);

		/// <summary>
		/// The IntPtr returned is a certificate context that must be released with
		/// CertFreeCertificateContext after casting it to a pointer.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertCreateCertificateContext")]
		internal static extern IntPtr CertCreateCertificateContext(int encodingType, byte[] encoded, int encodedLength);

		[DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty")]
		internal static extern unsafe bool CertGetCertificateContextProperty(CERT_CONTEXT* context, int propertyId, IntPtr data, ref int dataLength);

		/// <summary>
		/// Same export, typed to read the key provider information structure directly; dataLength
		/// is still in/out and can be queried first.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty")]
		internal static extern unsafe bool CertGetCertificateContextPropertyRaw(CERT_CONTEXT* context, int propertyId, CRYPT_KEY_PROV_INFO* data, ref int dataLength);

		/// <summary>
		/// callerFreeProvider reports whether the provider handle written to provider must be
		/// released by the caller.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CryptAcquireCertificatePrivateKey")]
		internal static extern unsafe bool CryptAcquireCertificatePrivateKey(CERT_CONTEXT* context, int flags, void* reserved, ref IntPtr provider, ref int keySpec, ref bool callerFreeProvider);

		[DllImport("crypt32.dll", EntryPoint = "CryptExportPublicKeyInfo")]
		internal static extern unsafe bool CryptExportPublicKeyInfo(IntPtr provider, int keySpec, int encodingType, CERT_PUBLIC_KEY_INFO* info, ref int infoLength);

		/// <summary>
		/// encryptedLength is in/out; with a null encrypted buffer the call only returns the needed
		/// size.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CryptEncryptMessage")]
		internal static extern unsafe bool CryptEncryptMessage(void* encryptPara, int recipientCount, CERT_CONTEXT** recipients, byte* toBeEncrypted, int toBeEncryptedLength, byte* encrypted, int* encryptedLength);

		[DllImport("crypt32.dll", EntryPoint = "CryptDecryptMessage")]
		internal static extern unsafe bool CryptDecryptMessage(void* decryptPara, byte* encrypted, int encryptedLength, byte* decrypted, int* decryptedLength, int** exchangeCertificate);

		/// <summary>
		/// toBeSigned and toBeSignedLengths are parallel arrays with toBeSignedCount entries each.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CryptSignMessage")]
		internal static extern unsafe bool CryptSignMessage(void* signPara, bool detachedSignature, int toBeSignedCount, byte** toBeSigned, int* toBeSignedLengths, byte* signedBlob, int* signedBlobLength);

		[DllImport("crypt32.dll", EntryPoint = "CryptSignAndEncodeCertificate")]
		internal static extern unsafe bool CryptSignAndEncodeCertificate(IntPtr provider, int keySpec, int encodingType, int structType, void* structInfo, CRYPT_ALGORITHM_IDENTIFIER* signatureAlgorithm, IntPtr reserved, byte* encoded, ref int encodedLength);

		[DllImport("crypt32.dll", EntryPoint = "CryptDecodeObject")]
		internal static extern bool CryptDecodeObject(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] structInfo, ref int structInfoLength);

		[DllImport("crypt32.dll", EntryPoint = "CryptFindOIDInfo")]
		internal static extern unsafe CRYPT_OID_INFO* CryptFindOidInfo(uint keyType, byte[] key, int groupId);

		[DllImport("crypt32.dll", EntryPoint = "CertAddEncodedCertificateToStore")]
		internal static extern unsafe bool CertAddEncodedCertificateToStore(IntPtr store, int encodingType, byte* encoded, int encodedLength, int addDisposition, ref CERT_CONTEXT* context);

		[DllImport("crypt32.dll", EntryPoint = "CertAddCertificateContextToStore", SetLastError = true)]
		internal static extern unsafe bool CertAddCertificateContextToStore(IntPtr store, CERT_CONTEXT* context, int addDisposition, CERT_CONTEXT** storeContext);

		[DllImport("crypt32.dll", EntryPoint = "CryptVerifyMessageSignature")]
		internal static extern unsafe bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA verifyPara, uint signerIndex, void* signedBlob, int signedBlobLength, byte* decoded, int* decodedLength, CERT_CONTEXT** signerCertificate);

		[DllImport("crypt32.dll", EntryPoint = "CryptVerifyDetachedMessageSignature")]
		internal static extern unsafe bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA verifyPara, uint signerIndex, byte* detachedSignature, int detachedSignatureLength, uint toBeSignedCount, byte** toBeSigned, int* toBeSignedLengths, CERT_CONTEXT** signerCertificate);

		[DllImport("crypt32.dll", EntryPoint = "CertSetCertificateContextProperty")]
		internal static extern unsafe bool CertSetCertificateContextProperty(CERT_CONTEXT* context, int propertyId, int flags, void* data);

		/// <summary>
		/// Looks up OID information and copies its null-terminated name into a managed string. When
		/// no entry matches, it returns the fixed string from StringDecryptor.DecodeString3 instead
		/// of null, so callers always get a string.
		/// </summary>
		internal static unsafe string GetOidName(uint keyType, byte[] key, int groupId)
		{
			string result;
			CRYPT_OID_INFO* info = CryptFindOidInfo(keyType, key, groupId);
			if (info == null)
			{
				result = StringDecryptor.DecodeString3(1452862072);
			}
			else
			{
				// The native name is copied, so the returned string does not depend on the
				// lifetime of the native entry.
				result = new string(info->pwszName);
			}
			return result;
		}

		public SecurityInterop()
		{
		}

		/// <summary>
		/// value is passed by ref but never modified. ToLocalTime returns Local values unchanged
		/// and converts Utc and Unspecified values as if they were UTC.
		/// </summary>
		internal static DateTime ConvertToLocalTime(ref DateTime value, int first, int second)
		{
			// The empty loop only falls through when first XOR second equals 46, for example 40
			// and 6 (101000 ^ 000110 = 101110).
			while ((second ^ first) != 46)
			{
			}
			return value.ToLocalTime();
		}

		internal static void WriteBytes(Stream stream, byte[] buffer, int offset, int count, int first, int second)
		{
			// The loop falls through only when first XOR second is 15, for example 9 and 6 (1001 ^
			// 0110 = 1111); the write then follows.
			while ((second ^ first) != 15)
			{
			}
			stream.Write(buffer, offset, count);
		}
	}
}

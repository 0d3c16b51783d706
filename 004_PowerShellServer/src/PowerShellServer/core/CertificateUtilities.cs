/*
 * Wraps native certificate APIs around raw context and store pointers passed as IntPtr. It reads
 * fields from a certificate context (algorithm names through the OID table, version, issuer and
 * subject text, validity dates), adds certificates to stores, and finds certificates by subject
 * text, by encoded bytes, or by issuer plus serial number. It also imports PFX data into a new
 * store and builds an SSPI credential handle from an optional certificate. Every method is static
 * and keeps no state, so callers own each pointer and must keep the store and context alive for
 * the length of a call.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection.Emit;
using System.Security.Permissions;
using PowerShellServer.core;

namespace PowerShellServer.core
{
	/// <summary>
	/// Holds no fields and needs no instance; a method either returns a value read from native
	/// memory or reports failure by throwing CertificateException.
	/// </summary>
	internal class CertificateUtilities
	{
		internal static unsafe string GetSignatureAlgorithm(IntPtr certContext)
		{
			ref CertContext context = ref *(CertContext*)(void*)certContext;
			// The pointer is checked against zero before CertInfo is read, because the || stops
			// there. Either a zero handle or missing certificate info gives "" rather than an
			// exception.
			if (certContext == IntPtr.Zero || context.CertInfo == null)
			{
				return "";
			}
			// The OID is a null-terminated byte string, read through sbyte* with the default ANSI
			// decoding. MapOidToName passes any OID it does not know back unchanged.
			return CertificateUtilities.MapOidToName(new string((sbyte*)context.CertInfo->SignatureAlgorithm.ObjectId));
		}

		internal static unsafe string GetVersionName(IntPtr certContext)
		{
			ref CertContext context = ref *(CertContext*)(void*)certContext;
			if (certContext == IntPtr.Zero || context.CertInfo == null)
			{
				return "";
			}
			// The stored version counts from zero: 0 gives "V1", 1 gives "V2" and 2 gives "V3".
			// Any other value, for example 5, is returned as its plain number text "5".
			var version = context.CertInfo->Version;
			string result;
			if (version != 0)
			{
				if (version != 1)
				{
					if (version != 2)
					{
						result = context.CertInfo->Version.ToString();
					}
					else
					{
						result = "V3";
					}
				}
				else
				{
					result = "V2";
				}
			}
			else
			{
				result = "V1";
			}
			return result;
		}

		internal static unsafe string GetPublicKeyAlgorithm(IntPtr certContext)
		{
			ref CertContext context = ref *(CertContext*)(void*)certContext;
			if (certContext == IntPtr.Zero || context.CertInfo == null)
			{
				return "";
			}
			// Uses the same OID-to-name mapping as the signature algorithm, but reads the
			// algorithm from the subject public key info.
			return CertificateUtilities.MapOidToName(new string((sbyte*)context.CertInfo->SubjectPublicKeyInfo.Algorithm.ObjectId));
		}

		internal static unsafe string GetIssuerName(IntPtr certContext)
		{
			ref CertContext context = ref *(CertContext*)(void*)certContext;
			string result = "";
			// 1001 chars is the fixed limit for the formatted name. The same length goes to
			// CertNameToStr, so longer names are not written past the buffer.
			char[] buffer = new char[1001];
			fixed (char* text = buffer)
			{
				// A nonzero return means text was written. new string(char*) reads up to the first
				// null character; on a zero return the result stays "".
				if (CryptApi.CertNameToStr(context.EncodingType, ref context.CertInfo->Issuer, 536870915U, text, buffer.Length) != 0)
				{
					result = new string(text);
				}
			}
			return result;
		}

		internal static unsafe string GetSubjectName(IntPtr certContext)
		{
			ref CertContext context = ref *(CertContext*)(void*)certContext;
			string result = "";
			char[] buffer = new char[1001];
			fixed (char* text = buffer)
			{
				// Same conversion as GetIssuerName, applied to the Subject name blob, with the
				// same buffer size and format flag.
				if (CryptApi.CertNameToStr(context.EncodingType, ref context.CertInfo->Subject, 536870915U, text, buffer.Length) != 0)
				{
					result = new string(text);
				}
			}
			return result;
		}

		internal static unsafe string GetValidFrom(IntPtr certContext)
		{
			ref CertContext context = ref *(CertContext*)(void*)certContext;
			if (certContext == IntPtr.Zero || context.CertInfo == null)
			{
				return "";
			}
			// The pattern is the same text as DateFormat: placeholders 0 to 5 are filled by
			// FormatSystemTime, with widths of two, free, four, two, two and two digits.
			return Win32Native.FormatSystemTime(context.CertInfo->NotBefore, "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}");
		}

		internal static unsafe string GetValidTo(IntPtr certContext)
		{
			ref CertContext context = ref *(CertContext*)(void*)certContext;
			if (certContext == IntPtr.Zero || context.CertInfo == null)
			{
				return "";
			}
			return Win32Native.FormatSystemTime(context.CertInfo->NotAfter, "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}");
		}

		internal static unsafe void AddCertificateToStore(IntPtr store, IntPtr certContext, int disposition)
		{
			CertContext* context = (CertContext*)(void*)certContext;
			// A false return from the native call becomes a CertificateException that carries the
			// text for the thread's last error code.
			if (!CryptApi.CertAddCertificateContextToStore(store, context, disposition, null))
			{
				throw new CertificateException("Can't add certificate to store: " + NativeMethods.GetErrorMessage(NativeMethods.GetLastErrorCode()));
			}
		}

		internal unsafe static void AddEncodedCertificateToStore(IntPtr store, byte[] encoded, int disposition, ref IntPtr certContext)
		{
			// certContext is both input and output: its incoming value is passed as the initial
			// pointer, and on success it is replaced with the context the store call returns.
			CertContext* context = (CertContext*)(void*)certContext;
			// The byte array stays pinned only while the native call runs, so the store must have
			// taken what it needs from the encoded bytes before the block ends.
			fixed (byte* pointer = encoded)
			{
				bool failed = !CryptApi.CertAddEncodedCertificateToStore(store, 65537, pointer, encoded.Length, disposition, ref context);
				if (failed)
				{
					throw new CertificateException("Can't add certificate to store.");
				}
			}
			certContext = (IntPtr)(void*)context;
		}

		/// <summary>
		/// Subject lookup tries three ways in order: an exact match on the encoded subject name,
		/// then a case-insensitive substring match over every subject in the store, then a native
		/// search with the raw string. Only when the subject is null or empty are the encoded bytes
		/// used instead. If both are empty, no search runs and the method throws.
		/// </summary>
		internal static unsafe IntPtr FindCertificate(IntPtr store, string subject, byte[] encodedCertificate)
		{
			CertContext* context = null;
			if (subject != null && subject.Length > 0)
			{
				char[] nameBuffer = new char[2001];
				nameBuffer[0] = '\0';
				fixed (char* namePointer = nameBuffer)
				{
					DataBlob encodedName;
					encodedName.Length = 2000;
					encodedName.Data = (IntPtr)((void*)namePointer);
					// Encodes the subject text into the pinned buffer and hands its address to the
					// store search as a name blob. Both steps must stay inside the fixed block so
					// the pointer stays valid.
					CryptApi.CertStrToName(65537, subject, 2, IntPtr.Zero, encodedName.Data, ref encodedName.Length, IntPtr.Zero);
					context = CryptApi.CertFindCertificateInStore(store, 65537, 0, 131079, (IntPtr)((void*)(&encodedName)), null);
				}
				if (context == null)
				{
					string lowerSubject = subject.ToLower();
					CertContext* previous = context;
					// Each found context is passed back as the start point of the next search, so
					// the loop walks the store in order. It stops on a match or on null after the
					// last certificate.
					while ((context = CryptApi.CertFindCertificateInStore(store, 65537, 0, 0, IntPtr.Zero, previous)) != null)
					{
						char[] subjectBuffer = new char[1001];
						subjectBuffer[0] = '\0';
						fixed (char* subjectPointer = subjectBuffer)
						{
							string certSubject = (CryptApi.CertNameToStr(context->EncodingType, ref context->CertInfo->Subject, 536870915U, subjectPointer, subjectBuffer.Length) != 0) ? new string(subjectPointer) : "";
							certSubject = certSubject.ToLower();
							// ToLower on both sides makes the match case-insensitive. A subject
							// "CN=Web" matches a certificate named "cn=web01, o=x" because
							// "cn=web" appears inside it.
							if (certSubject.IndexOf(lowerSubject) > -1)
							{
								break;
							}
						}
						previous = context;
					}
				}
				if (context == null)
				{
					IntPtr subjectString = IntPtr.Zero;
					// A subject of "*" skips the string search and takes whatever certificate the
					// store returns first. Any other text is passed as a null-terminated char
					// array that stays pinned for the call.
					if (subject.Length > 0 && !subject.Equals("*"))
					{
						fixed (char* subjectChars = (subject + "\0").ToCharArray())
						{
							subjectString = (IntPtr)((void*)subjectChars);
							context = CryptApi.CertFindCertificateInStore(store, 65537, 0, 524295, subjectString, null);
						}
					}
					else if (subject.Equals("*"))
					{
						context = CryptApi.CertFindCertificateInStore(store, 65537, 0, 0, subjectString, null);
					}
				}
			}
			else if (encodedCertificate != null && encodedCertificate.Length > 0)
			{
				// Builds a context from the given bytes so that its encoded data can be compared
				// with each certificate in the store.
				CertContext* target = (CertContext*)(void*)CertContextFactory.CreateCertificateContext(65537, encodedCertificate, encodedCertificate.Length);
				CertContext* previous = context;
				while ((context = CryptApi.CertFindCertificateInStore(store, 65537, 0, 0, IntPtr.Zero, previous)) != null)
				{
					// Only certificates with equal encoded lengths are compared, byte by byte. The
					// inner loop stops at the first difference, and a full run with no difference
					// ends the search on that certificate.
					if (target->EncodedLength == context->EncodedLength)
					{
						bool same = true;
						int index = 0;
						while (same && (long)index < (long)((ulong)target->EncodedLength))
						{
							same = (target->EncodedData[index] == context->EncodedData[index]);
							index++;
						}
						if (same)
						{
							break;
						}
					}
					previous = context;
				}
			}
			// Every branch that finds nothing ends here, so callers either get a non-zero context
			// or a CertificateException.
			if (context == null)
			{
				throw new CertificateException("Cannot find specified certificate.");
			}
			return (IntPtr)((void*)context);
		}

		/// <summary>
		/// Walks every certificate in the store and stops at the first one whose issuer text and
		/// hex serial both equal the arguments exactly, including case.
		/// </summary>
		internal unsafe static IntPtr FindCertificateByNameAndThumbprint(IntPtr store, string name, string serialNumber)
		{
			CertContext* context = null;
			CertContext* previous = context;
			while ((context = CryptApi.CertFindCertificateInStore(store, 65537, 0, 0, IntPtr.Zero, previous)) != null)
			{
				string certName = "";
				char[] nameBuffer = new char[1001];
				fixed (char* namePointer = nameBuffer)
				{
					if (CryptApi.CertNameToStr(context->EncodingType, ref context->CertInfo->Issuer, 536870915U, namePointer, nameBuffer.Length) != 0)
					{
						certName = new string(namePointer);
					}
				}
				string certSerial = "";
				byte* serialBytes = (byte*)(void*)context->CertInfo->SerialNumber.Data;
				// Serial bytes are read from last to first, each as two upper-case hex digits.
				// Stored bytes 0x01, 0xAB therefore give "AB01", so serialNumber must be given in
				// that order.
				for (int i = context->CertInfo->SerialNumber.Length; i > 0; )
				{
					certSerial += serialBytes[--i].ToString("X2");
				}
				if (certName.Equals(name) && certSerial.Equals(serialNumber))
				{
					break;
				}
				previous = context;
			}
			if (context == null)
			{
				throw new CertificateException("Cannot find specified certificate.");
			}
			return (IntPtr)((void*)context);
		}

		internal unsafe static byte[] ReadDataB(CertBlobPair pair)
		{
			// Copies exactly Blob.Length bytes out of native memory into a new managed array. A
			// zero length gives an empty array.
			byte[] data = new byte[pair.Blob.Length];
			fixed (byte* target = data)
			{
				Win32Native.CopyMemory(target, pair.Blob.Data, data.Length);
			}
			return data;
		}

		internal unsafe static byte[] ReadDataA(CertBlobPair pair)
		{
			// Like ReadDataB, but the source is the blob nested in pair.Outer rather than
			// pair.Blob.
			byte[] data = new byte[pair.Outer.Blob.Length];
			fixed (byte* target = data)
			{
				Win32Native.CopyMemory(target, (byte*)(void*)pair.Outer.Blob.Data, data.Length);
			}
			return data;
		}

		internal static unsafe int GetKeySize(IntPtr certContext)
		{
			CertContext* context = (CertContext*)(void*)certContext;
			if (certContext != IntPtr.Zero && context->CertInfo != null)
			{
				return (int)context->CertInfo->ExtensionCount;
			}
			return 0;
		}

		internal static unsafe string GetAlgorithmOid(IntPtr algorithm)
		{
			PipeMessage* identifier = (PipeMessage*)(void*)algorithm;
			// Treats the pointer as an algorithm identifier and reads its ObjectId as a
			// null-terminated ANSI string.
			return new string((sbyte*)identifier->ObjectId);
		}

		internal unsafe static byte[] GetAlgorithmParameters(IntPtr algorithm)
		{
			PipeMessage* identifier = (PipeMessage*)(void*)algorithm;
			DataBlob parameters = identifier->Parameters;
			// The array is sized from the parameter blob's length and filled by one copy from its
			// data pointer.
			byte[] data = new byte[parameters.Length];
			fixed (byte* target = data)
			{
				Win32Native.CopyMemory(target, (byte*)(void*)parameters.Data, parameters.Length);
			}
			return data;
		}

		internal unsafe static string GetFriendlyName(IntPtr certContext)
		{
			string result = "";
			// size starts at the buffer capacity and is passed by reference, so the property call
			// sees how much room it has. A false return, for example when the certificate lacks
			// the property, gives "".
			int size = 1000;
			byte[] buffer = new byte[size];
			fixed (byte* bufferPointer = buffer)
			{
				if (!CryptApi.CertGetCertificateContextProperty((CertContext*)(void*)certContext, 2, (IntPtr)((void*)bufferPointer), ref size))
				{
					return "";
				}
				// Reads the returned property bytes through the FixedBuffer512 layout and takes
				// its ContainerName text.
				FixedBuffer512* keyInfo = (FixedBuffer512*)bufferPointer;
				result = new string(keyInfo->ContainerName);
			}
			return result;
		}

		internal unsafe static void DeleteCertificatesWithKeys(IntPtr store)
		{
			FixedBuffer512 keyInfo;
			CertContext* context = null;
			// Each pass searches from the start with no previous context, because the certificate
			// found last time has already been deleted. The loop ends when the store holds no
			// certificate.
			while ((context = CryptApi.CertFindCertificateInStore(store, 65537, 0, 0, IntPtr.Zero, null)) != null)
			{
				int size = 512;
				IntPtr provider = IntPtr.Zero;
				// When the certificate carries the property, its container name, provider name,
				// provider type and flags go to AcquireContext, with 16 ORed into the flags. The
				// certificate is deleted whether or not the property exists.
				if (CryptApi.CertGetCertificateContextProperty(context, 2, &keyInfo, ref size))
				{
					CertContextFactory.AcquireContext(ref provider, new string(keyInfo.ContainerName), new string(keyInfo.ProviderName), keyInfo.ProviderType, keyInfo.Flags | 16U);
				}
				CryptApi.CertDeleteCertificateFromStore(context);
			}
		}

		internal unsafe static IntPtr ImportPfxBytes(byte[] pfx, string password)
		{
			IntPtr result = IntPtr.Zero;
			// Pins the PFX bytes so the blob's data pointer stays valid during the import. The
			// blob must not be used after this block.
			fixed (byte* pfxPointer = pfx)
			{
				DataBlob blob;
				blob.Length = pfx.Length;
				blob.Data = (IntPtr)((void*)pfxPointer);
				result = CertificateUtilities.ImportPfxBlob(blob, password);
			}
			return result;
		}

		internal unsafe static IntPtr ImportPfxBlob(DataBlob pfx, string password)
		{
			uint flags = 1U;
			IntPtr store = CryptApi.PFXImportCertStore(&pfx, password, flags);
			if (store == IntPtr.Zero)
			{
				// If the first import fails, it is retried once. A null or non-empty password is
				// retried with flag 32 added, and an empty string "" is retried with a null
				// password instead.
				if (password == null || password.Length != 0)
				{
					store = CryptApi.PFXImportCertStore(&pfx, password, 32U | flags);
				}
				else
				{
					store = CryptApi.PFXImportCertStore(&pfx, null, flags);
				}
			}
			// If the retry also returns zero, the last error text goes into a
			// CertificateException; otherwise the caller owns the returned store handle.
			if (store == IntPtr.Zero)
			{
				string message = "Cannot open certificate store: " + NativeMethods.GetLastErrorMessage();
				throw new CertificateException(message);
			}
			return store;
		}

		internal unsafe static CredentialHandle AcquireCredentials(int protocols, bool isClient, bool bidirectional, bool useDefaultCredentials, int minimumCipherStrength, string algorithms, string package, IntPtr certContext, CredentialHandle credentials)
		{
			NativeContextInfo contextInfo = default(NativeContextInfo);
			contextInfo.Mappers = null;
			contextInfo.CredentialCount = 0U;
			contextInfo.MapperCount = 0U;
			contextInfo.SupportedAlgorithmCount = 0U;
			contextInfo.MaximumCipherStrength = 0;
			contextInfo.SessionLifespan = 0U;
			contextInfo.RootStore = null;
			contextInfo.Credentials = null;
			contextInfo.SupportedAlgorithms = null;
			contextInfo.CredentialFormat = 0U;
			contextInfo.Version = 4U;
			contextInfo.EnabledProtocols = protocols;
			ulong expiry;
			// Direction is 2 for a client. A server uses 3 when bidirectional is set and 1
			// otherwise. Only the client value later adds flag 8.
			int direction = 2;
			if (!isClient)
			{
				if (bidirectional)
				{
					direction = 3;
				}
				else
				{
					direction = 1;
				}
			}
			if (!useDefaultCredentials)
			{
				contextInfo.Flags = 16U;
			}
			else
			{
				contextInfo.Flags = 64U;
			}
			if (direction == 2)
			{
				contextInfo.Flags |= 8U;
			}
			contextInfo.MinimumCipherStrength = minimumCipherStrength;
			// The handle passed in is freed before a new one is acquired, and the method always
			// returns a new CredentialHandle.
			if (credentials != null)
			{
				SspiApi.FreeCredentialsHandle(credentials);
				credentials = null;
			}
			if (certContext != IntPtr.Zero)
			{
				CertContext* certificate = (CertContext*)(void*)certContext;
				// Forms a one-element certificate array from the address of the local pointer. The
				// address stays valid because the local lives until the method returns, which is
				// after the native call.
				CertContext** certificates = &certificate;
				if (*certificates != null)
				{
					contextInfo.CredentialCount = 1U;
					contextInfo.Credentials = certificates;
				}
			}
			string algorithmList = algorithms;
			// A list of "" or "*" leaves the algorithm list empty. Otherwise the text is split on
			// ';' and each part is parsed as hex with an optional "0x", so "0x1A;2B" gives 0x1A
			// and 0x2B. An empty part, such as one left by a trailing ';', makes uint.Parse throw
			// FormatException.
			if (algorithmList.Length > 0 && !algorithmList.Equals("*"))
			{
				string[] parts = algorithmList.Split(new char[]
				{
					';'
				});
				ArrayList algorithmIds = new ArrayList();
				foreach (string part in parts)
				{
					string hex = part.StartsWith("0x") ? part.Substring(2) : part;
					algorithmIds.Add(uint.Parse(hex, NumberStyles.HexNumber));
				}
				uint[] ids = (uint[])algorithmIds.ToArray(typeof(uint));
				contextInfo.SupportedAlgorithmCount = (uint)ids.Length;
				// stackalloc memory lasts until the method returns, so this list is still valid
				// when AcquireCredentialsHandle reads it below.
				uint* idsPointer = stackalloc uint[ids.Length];
				for (int i = 0; i < ids.Length; i++)
				{
					idsPointer[i] = ids[i];
				}
				contextInfo.SupportedAlgorithms = idsPointer;
			}
			credentials = new CredentialHandle();
			int status = SspiApi.AcquireCredentialsHandle(null, package, direction, null, (void*)(&contextInfo), 0U, 0U, credentials, (void*)(&expiry));
			// A nonzero status frees the half-made handle and throws with the message for that
			// status, so a failed call never returns a handle.
			if (status != 0)
			{
				if (credentials != null)
				{
					SspiApi.FreeCredentialsHandle(credentials);
					credentials = null;
				}
				string message = "Could not acquire security credentials: " + NativeMethods.GetErrorMessage(status);
				throw new CertificateException(message);
			}
			return credentials;
		}

		/// <summary>
		/// Looks up an OID by exact text match and returns a short name, so "1.3.14.3.2.26" gives
		/// "OIWSEC_sha1". Prefixes are not matched, so "1.3.14.3.2.26.9" is returned unchanged, as
		/// is any other unknown OID.
		/// </summary>
		internal static string MapOidToName(string oid)
		{
			switch (oid)
			{
				case "1.2.840.113549": return "RSA";
				case "1.2.840.113549.1": return "PKCS";
				case "1.2.840.113549.2": return "RSA_HASH";
				case "1.2.840.113549.3": return "RSA_ENCRYPT";
				case "1.2.840.113549.1.1": return "PKCS_1";
				case "1.2.840.113549.1.2": return "PKCS_2";
				case "1.2.840.113549.1.3": return "PKCS_3";
				case "1.2.840.113549.1.4": return "PKCS_4";
				case "1.2.840.113549.1.5": return "PKCS_5";
				case "1.2.840.113549.1.6": return "PKCS_6";
				case "1.2.840.113549.1.7": return "PKCS_7";
				case "1.2.840.113549.1.8": return "PKCS_8";
				case "1.2.840.113549.1.9": return "PKCS_9";
				case "1.2.840.113549.1.10": return "PKCS_10";
				case "1.2.840.113549.1.12": return "PKCS_12";
				case "1.2.840.113549.1.1.2": return "RSA_MD2";
				case "1.2.840.113549.1.1.3": return "RSA_MD4";
				case "1.2.840.113549.1.1.4": return "RSA_MD5";
				case "1.2.840.113549.1.1.1": return "RSA_RSA";
				case "1.2.840.113549.1.1.5": return "RSA_SHA1RSA";
				case "1.2.840.113549.1.3.1": return "RSA_DH";
				case "1.2.840.113549.1.7.1": return "RSA_data";
				case "1.2.840.113549.1.7.2": return "RSA_signedData";
				case "1.2.840.113549.1.7.3": return "RSA_envelopedData";
				case "1.2.840.113549.1.7.4": return "RSA_signEnvData";
				case "1.2.840.113549.1.7.5": return "RSA_digestedData";
				case "1.2.840.113549.1.7.6": return "RSA_encryptedData";
				case "1.2.840.113549.1.9.1": return "RSA_emailAddr";
				case "1.2.840.113549.1.9.2": return "RSA_unstructName";
				case "1.2.840.113549.1.9.3": return "RSA_contentType";
				case "1.2.840.113549.1.9.4": return "RSA_messageDigest";
				case "1.2.840.113549.1.9.5": return "RSA_signingTime";
				case "1.2.840.113549.1.9.6": return "RSA_counterSign";
				case "1.2.840.113549.1.9.7": return "RSA_challengePwd";
				case "1.2.840.113549.1.9.8": return "RSA_unstructAddr";
				case "1.2.840.113549.1.9.9": return "RSA_extCertAttrs";
				case "1.2.840.113549.1.9.15": return "RSA_SMIMECapabilities";
				case "1.2.840.113549.1.9.15.1": return "RSA_preferSignedData";
				case "1.2.840.113549.3.2": return "RSA_RC2CBC";
				case "1.2.840.113549.3.4": return "RSA_RC4";
				case "1.2.840.113549.3.7": return "RSA_DES_EDE3_CBC";
				case "1.2.840.113549.3.9": return "RSA_RC5_CBCPad";
				case "1.2.840.10046": return "ANSI_x942";
				case "1.2.840.10046.2.1": return "ANSI_x942_DH";
				case "1.2.840.10040": return "X957";
				case "1.2.840.10040.4.1": return "X957_DSA";
				case "1.2.840.10040.4.3": return "DATA_STRUCTURE";
				case "2.5": return "DS";
				case "2.5.8": return "DSALG";
				case "2.5.8.1": return "DSALG_CRPT";
				case "2.5.8.2": return "DSALG_HASH";
				case "2.5.8.3": return "DSALG_SIGN";
				case "2.5.8.1.1": return "DSALG_RSA";
				case "1.3.14": return "OIW";
				case "1.3.14.3.2": return "OIWSEC";
				case "1.3.14.3.2.2": return "OIWSEC_md4RSA";
				case "1.3.14.3.2.3": return "OIWSEC_md5RSA";
				case "1.3.14.3.2.4": return "OIWSEC_md4RSA2";
				case "1.3.14.3.2.6": return "OIWSEC_desECB";
				case "1.3.14.3.2.7": return "OIWSEC_desCBC";
				case "1.3.14.3.2.8": return "OIWSEC_desOFB";
				case "1.3.14.3.2.9": return "OIWSEC_desCFB";
				case "1.3.14.3.2.10": return "OIWSEC_desMAC";
				case "1.3.14.3.2.11": return "OIWSEC_rsaSign";
				case "1.3.14.3.2.12": return "OIWSEC_dsa";
				case "1.3.14.3.2.13": return "OIWSEC_shaDSA";
				case "1.3.14.3.2.14": return "OIWSEC_mdc2RSA";
				case "1.3.14.3.2.15": return "OIWSEC_shaRSA";
				case "1.3.14.3.2.16": return "OIWSEC_dhCommMod";
				case "1.3.14.3.2.17": return "OIWSEC_desEDE";
				case "1.3.14.3.2.18": return "OIWSEC_sha";
				case "1.3.14.3.2.19": return "OIWSEC_mdc2";
				case "1.3.14.3.2.20": return "OIWSEC_dsaComm";
				case "1.3.14.3.2.21": return "OIWSEC_dsaCommSHA";
				case "1.3.14.3.2.22": return "OIWSEC_rsaXchg";
				case "1.3.14.3.2.23": return "OIWSEC_keyHashSeal";
				case "1.3.14.3.2.24": return "OIWSEC_md2RSASign";
				case "1.3.14.3.2.25": return "OIWSEC_md5RSASign";
				case "1.3.14.3.2.26": return "OIWSEC_sha1";
				case "1.3.14.3.2.27": return "OIWSEC_dsaSHA1";
				case "1.3.14.3.2.28": return "OIWSEC_dsaCommSHA1";
				case "1.3.14.3.2.29": return "OIWSEC_sha1RSASign";
				case "1.3.14.7.2": return "OIWDIR";
				case "1.3.14.7.2.1": return "OIWDIR_CRPT";
				case "1.3.14.7.2.2": return "OIWDIR_HASH";
				case "1.3.14.7.2.3": return "OIWDIR_SIGN";
				case "1.3.14.7.2.2.1": return "OIWDIR_md2";
				case "1.3.14.7.2.3.1": return "OIWDIR_md2RSA";
				case "2.16.840.1.101.2.1": return "INFOSEC";
				case "2.16.840.1.101.2.1.1.1": return "INFOSEC_sdnsSignature";
				case "2.16.840.1.101.2.1.1.2": return "INFOSEC_mosaicSignature";
				case "2.16.840.1.101.2.1.1.3": return "INFOSEC_sdnsConfidentiality";
				case "2.16.840.1.101.2.1.1.4": return "INFOSEC_mosaicConfidentiality";
				case "2.16.840.1.101.2.1.1.5": return "INFOSEC_sdnsIntegrity";
				case "2.16.840.1.101.2.1.1.6": return "INFOSEC_mosaicIntegrity";
				case "2.16.840.1.101.2.1.1.7": return "INFOSEC_sdnsTokenProtection";
				case "2.16.840.1.101.2.1.1.8": return "INFOSEC_mosaicTokenProtection";
				case "2.16.840.1.101.2.1.1.9": return "INFOSEC_sdnsKeyManagement";
				case "2.16.840.1.101.2.1.1.10": return "INFOSEC_mosaicKeyManagement";
				case "2.16.840.1.101.2.1.1.11": return "INFOSEC_sdnsKMandSig";
				case "2.16.840.1.101.2.1.1.12": return "INFOSEC_mosaicKMandSig";
				case "2.16.840.1.101.2.1.1.13": return "INFOSEC_SuiteASignature";
				case "2.16.840.1.101.2.1.1.14": return "INFOSEC_SuiteAConfidentiality";
				case "2.16.840.1.101.2.1.1.15": return "INFOSEC_SuiteAIntegrity";
				case "2.16.840.1.101.2.1.1.16": return "INFOSEC_SuiteATokenProtection";
				case "2.16.840.1.101.2.1.1.17": return "INFOSEC_SuiteAKeyManagement";
				case "2.16.840.1.101.2.1.1.18": return "INFOSEC_SuiteAKMandSig";
				case "2.16.840.1.101.2.1.1.19": return "INFOSEC_mosaicUpdatedSig";
				case "2.16.840.1.101.2.1.1.20": return "INFOSEC_mosaicKMandUpdSig";
				case "2.16.840.1.101.2.1.1.21": return "INFOSEC_mosaicUpdatedInteg";
				default: return oid;
			}
		}

		/// <summary>
		/// Same six-placeholder pattern as the literal passed in GetValidFrom and GetValidTo.
		/// </summary>
		internal const string DateFormat = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";
	}
}

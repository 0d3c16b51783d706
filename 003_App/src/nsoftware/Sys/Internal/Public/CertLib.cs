/*
 * Exposes certificate and credential operations as static methods, and each one passes its
 * arguments unchanged to a static method of CertificateReader and returns that method's result.
 * Certificates, stores and extensions are passed as raw IntPtr handles. The class keeps no state
 * of its own, so it adds no checks and imposes no order on calls. Several target names differ from
 * the wrapper names, so the CertificateReader method called on each line is the one that does the
 * work.
 */
namespace nsoftware.Sys.Internal.Public {
	using System;
	using System.Collections;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Net.Sockets;
	using App.Text;

	using WinSSL = nsoftware.Sys.Internal.Public.WinSSL;
	using CAPIBlob = nsoftware.Sys.Internal.Public.CAPIBlob;

#pragma warning disable 162, 219, 693			// unreachable avoid, implicit bool avoid
	/// <summary>
	/// Setting EditorBrowsable to Never keeps this internal class out of IntelliSense member lists.
	/// It has no effect at run time.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class CertLib {

		/// <summary>
		/// The incoming credentials handle and the returned SecHandle both pass straight through,
		/// so CertificateReader.AcquireCredentials alone decides whether an existing handle is
		/// reused.
		/// </summary>
		public static SecHandle AcquireCredentials(int enabledProtocols, bool clientMode, bool authenticateClients, bool useDefaultCredentials, int cipherStrength, string enabledCipherSuites, string provider, IntPtr certificate, SecHandle credentials) {			return CertificateReader.AcquireCredentials(enabledProtocols, clientMode, authenticateClients, useDefaultCredentials, cipherStrength, enabledCipherSuites, provider, certificate, credentials);
		}

		public static void AddCertificateToStore(IntPtr hCertStore, IntPtr cert, int flags) {			CertificateReader.ValidateExtension(hCertStore, cert, flags);
		}

		public static void AddEncodedCertToStore(IntPtr hCertStore, byte[] certBuff, int flags, ref IntPtr cert) {			CertificateReader.AddEncodedCertToStore(hCertStore, certBuff, flags, ref cert);
		}

		public static void DeleteCertificatesFromStore(IntPtr hCertStore) {			CertificateReader.OpenCryptoContext(hCertStore);
		}

		public static IntPtr FindCert(IntPtr hCertStore, string subject, byte[] encoded) {			return CertificateReader.FindCert(hCertStore, subject, encoded);
		}

		public static IntPtr FindCertIssuer(IntPtr hCertStore, string issuer, string serialNumber) {			return CertificateReader.FindCertIssuer(hCertStore, issuer, serialNumber);
		}

		public static ArrayList GetChainSubjects(IntPtr storeCertificate) {			return CertificateReader.GetChainSubjects(storeCertificate);
		}

		public static byte[] GetDEREncoded(IntPtr cert) {			return CertificateReader.GetDEREncoded(cert);
		}

		/// <summary>
		/// The effective date is the start of the certificate's validity, read through
		/// GetValidFrom. GetExpirationDate below is its counterpart and reads through GetValidTo.
		/// </summary>
		public static string GetEffectiveDate(IntPtr cert) {			return CertificateReader.GetValidFrom(cert);
		}

		public static string GetExpirationDate(IntPtr cert) {			return CertificateReader.GetValidTo(cert);
		}

		public static int GetExtensionCount(IntPtr cert) {			return CertificateReader.GetExtensionCount(cert);
		}

		public static string GetExtensionOid(IntPtr extension) {			return CertificateReader.GetExtensionOid(extension);
		}

		public static byte[] GetExtensionValue(IntPtr extension) {			return CertificateReader.GetExtensionValue(extension);
		}

		public static string GetIssuer(IntPtr cert) {			return CertificateReader.GetIssuer(cert);
		}

		public static IntPtr GetNextExtension(IntPtr cert, IntPtr extension) {			return CertificateReader.GetExtensionPointer(cert, extension);
		}

		/// <summary>
		/// Takes the CERT_PUBLIC_KEY_INFO struct that GetSubjectPublicKeyInfo returns. A caller
		/// first reads that struct from a certificate handle, then extracts its parameter bytes
		/// here or its key bytes with GetPublicKeyBlob.
		/// </summary>
		public static byte[] GetParamBuff(CERT_PUBLIC_KEY_INFO spki) {			return CertificateReader.GetParamBuff(spki);
		}

		public static string GetPrivateKeyContainer(IntPtr storeCertificate) {			return CertificateReader.GetPrivateKeyContainer(storeCertificate);
		}

		public static int GetPublicKeyLength(IntPtr cert) {			return CertificateReader.GetPublicKeyLength(cert);
		}

		public static string GetPublicKeyAlgorithm(IntPtr cert) {			return CertificateReader.GetPublicKeyAlgorithm(cert);
		}

		public static byte[] GetPublicKeyBlob(CERT_PUBLIC_KEY_INFO spki) {			return CertificateReader.GetPublicKeyBlob(spki);
		}

		public static string GetSignatureAlgorithm(IntPtr cert) {			return CertificateReader.GetSignatureAlgorithm(cert);
		}

		public static string GetSerialNumber(IntPtr cert) {			return CertificateReader.GetSerialNumber(cert);
		}

		public static string GetSubject(IntPtr cert) {			return CertificateReader.GetSubject(cert);
		}

		public static CERT_PUBLIC_KEY_INFO GetSubjectPublicKeyInfo(IntPtr cert) {			return CertificateReader.GetSubjectPublicKeyInfo(cert);
		}

		public static string GetVersion(IntPtr cert) {			return CertificateReader.GetVersion(cert);
		}

		public static IntPtr OpenPFXStore(byte[] pfxStore, string password) {			return CertificateReader.OpenPFXStore(pfxStore, password);
		}

		/// <summary>
		/// Overload of the byte-array version above. It accepts PFX data already wrapped in a
		/// CRYPT_BLOB and passes it, with the password, to CertificateReader.FindCertificateHandle.
		/// </summary>
		public static IntPtr OpenPFXStore(CRYPT_BLOB pfxBlob, string password) {			return CertificateReader.FindCertificateHandle(pfxBlob, password);
		}

		public static string TransAlg(string lpszAlgOid) {			return CertificateReader.TranslateOidName(lpszAlgOid);
		}
	}
#pragma warning restore 162, 219, 693
}

using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using nsoftware.Sys.Public;
using App.Text;

namespace nsoftware.Sys.Internal.Public {
/// <summary>
/// Each instance owns one SecureClient, made in the constructor. The class does not declare
/// IDisposable, so Dispose must be called directly; a using statement will not accept it.
/// </summary>
public class Kerberos {
	private SecureClient kerberos = null;

	// Constructors.
	public Kerberos() {
		kerberos = new SecureClient();
	}

	public void Dispose() {
		kerberos.Dispose();
	}

	// Sets whether credentials are cached on login, which will reduce the time needed to get a ticket-granting ticket.
	public static void SetCacheCredentials(bool val) {
		// The setting is held by SecureClient rather than by an instance, so it affects every
		// Kerberos object at once.
		SecureClient.SetCacheEnabled(val);
	}

	// Returns whether the kerberos instance is caching credentials.
	public static bool GetCacheCredentials() {
		bool retVal = SecureClient.IsCacheEnabled();
		return retVal;


	}

	// Releases cached credentials.
	public static void ReleaseCachedCredentials() {
		// Static, so this clears the cache shared by every Kerberos object, not just one.
		SecureClient.ClearCache();
	}

	// Returns the lifetime of a credential before needing to retrieve it again.
	public static int GetCredentialExpiration() {
		int retVal = SecureClient.GetCacheLifetime();
		return retVal;


	}

	// Sets the lifetime of a credential before needing to retrieve it again.
	public static void SetCredentialExpiration(int secs) {
		SecureClient.SetCacheLifetime(secs);
	}

	// Returns true if the supplied username and password represent a kerberos realm.
	// (i.e. it contains '@realm')
	public bool IsKerberos() {
		// The result only reflects whether the client supports its security package; no user name
		// is checked here for a realm.
		bool retVal = kerberos.IsPackageSupported();
		return retVal;


	}

	// Sets the kerberos protocol version to use, either 'kerberos', 'kerberos4', or 'kerberos5'
	public void SetProtocol(string protocol) {
		kerberos.SetSecurityPackage(protocol);
	}

	// Sets known user credentials to allow for ease of authentication.
	public void SetCredentials(string user, string domain, string password) {
		kerberos.SetCredentials(user, domain, password);
	}

	// Sets windows credentials to use in authentication.
	public void AcquireCredentials(string principal, bool serverSide) {
		kerberos.Connect(principal, serverSide);
	}

	// Returns the username for the kerberos principal
	public string GetUserName() {
		string retVal = kerberos.GetUserName();
		return retVal;


	}

	// Returns a handle to the token that holds authentication informationof the principal.
	// This should not typically be used externally as the data contained
	// in this handle could be changed by calling the authenticate function
	// with a new target.  To be used safely, the data should be copied
	// immediately after the builtin authentication call.
	public IntPtr GetTokenHandle() {
		IntPtr retVal = kerberos.GetContextToken();
		return retVal;


	}

	// Closes a handle to the token.
	// NOTE: Do not contextually close this handle which is retrieved through
	//       GetTokenHandle.  This is only intended to close a copied handle.
	public void CloseTokenHandle(IntPtr handle) {
		kerberos.CloseToken(handle);
	}

	// Attempts to authenticate the calling user to the target principal.
	public bool Authenticate(string principal, bool withDelegation, bool serverSide, byte[] inputData, out byte[] outData) {
		// Because outData is an out parameter, it is always assigned when this returns normally,
		// even on false.
		bool retVal = kerberos.TryNegotiate(principal, withDelegation, serverSide, inputData, out outData);
		return retVal;


	}

	public byte[] Sign(byte[] toSign) {
		byte[] retVal = kerberos.WrapMessage(toSign);
		return retVal;


	}

	public void VerifySignature(byte[] toSign, byte[] signature) {
		// Nothing is returned, so a caller sees a mismatch only if VerifyMessage throws.
		kerberos.VerifyMessage(toSign, signature);
	}

	// Returns the default realm for a specified target host.
	public string GetDefaultRealm(string targetHost) {
		string retVal = kerberos.GetDomainController(targetHost);
		return retVal;


	}
}
internal sealed class NSSystemException : Exception {
	public NSSystemException(string message): this(null, message) {
	}

	/// <summary>
	/// Parameter order is the reverse of Exception's: inner exception first, then message.
	/// </summary>
	public NSSystemException(Exception e, string message): base(message, e) {
	}

	public string GetMessage() {
		string retVal = HelperElement.ExceptionMessage(this, 45, 24);
		return retVal;


	}
}
}

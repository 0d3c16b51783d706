/*
 * Manages handles for a client authentication context. SspiHelper2 supplies static helpers that
 * free or reset a credentials/context handle pair and that start or continue a token exchange.
 * SecureClient keeps one such pair per instance. Connect either borrows credentials from a shared
 * ContextCache, keyed by user, domain and target, or acquires new ones, and TryNegotiate then
 * drives the token exchange. ContextEntry reference counts track which clients still borrow cached
 * credentials, so Dispose drops a reference instead of freeing shared credentials, and ClearCache
 * removes and frees the entries that ReleaseEntries selects.
 */
#pragma warning disable
namespace App.Text
{
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal partial class SspiHelper2 : nsoftware.Sys.Internal.Public.SecurityBase
	{
		/// <summary>
		/// Frees whichever handles exist and then puts fresh empty SecHandle objects in both refs.
		/// Because the refs end up non-null, a later RequestToken call with these refs skips its
		/// AcquireCredentials step.
		/// </summary>
		internal static void ResetHandles(ref nsoftware.Sys.Internal.Public.SecHandle credentials, ref nsoftware.Sys.Internal.Public.SecHandle context)
		{
			if (context != null)
			{
				nsoftware.Sys.Internal.Public.SecurityBase.DeleteSecurityContext(context);
			}
			context = new nsoftware.Sys.Internal.Public.SecHandle();
			if (credentials != null)
			{
				nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(credentials);
			}
			credentials = new nsoftware.Sys.Internal.Public.SecHandle();
		}

		/// <summary>
		/// Frees whichever handles exist and nulls the refs, unlike ResetHandles. Callers such as
		/// RequestToken and Connect treat a null handle as missing and acquire new credentials on
		/// the next use.
		/// </summary>
		internal static void ReleaseHandles(ref nsoftware.Sys.Internal.Public.SecHandle credentials, ref nsoftware.Sys.Internal.Public.SecHandle context)
		{
			if (context != null)
			{
				nsoftware.Sys.Internal.Public.SecurityBase.DeleteSecurityContext(context);
				context = null;
			}
			if (credentials != null)
			{
				nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(credentials);
				credentials = null;
			}
		}

		/// <summary>
		/// Acquires credentials only when either handle is null, and passes the target name to that
		/// step only when useTarget is set. It then branches on input length: an empty input array
		/// starts a new exchange through InitializeToken, and any bytes are treated as the peer's
		/// reply and go to ContinueToken. A null input throws at the Length check.
		/// </summary>
		internal static byte[] RequestToken(string package, string target, string user, string domain, string password, byte[] input, bool useTarget, ref nsoftware.Sys.Internal.Public.SecHandle credentials, ref nsoftware.Sys.Internal.Public.SecHandle context)
		{
			if (credentials == null || context == null)
			{
				string targetName = (useTarget ? target : null);
				SspiHelper2.AcquireCredentials(targetName, package, user, domain, password, false, ref credentials, ref context);
			}
			if (input.Length == 0)
			{
				return SspiHelper2.InitializeToken(target, ref credentials, ref context);
			}
			return SspiHelper2.ContinueToken(target, input, useTarget, ref credentials, ref context);
		}
	}
	internal sealed partial class SecureClient : SspiHelper2
	{
		[System.Runtime.InteropServices.DllImport("Netapi32.dll", EntryPoint = "DsGetDcName", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		private static extern uint DsGetDcName(string computerName, string domainName, nint domainGuid, string siteName, uint flags, out nint domainControllerInfo);

		[System.Runtime.InteropServices.DllImport("Netapi32.dll", EntryPoint = "NetApiBufferFree", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		private static extern int NetApiBufferFree(nint buffer);

		/// <summary>
		/// Holds credentials that are either acquired by this instance or borrowed from cacheEntry.
		/// Dispose frees them only in the first case.
		/// </summary>
		private nsoftware.Sys.Internal.Public.SecHandle credentialsHandle = null;

		private nsoftware.Sys.Internal.Public.SecHandle contextHandle = null;

		private string targetName = null;

		private string userName = null;

		private string password = null;

		private string domain = null;

		/// <summary>
		/// Set only when Connect finds a matching cache entry. While it is set, this instance holds
		/// one reference on the entry and does not own credentialsHandle.
		/// </summary>
		private ContextEntry cacheEntry = null;

		/// <summary>
		/// Starts with the same decoded string that IsPackageSupported compares against, until
		/// SetSecurityPackage replaces it.
		/// </summary>
		private string securityPackage = StringDecryptor.DecryptString(1421193890);

		/// <summary>
		/// The static cache fields are shared by all SecureClient instances in the process.
		/// </summary>
		private static bool cacheEnabled = false;

		private static ContextCache contextCache = new ContextCache();

		private static int cacheLifetime = 3600;

		public bool IsPackageSupported()
		{
			// Compares the current package with the decoded default package name. GetUserName uses
			// the result to pick between the native-name and plain-name queries.
			return CertificateHelper.MatchesName(securityPackage, StringDecryptor.DecryptString(1421193890), 611, 594);
		}

		public void SetSecurityPackage(string package)
		{
			securityPackage = package;
		}

		public static void SetCacheEnabled(bool enabled)
		{
			cacheEnabled = enabled;
		}

		public static bool IsCacheEnabled()
		{
			return cacheEnabled;
		}

		public static void ClearCache()
		{
			contextCache.ReleaseEntries();
		}

		public static int GetCacheLifetime()
		{
			return cacheLifetime;
		}

		public static void SetCacheLifetime(int lifetime)
		{
			cacheLifetime = lifetime;
		}

		public SecureClient()
		{
		}

		/// <summary>
		/// For a cached entry, only the per-instance context is deleted and the shared credentials
		/// are left for ContextCache.ReleaseEntries to free. Freeing them here would break other
		/// clients still holding the entry.
		/// </summary>
		public override void Dispose()
		{
			if (cacheEntry != null)
			{
				if (contextHandle != null)
				{
					nsoftware.Sys.Internal.Public.SecurityBase.DeleteSecurityContext(contextHandle);
					contextHandle = null;
				}
				cacheEntry.Release();
				cacheEntry = null;
				credentialsHandle = null;
			}
			else
			{
				SspiHelper2.ReleaseHandles(ref credentialsHandle, ref contextHandle);
			}
		}

		public void SetCredentials(string user, string domainName, string pass)
		{
			userName = user;
			password = pass;
			domain = domainName;
		}

		/// <summary>
		/// The cache is consulted only when no credentials exist yet and caching is on. A hit adds
		/// a reference, borrows the entry's credentials, gives this instance an empty context
		/// handle and returns without acquiring.
		/// </summary>
		public void Connect(string target, bool credentialOption)
		{
			targetName = target;
			if (credentialsHandle == null && cacheEnabled)
			{
				cacheEntry = contextCache.FindEntry(userName, domain, targetName);
				if (cacheEntry != null)
				{
					cacheEntry.AddRef();
					credentialsHandle = cacheEntry.GetCredentials();
					contextHandle = new nsoftware.Sys.Internal.Public.SecHandle();
					return;
				}
			}
			// Reached on a cache miss, with caching off, or when credentials exist but the context
			// is missing.
			if (credentialsHandle == null || contextHandle == null)
			{
				SspiHelper2.AcquireCredentials(target, securityPackage, userName, domain, password, credentialOption, ref credentialsHandle, ref contextHandle);
			}
		}

		public string GetUserName()
		{
			// A client that has not connected has no context, so a fixed decoded string is
			// returned instead of querying.
			if (contextHandle == null)
			{
				return StringDecryptor.DecodeString(1698793354);
			}
			if (this.IsPackageSupported())
			{
				return this.GetNativeClientName();
			}
			return this.GetContextUserName();
		}

		public nint GetContextToken()
		{
			if (contextHandle == null)
			{
				return System.IntPtr.Zero;
			}
			System.IntPtr token = System.IntPtr.Zero;
			// A nonzero status throws a SystemException carrying the status and the last error
			// message. On success, the caller owns the returned token and should pass it to
			// CloseToken.
			int status = nsoftware.Sys.Internal.Public.SecurityBase.QuerySecurityContextToken(contextHandle, out token);
			if (status != 0)
			{
				throw new System.SystemException(MessageFormatter.Format(StringDecryptor.GetText(1768585019), status, NativeQos.GetLastErrorMessage(), 450, 479));
			}
			return token;
		}

		public void CloseToken(nint token)
		{
			if (token != System.IntPtr.Zero)
			{
				nsoftware.Sys.Internal.Public.SecurityBase.CloseHandle(token);
			}
		}

		public bool TryNegotiate(string target, bool requestOption, bool credentialOption, byte[] input, out byte[] output)
		{
			output = null;
			// Connects lazily when either handle is missing. ProcessToken receives the handle
			// fields by ref, so it can replace them during the exchange.
			if (credentialsHandle == null || contextHandle == null)
			{
				this.Connect(target, credentialOption);
			}
			return this.ProcessToken(securityPackage, target, requestOption, input, credentialOption, ref credentialsHandle, ref contextHandle, out output);
		}

		public byte[] WrapMessage(byte[] data)
		{
			return this.WrapData(data, 0u);
		}

		public void VerifyMessage(byte[] data, byte[] signature)
		{
			this.VerifyData(data, 0u, signature);
		}

		public string GetDomainController(string computerName)
		{
			uint status = default(uint);
			System.IntPtr info = System.IntPtr.Zero;
			try
			{
				// Asks for a domain controller from the given computer's point of view first. If
				// that fails, it retries with a null computer name, which means the local
				// computer, and throws only when both attempts fail.
				status = SecureClient.DsGetDcName(computerName, null, System.IntPtr.Zero, null, 1073741824u, out info);
				if (status != 0)
				{
					status = SecureClient.DsGetDcName(null, null, System.IntPtr.Zero, null, 1073741824u, out info);
				}
				if (status != 0)
				{
					throw new System.SystemException(MessageFormatter.Format(StringDecryptor.GetText(1768584964), status, NativeQos.FormatErrorMessage((int)status), 513, 540));
				}
				// The structure is copied out before the finally block frees the native buffer, so
				// the returned name does not depend on that buffer.
				DomainControllerInfo dcInfo = (DomainControllerInfo)HashtableAccessor.PtrToStructure(info, typeof(DomainControllerInfo), 578, 540);
				return dcInfo.DomainControllerName;
			}
			finally
			{
				if (info != System.IntPtr.Zero)
				{
					SecureClient.NetApiBufferFree(info);
				}
			}
		}

		private unsafe string GetNativeClientName()
		{
			NativeNames names = default(NativeNames);
			// The query can fill both name pointers. The finally block frees every non-null
			// buffer, including the server name that is never read.
			int status = this.QueryNativeNames(contextHandle, 13u, ref names);
			if (status != 0)
			{
				throw new System.SystemException(MessageFormatter.Format(StringDecryptor.GetText(1768584965), status, NativeQos.FormatErrorMessage(status), 798, 771));
			}
			try
			{
				if (names.ClientName != System.IntPtr.Zero)
				{
					// The string is copied before the finally block frees the buffer. A null
					// client name falls through to the decoded fallback string.
					return ChunkWriter.ReadAnsiString(names.ClientName, 688, 751);
				}
			}
			finally
			{
				if (names.ClientName != System.IntPtr.Zero)
				{
					nsoftware.Sys.Internal.Public.SecurityBase.FreeContextBuffer(AsyncResult.GetPointer(ref names.ClientName, 251, 175));
				}
				if (names.ServerName != System.IntPtr.Zero)
				{
					nsoftware.Sys.Internal.Public.SecurityBase.FreeContextBuffer(((System.IntPtr)names.ServerName).ToPointer());
				}
			}
			return StringDecryptor.GetText(1768584998);
		}

		private unsafe string GetContextUserName()
		{
			ContextNames names = default(ContextNames);
			// Queries a different attribute from GetNativeClientName. It throws on a nonzero
			// status, copies the user name, frees the buffer in finally, and returns a decoded
			// fallback when the pointer is null.
			int status = this.QueryNames(contextHandle, 1u, ref names);
			if (status != 0)
			{
				throw new System.SystemException(MessageFormatter.Format(StringDecryptor.GetText(1768584965), status, NativeQos.FormatErrorMessage(status), 1003, 1014));
			}
			try
			{
				if (names.UserName != System.IntPtr.Zero)
				{
					return ChunkWriter.ReadAnsiString(names.UserName, 754, 685);
				}
			}
			finally
			{
				if (names.UserName != System.IntPtr.Zero)
				{
					nsoftware.Sys.Internal.Public.SecurityBase.FreeContextBuffer(AsyncResult.GetPointer(ref names.UserName, 925, 969));
				}
			}
			return StringDecryptor.Decode(1153487716);
		}
	}
	internal sealed class ContextCache
	{
		/// <summary>
		/// Holds ContextEntry objects and is guarded by locking this cache instance in both
		/// FindEntry and ReleaseEntries.
		/// </summary>
		private System.Collections.ArrayList entries = new System.Collections.ArrayList();

		public ContextEntry FindEntry(string user, string domain, string target)
		{
			ContextEntry entry = default(ContextEntry);
			ContextEntry result;
			System.IDisposable disposable;
			object obj;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(obj = this, 774, 833);
			try
			{
				// Keys are built the same way the entries' own keys are, so identical user, domain
				// and target values match the same entry.
				string cacheKey = ContextEntry.BuildKey(user, domain, target);
				System.Collections.IEnumerator enumerator = HashFactory.GetEnumerator(entries, 223, 247);
				try
				{
					while (enumerator.MoveNext())
					{
						entry = (ContextEntry)enumerator.Current;
						// Returns the first entry whose key matches and whose IsExpired call
						// reports true, and returns null when no entry passes both tests.
						if (CertificateHelper.MatchesName(cacheKey, entry.GetKey(), 769, 816) && entry.IsExpired())
						{
							result = entry;
							return result;
						}
					}
				}
				finally
				{
					object obj2 = enumerator as System.IDisposable;
					if (obj2 != null)
					{
						disposable = (System.IDisposable)obj2;
						disposable.Dispose();
					}
				}
				return null;
			}
			finally
			{
				BufferFinalizer.ExitMonitor(obj, 437, 387);
			}
		}

		public void ReleaseEntries()
		{
			int index = default(int);
			ContextEntry entry = default(ContextEntry);
			object obj;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(obj = this, 908, 971);
			try
			{
				// Iterates from the end so that RemoveAt never shifts an index that has not been
				// visited yet.
				for (index = ListSize.GetCount(entries, 406, 399) - 1; index >= 0; index--)
				{
					entry = (ContextEntry)HelperElement.GetItem(entries, index, 966, 896);
					// An entry is kept only when IsExpired reports true and IsInUse reports true.
					// Every other entry is removed from the list and has its credentials freed.
					if (!entry.IsExpired() || !entry.IsInUse())
					{
						ListRemover.RemoveAt(entries, index, 390, 398);
						entry.FreeCredentials();
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(obj);
			}
		}

		internal static System.Security.Cryptography.AsnEncodedData GetEncodedKeyValue(System.Security.Cryptography.X509Certificates.PublicKey publicKey, int seed, int check)
		{
			return publicKey.EncodedKeyValue;
		}
	}
	internal sealed class ContextEntry
	{
		private string key;

		private nsoftware.Sys.Internal.Public.SecHandle credentials;

		/// <summary>
		/// Incremented by AddRef when Connect borrows the entry and decremented by Release in
		/// SecureClient.Dispose. A count above zero makes IsInUse true.
		/// </summary>
		private int referenceCount;

		/// <summary>
		/// Cleared by FreeCredentials, after which IsExpired always reports false.
		/// </summary>
		private bool isValid;

		private System.DateTime expiryTime;

		/// <summary>
		/// Guards referenceCount, isValid and credentials in every method that reads or changes
		/// them.
		/// </summary>
		private object lockObject;

		public string GetKey()
		{
			return key;
		}

		public nsoftware.Sys.Internal.Public.SecHandle GetCredentials()
		{
			return credentials;
		}

		public int AddRef()
		{
			int result;
			object obj;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(obj = lockObject, 774, 833);
			try
			{
				result = ++referenceCount;
			}
			finally
			{
				BufferFinalizer.ExitMonitor(obj, 908, 954);
			}
			return result;
		}

		public void Release()
		{
			object obj;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(obj = lockObject, 337, 278);
			try
			{
				referenceCount--;
			}
			finally
			{
				BufferFinalizer.ExitMonitor(obj, 859, 877);
			}
		}

		public bool IsInUse()
		{
			bool result;
			object obj;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(obj = lockObject, 204, 139);
			try
			{
				result = referenceCount > 0;
			}
			finally
			{
				BufferFinalizer.ExitMonitor(obj, 406, 416);
			}
			return result;
		}

		public bool IsExpired()
		{
			bool result = default(bool);
			object obj;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(obj = lockObject, 241, 182);
			try
			{
				if (!isValid)
				{
					result = false;
				}
				else
				{
					// For a valid entry, the result is whatever AsyncResultQueue.IsAfter reports
					// for expiryTime compared with the current time.
					result = AsyncResultQueue.IsAfter(expiryTime, CompositeElement.CurrentTime(324, 364), 464, 404);
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(obj);
			}
			return result;
		}

		public static string BuildKey(string user, string domain, string target)
		{
			// Combines user, domain and target through a decoded format string. Two clients that
			// pass the same three values get equal keys and share one entry.
			return ReflectionCryptoFactory.FormatMessage(StringDecryptor.DecodeString4(748154533), user, domain, target, 64, 49);
		}

		public void FreeCredentials()
		{
			object obj;
			nsoftware.Sys.Internal.Public.CAPIBlob.PulseMonitor(obj = lockObject, 390, 449);
			try
			{
				// The body runs at most once, because it nulls credentials. A second call finds
				// null and leaves isValid unchanged.
				while (credentials != null)
				{
					nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(credentials);
					credentials = null;
					isValid = false;
				}
			}
			finally
			{
				BufferFinalizer.ExitMonitor(obj, 808, 798);
			}
		}

		/// <summary>
		/// Removes entryKey from the table. The seed and check arguments do not affect the result.
		/// </summary>
		internal static void RemoveFromTable(System.Collections.Hashtable table, object entryKey, int seed, int check)
		{
			table.Remove(entryKey);
		}
	}
}

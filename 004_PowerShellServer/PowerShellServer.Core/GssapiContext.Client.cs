namespace PowerShellServer.core
{
	/// <summary>
	/// The client half of GssapiContext that SshClient's gssapi-with-mic login and its Kerberos
	/// options use: the process-wide credential-cache options, and the client context calls,
	/// which are refused like the server half until the SSPI client is built.
	/// </summary>
	internal partial class GssapiContext
	{
		private static bool cacheCredentials = false;

		private static int cacheExpiration = 0;

		/// <summary>KerberosCacheCredentials.</summary>
		internal static bool c()
		{
			return cacheCredentials;
		}

		internal static void a(bool value)
		{
			cacheCredentials = value;
		}

		/// <summary>KerberosCacheExpiration (seconds).</summary>
		internal static int a()
		{
			return cacheExpiration;
		}

		internal static void a(int value)
		{
			cacheExpiration = value;
		}

		/// <summary>KerberosReleaseCachedCredentials: nothing is cached while the SSPI client is not built.</summary>
		internal static void b()
		{
		}

		/// <summary>The default Kerberos realm.</summary>
		internal string a(string user)
		{
			throw Unavailable();
		}

		internal void a(string user, string domain, string password)
		{
			throw Unavailable();
		}

		internal void a(string servicePrincipalName, bool server)
		{
			throw Unavailable();
		}

		internal byte[] a(byte[] message)
		{
			throw Unavailable();
		}

		internal void g()
		{
		}
	}
}

namespace PowerShellServer.core
{
	/// <summary>
	/// The client half of GssapiContext that SshClient's gssapi-with-mic login and its Kerberos
	/// options use, run through the SSPI client AuthenticationClient: the process-wide credential
	/// cache options, the default realm, the credentials, the client context and the MIC.
	/// </summary>
	internal partial class GssapiContext
	{
		/// <summary>KerberosCacheCredentials.</summary>
		internal static bool c()
		{
			return AuthenticationClient.IsCacheEnabled();
		}

		internal static void a(bool value)
		{
			AuthenticationClient.SetCacheEnabled(value);
		}

		/// <summary>KerberosCacheExpiration (seconds).</summary>
		internal static int a()
		{
			return AuthenticationClient.GetTicketLifetime();
		}

		internal static void a(int value)
		{
			AuthenticationClient.SetTicketLifetime(value);
		}

		/// <summary>KerberosReleaseCachedCredentials.</summary>
		internal static void b()
		{
			AuthenticationClient.PurgeExpiredSessions();
		}

		/// <summary>The default Kerberos realm.</summary>
		internal string a(string domain)
		{
			return client.GetDomainControllerName(domain);
		}

		internal void a(string user, string domain, string password)
		{
			client.SetCredentials(domain, user, password);
		}

		internal void a(string servicePrincipalName, bool useCurrentUser)
		{
			client.InitializeContext(servicePrincipalName, useCurrentUser);
		}

		internal byte[] a(byte[] message)
		{
			return client.SignMessage(message);
		}

		internal void g()
		{
			client.Dispose();
		}
	}
}

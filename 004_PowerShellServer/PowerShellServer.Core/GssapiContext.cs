using System;

namespace PowerShellServer.core
{
	/// <summary>
	/// GSSAPI (Kerberos/NTLM) server context of the gssapi-with-mic login. Its counterpart is
	/// 004 AuthenticationClient (Windows SSPI: SetPackageName, IsKerberos, NegotiateTokens,
	/// VerifySignature, GetAuthenticatedUser, GetSecurityToken, ReleaseToken), which is not built
	/// yet (it waits for the SSPI types); until it is, every call refuses the method.
	/// </summary>
	internal partial class GssapiContext
	{
		private static ServerException Unavailable()
		{
			return new ServerException(1300, "GSSAPI authentication is not available: the SSPI client (AuthenticationClient) is not built.");
		}

		internal void b(string mechanism)
		{
			throw Unavailable();
		}

		internal bool f()
		{
			throw Unavailable();
		}

		internal bool a(string spn, bool initial, bool useCurrentUser, byte[] input, out byte[] output)
		{
			throw Unavailable();
		}

		internal void a(byte[] message, byte[] signature)
		{
			throw Unavailable();
		}

		internal string d()
		{
			throw Unavailable();
		}

		internal IntPtr e()
		{
			throw Unavailable();
		}

		internal void a(IntPtr token)
		{
			throw Unavailable();
		}
	}
}

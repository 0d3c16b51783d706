using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The NTLM/Negotiate authentication of a TlsConnection at an HTTP proxy: 004's AuthenticationClient (SSPI, Windows
	/// only), one token per challenge.
	/// </summary>
	internal class CipherContext : AuthenticationClient
	{
		private bool initial;

		/// <summary>ntlmV2: SSPI chooses the NTLM version itself.</summary>
		internal CipherContext(bool initial, bool ntlmV2)
		{
			this.initial = initial;
		}

		/// <summary>The token that answers the proxy's challenge (none on the first step), for the scheme and credentials
		/// given; with no user, those of the logged-on user.</summary>
		internal byte[] Q(string scheme, string user, string domain, string password, string host, byte[] challenge)
		{
			byte[] response;
			SetPackageName(scheme);
			SetCredentials(domain, user, password);
			NegotiateTokens(host, initial, user == null || user.Length == 0, challenge, out response);
			return response;
		}
	}
}

using System;

namespace PowerShellServer.core
{
    /// <summary>
    /// GSSAPI (Kerberos/NTLM) server context of the gssapi-with-mic login, run through the SSPI
    /// client AuthenticationClient: its package (mechanism), the token exchange (AcceptSecurityContext),
    /// the MIC check (VerifySignature), the authenticated user and the user's token.
    /// </summary>
    internal partial class GssapiContext
    {
        private AuthenticationClient client = new AuthenticationClient();

        internal void b(string mechanism)
        {
            client.SetPackageName(mechanism);
        }

        internal bool f()
        {
            return client.IsKerberos();
        }

        internal bool a(string spn, bool initial, bool useCurrentUser, byte[] input, out byte[] output)
        {
            return client.NegotiateTokens(spn, initial, useCurrentUser, input, out output);
        }

        internal void a(byte[] message, byte[] signature)
        {
            client.VerifySignature(message, signature);
        }

        internal string d()
        {
            return client.GetAuthenticatedUser();
        }

        internal IntPtr e()
        {
            return client.GetSecurityToken();
        }

        internal void a(IntPtr token)
        {
            client.ReleaseToken(token);
        }
    }
}

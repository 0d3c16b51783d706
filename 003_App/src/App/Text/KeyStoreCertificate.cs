using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// A certificate of the client library (CryptoSession: store type, store, password, subject) as 004's Certificate,
	/// which the engine classes the TLS engine runs over (CipherSuite, CertificateTool, SecureChannel) take.
	/// </summary>
	internal static class KeyStoreCertificate
	{
		internal static Certificate From(CryptoSession session)
		{
			return session == null ? null : new Certificate(session.GetMode(), session.GetData(), session.GetEndpoint(), session.GetHostName());
		}
	}
}

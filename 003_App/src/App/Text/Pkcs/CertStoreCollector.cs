using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The client library's certificate tool: 004's CertificateTool (its twin), which a certificate source tells each
	/// certificate it holds (LogCertificateFlag, CertificateTool's WriteFlagRecord).
	/// </summary>
	partial class CertStoreCollector : CertificateTool
	{
		internal CertStoreCollector(object owner, object settings) : base(owner, settings)
		{
		}

		internal void LogCertificateFlag(byte[] encoded, string subject, string issuer, string serialNumber, bool hasPrivateKey)
		{
			WriteFlagRecord(encoded, subject, issuer, serialNumber, hasPrivateKey);
		}
	}
}

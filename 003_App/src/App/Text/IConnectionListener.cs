namespace App.Text
{
	/// <summary>
	/// The owner of a TLS connection or engine (TlsConnection, SshSession): it takes the status texts and decides on the
	/// peer's certificate.
	/// </summary>
	internal interface IConnectionListener
	{
		void LogMessage(string message);

		void ValidateCertificate(byte[] certificate, string subject, string issuer, string status, bool[] accept);
	}
}

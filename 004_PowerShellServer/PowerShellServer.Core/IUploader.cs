namespace PowerShellServer.core
{
	/// <summary>
	/// The connection that owns a SecureChannel (a ProxiedSocket2): it takes the channel's
	/// status texts and decides on the peer's certificate.
	/// </summary>
	internal interface IUploader
	{
		void SendText(string text);

		void ValidateCertificateCore(byte[] certificate, string subject, string issuer, string status, bool[] accept);
	}
}

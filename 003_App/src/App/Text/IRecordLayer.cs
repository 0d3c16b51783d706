namespace App.Text
{
	/// <summary>
	/// The record layer a TLS connection component offers its socket (TlsConnection): no member of it is called, the
	/// socket (SocketSession) calls the connection back directly.
	/// </summary>
	internal interface IRecordLayer
	{
	}
}

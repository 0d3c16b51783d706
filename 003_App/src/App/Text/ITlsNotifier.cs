namespace App.Text
{
	/// <summary>
	/// The events of a TLS connection component (TlsConnection) to its sink: connected (Q(code, text)), connection
	/// status (Q(message, code, text)), data in (J), error (a), ready to send (Q()), disconnected (X).
	/// </summary>
	internal interface ITlsNotifier
	{
		void Q(int code, string text);

		void Q(string message, int code, string text);

		void J(byte[] data, bool complete);

		void a(int code, string text);

		void Q();

		void X(int code, string text);
	}
}

namespace App.Text
{
	/// <summary>
	/// The receiver of FileTransferClient's events (the connect classes and ServerSession implement it):
	/// status, log events, disconnect, each output object, errors, the protocol log and the host-key decision.
	/// </summary>
	internal interface IProviderContext
	{
		void WriteRecord(int code, string message);

		void WriteNamedValue(string name, int code, string value);

		void WriteLabeledValue(int code, string label);

		void WriteKeyValue(string typeName, string value);

		void WriteError(int code, string message);

		void WriteMessage(string message);

		void TryDecrypt(byte[] data, string host, string keyType, bool[] accept);
	}
}

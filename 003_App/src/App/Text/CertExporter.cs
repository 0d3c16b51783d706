namespace App.Text
{
	/// <summary>
	/// A certificate source behind a CryptoSession (RecordStore and its kinds): it is loaded (Initialize), finds a
	/// certificate and its keys, and exports certificate data.
	/// </summary>
	internal interface CertExporter
	{
		void Initialize(int command, byte[] data, string address);
		SessionSettings CreateMessageBytes(string subject, byte[] keyBytes);
		CryptoSession[] ExportItems(string name);
		Handle Find(string name, string value);
		string FindPath(string subject, byte[] keyBytes);
		int GetCount();
		System.IntPtr GetHandleSize();
		string GetName(string name);
		bool HasRecords(string name);
		Certificate2 Locate(string subject, byte[] keyBytes);
		string ReadText(string name, string value);
	}
}

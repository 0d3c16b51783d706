namespace App.Text
{
	/// <summary>
	/// The receiver of a certificate manager's (CertStoreCollector) records: 004's ICertificateCallback under the
	/// names 003 uses (chain record, certificate record, error, key record, store name).
	/// </summary>
	internal interface ConfigBase
	{
		void SetLimit(byte[] data, string subject, string issuer, string serial, int status, int flags);

		void SetValue(byte[] data, string subject, string issuer, string serial, bool valid);

		void RemoveEntry(int code, string name);

		void AddEntry(string name, int code, string value, int flags);

		void ClearEntry(string name);
	}
}

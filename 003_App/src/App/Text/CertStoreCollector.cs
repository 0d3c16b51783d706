using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The certificate manager the TLS engine checks a peer's certificate chain with and reads a store with: 004's
	/// CertificateTool under the names 003 uses; its records go to a ConfigBase.
	/// </summary>
	internal partial class CertStoreCollector : CertificateTool
	{
		internal CertStoreCollector(ConfigBase owner, object settings) : base(new Receiver(owner), settings)
		{
		}

		internal void SetCurrentStore(CryptoSession certificate)
		{
			SetCertificate(KeyStoreCertificate.From(certificate));
		}

		internal void BuildChainReport()
		{
			ListCertificateChain();
		}

		internal void SetPayload(byte[] store)
		{
			SetStoreBytes(store);
		}

		internal void SetOperation(int storeType)
		{
			SetStoreType(storeType);
		}

		internal void ExportCertificates()
		{
			ListCertificates();
		}

		internal void Reset()
		{
			ResetState();
		}

		private class Receiver : ICertificateCallback
		{
			private ConfigBase owner;

			internal Receiver(ConfigBase owner)
			{
				this.owner = owner;
			}

			public void e0(byte[] encoded, string subject, string issuer, string serialNumber, int errorStatus, int infoStatus)
			{
				owner.SetLimit(encoded, subject, issuer, serialNumber, errorStatus, infoStatus);
			}

			public void e1(byte[] encoded, string subject, string issuer, string serialNumber, bool hasPrivateKey)
			{
				owner.SetValue(encoded, subject, issuer, serialNumber, hasPrivateKey);
			}

			public void e2(int code, string description)
			{
				owner.RemoveEntry(code, description);
			}

			public void e3(string containerName, int keySpec, string algorithm, int length)
			{
				owner.AddEntry(containerName, keySpec, algorithm, length);
			}

			public void e4(string storeName)
			{
				owner.ClearEntry(storeName);
			}
		}
	}
}

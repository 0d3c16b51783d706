using System.Security.Cryptography.X509Certificates;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// A certificate source over one of 004's system stores (an IServerApi: the managed CertificateStore or the CryptoAPI
	/// WindowsCertStore): the store's certificates are read as a RecordStore's entries (named by their subjects); the
	/// private keys come from the store.
	/// </summary>
	internal class SystemStoreSource : RecordStore
	{
		private IServerApi store;

		protected internal SystemStoreSource(IServerApi store)
		{
			this.store = store;
		}

		public override void Initialize(int command, byte[] data, string address)
		{
			this.address = address;
			status = command;
			store.OpenStore(command, data, address);
			CertificateList list = new CertificateList();
			store.ForEachCertificate(list);
			for (int index = 0; index < list.Certificates.CountItems(); index++)
			{
				byte[] encoded = CertificateBuilder.EnsureEncoded((byte[])list.Certificates.GetElement(index));
				PartInfo part = new PartInfo();
				part.Name = new X509Certificate2(encoded).Subject;
				part.Descriptor = new Reader();
				part.Descriptor.C(encoded);
				entries.AppendItem(part);
			}
		}

		public override Handle Find(string name, string value)
		{
			string pem = store.ExportPrivateKeyPem(name, value);
			if (pem == null || pem.Length == 0)
			{
				return null;
			}
			RecordStore key = new RecordStore();
			key.Initialize(7, BinaryCodec.EncodeUtf8(pem), ComponentBase.NullMarker);
			return key.Find(name, value);
		}

		public override string ReadText(string name, string value)
		{
			return store.ExportPrivateKeyPem(name, value);
		}

		public override bool HasRecords(string name)
		{
			return store.HasPrivateKeyFor(name);
		}

		public override string GetName(string name)
		{
			if (store is PowerShellServer.core.CertificateStore)
			{
				return ((PowerShellServer.core.CertificateStore)store).GetKeyContainerName(name);
			}
			return ((CertificateStoreBase)store).GetKeyContainerName(name);
		}

		public override System.IntPtr GetHandleSize()
		{
			return store.GetHandle();
		}

		/// <summary>Collects the PEM certificates a store enumerates.</summary>
		private sealed class CertificateList : CertificateTool
		{
			internal ObjectList Certificates = new ObjectList();

			internal CertificateList() : base(null, new object())
			{
			}

			internal override void WriteFlagRecord(byte[] encoded, string subject, string issuer, string serialNumber, bool hasPrivateKey)
			{
				Certificates.AppendItem(encoded);
			}
		}
	}
}

namespace App.Text
{
	/// <summary>
	/// The managed certificate source of the user and machine stores: CertificateStore2's file is a repeat that stays out
	/// for its built copy, 004's CertificateStore, which this joins as a CryptoSession's certificate source.
	/// </summary>
	partial class CertificateStore2 : SystemStoreSource
	{
		protected internal CertificateStore2() : base(new PowerShellServer.core.CertificateStore())
		{
		}
	}
}

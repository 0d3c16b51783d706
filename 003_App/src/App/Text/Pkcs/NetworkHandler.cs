using PowerShellServer.core;

namespace App.Text
{
	/// <summary>The certificate source of a Windows system store through CryptoAPI when the platform's security is used: 004's WindowsCertStore.</summary>
	internal sealed class NetworkHandler : SystemStoreSource
	{
		public NetworkHandler() : base(new WindowsCertStore())
		{
		}
	}
}

using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
	// The host's network parameters (FIXED_INFO of GetNetworkParams).
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class NetworkParameters {
		public string hostName = "";
		public string domainName = "";
		public int nodeType;
		public string dnsServer = "";
		public string otherDNSServers = "";
		public string scopeId = "";
		public bool routingEnabled;
		public bool proxyEnabled;
		public bool dnsEnabled;
	}
}

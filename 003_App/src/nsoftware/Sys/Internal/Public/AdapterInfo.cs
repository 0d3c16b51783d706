using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
	// One network adapter as the IP Helper records (IP_ADAPTER_INFO, IP_ADAPTER_ADDRESSES) describe it.
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class AdapterInfo {
		public string AdapterName = "";
		public string AdapterType = "";
		public string Description = "";
		public string PhysicalAddress = "";
		public int Index;
		public int ComboIndex;
		public int Luid;
		public int ZoneId;
		public string IpAddress = "";
		public string IpV6Address = "";
		public string SubnetMask = "";
		public string OtherIPAddresses = "";
		public string Gateways = "";
		public bool DhcpEnabled;
		public string DhcpServers = "";
		public string DnsServers = "";
		public bool UsesWINS;
		public string PrimaryWINSServer = "";
		public string SecondaryWINSServer = "";
		public string LeaseObtained = "";
		public string LeaseExpires = "";
	}
}

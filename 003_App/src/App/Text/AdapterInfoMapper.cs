/*
 * Turns one adapter record into an AdapterInfo summary. The record can come in two shapes, and
 * CreateAdapterInfo picks the mapping by the record's runtime type. FromAdapterAddresses walks the
 * linked address, prefix, DNS, WINS and gateway chains of a NetworkInterfaceRecord.
 * FromAdapterInfo reads the fixed address nodes of a SessionRecord and falls back to global
 * network parameters for DNS. Both build the hardware address byte by byte and turn a numeric type
 * code into a label.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Text;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	[ System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never) ]
	internal sealed class AdapterInfoMapper
	{
		/// <summary>
		/// The type checks run in order, and null or any other type falls through to an empty
		/// AdapterInfo rather than throwing.
		/// </summary>
		internal static AdapterInfo CreateAdapterInfo(object record)
		{
			if (record is SessionRecord)
			{
				return FromAdapterInfo((SessionRecord)record);
			}
			if (record is NetworkInterfaceRecord)
			{
				return FromAdapterAddresses((NetworkInterfaceRecord)record);
			}
			return new AdapterInfo();
		}
		
		private static AdapterInfo FromAdapterAddresses(NetworkInterfaceRecord record)
		{
			AdapterInfo info = new AdapterInfo();
			info.AdapterName = record.AdapterName;
			// Only the listed codes get a fixed label. Any other code is passed to JoinValues with
			// a base label and the raw Flags value, so unknown types still show their number.
			switch (record.Flags)
			{
				case 1:
					info.AdapterType = StringDecryptor.DecodeString4(748154522);
					break;
				case 6:
					info.AdapterType = StringDecryptor.DecodeString(1698793355);
					break;
				case 9:
					info.AdapterType = StringDecryptor.DecryptString2(2062723232);
					break;
				case 23:
					info.AdapterType = StringDecryptor.DecryptString(1421193889);
					break;
				case 24:
					info.AdapterType = StringDecryptor.GetText(1768585023);
					break;
				case 37:
					info.AdapterType = StringDecryptor.DecryptString3(1537393849);
					break;
				case 71:
					info.AdapterType = StringDecryptor.Decode(1153487741);
					break;
				case 131:
					info.AdapterType = StringDecryptor.DecodeString3(1452862051);
					break;
				case 144:
					info.AdapterType = StringDecryptor.DecryptText(226261314);
					break;
				default:
					info.AdapterType = EnvironmentProbe.JoinValues(StringDecryptor.DecodeString(1698793354), record.Flags, 797, 768);
					break;
			}
			info.Description = record.FriendlyName;
			byte[] physical = record.PhysicalAddress;
			StringBuilder builder = new StringBuilder();
			// The byte count comes from InterfaceType, not from the array, so PhysicalAddress must
			// hold at least that many bytes. Index 0 gets a different leading piece than later
			// bytes, and bytes below 16 get a different format piece than larger ones.
			for (int i = 0; i < record.InterfaceType; i++)
			{
				RecordSession.AppendText(builder, ReflectionCryptoFactory.FormatMessage(StringDecryptor.DecryptString(1421193888), i > 0 ? StringDecryptor.DecryptString3(1537393848) : StringDecryptor.Decode(1153487716), physical[i] < 16 ? StringDecryptor.DecryptText(226261315) : StringDecryptor.DecodeString4(748154502), physical[i], 69, 52), 667, 758);
			}
			info.PhysicalAddress = NetworkHelpers.ToText(builder, 358, 267);
			info.Index = record.Metric;
			info.Luid = record.PreferredLifetime;
			// Only the first IPv4 address fills IpAddress, the lease times and the subnet mask,
			// and only the first IPv6 address fills IpV6Address. Every later address of either
			// family goes to OtherIPAddresses, with a separator added only once that list is
			// non-empty.
			for (InterfaceStatistics address = record.Statistics; address != null; address = address.Next)
			{
				if (StringLengthHelper.GetLength(info.IpAddress, 608, 613) == 0 && CipherFactory.GetAddressFamily(address.Address, 440, 507) == AddressFamily.InterNetwork)
				{
					info.IpAddress = NetworkHelpers.ToText(address.Address, 402, 511);
					DateTime now = CompositeElement.CurrentTime(90, 114);
					// Expiry is the current time advanced by BytesReceived. Obtained is expiry
					// minus the span built from BytesSent, so both values depend on when this
					// runs.
					DateTime expires = ReflectionCryptoFactory.AddTime(ref now, address.BytesReceived, 4, 8);
					info.LeaseExpires = expires.ToString();
					DateTime obtained = DateParser.Subtract(ref expires, PeldeLix.PowerShellServer.Commands.PowerShellServerException.SecondsToTimeSpan(address.BytesSent, 322, 347), 720, 666);
					info.LeaseObtained = obtained.ToString();
					// Each IPv4 entry in the Multicast chain overwrites SubnetMask, so the last
					// IPv4 entry wins. Non-IPv4 entries are skipped.
					for (AddrInfoEx prefix = record.Multicast; prefix != null; prefix = prefix.Next())
					{
						if (CipherFactory.GetAddressFamily(prefix.Address(), 932, 999) != AddressFamily.InterNetwork)
						{
							continue;
						}
						string prefixText = NetworkHelpers.ToText(prefix.Address(), 669, 752);
						string[] parts = StringSplitter.Split(prefixText, new char[] { '.' }, 386, 432);
						bool found = false;
						// The loop scans the dotted parts from the right. Parts equal to one
						// constant are kept until the first part that differs. That part is
						// replaced with one text, and every part to its left is replaced with
						// another.
						for (int i = parts.Length - 1; i >= 0; i--)
						{
							if (found)
							{
								parts[i] = StringDecryptor.DecryptString2(2062723239);
							}
							else if (!SSLSockFilter.TextEquals(parts[i], StringDecryptor.DecryptString(1421193894), 782, 837))
							{
								found = true;
								parts[i] = StringDecryptor.GetText(1768585016);
							}
						}
						info.SubnetMask = NamedReader.JoinText(StringDecryptor.GetText(1768585017), parts, 776, 842);
					}
				}
				else if (StringLengthHelper.GetLength(info.IpV6Address, 649, 652) == 0 && CipherFactory.GetAddressFamily(address.Address, 892, 831) == AddressFamily.InterNetworkV6)
				{
					info.IpV6Address = NetworkHelpers.ToText(address.Address, 194, 175);
				}
				else
				{
					if (StringLengthHelper.GetLength(info.OtherIPAddresses, 30, 27) > 0)
					{
						info.OtherIPAddresses = FramedStage.Concat(info.OtherIPAddresses, StringDecryptor.Decode(1153487738), 108, 105);
					}
					info.OtherIPAddresses = FramedStage.Concat(info.OtherIPAddresses, NetworkHelpers.ToText(address.Address, 139, 230), 341, 336);
				}
			}
			// DHCP is on when the 4 bit of OperStatus is set: 5 gives true, 3 gives false.
			info.DhcpEnabled = (record.OperStatus & 4) == 4;
			for (AddrInfo server = record.Extension; server != null; server = server.Next())
			{
				if (StringLengthHelper.GetLength(info.DnsServers, 40, 45) > 0)
				{
					info.DnsServers = FramedStage.Concat(info.DnsServers, StringDecryptor.DecodeString(1698793357), 793, 796);
				}
				info.DnsServers = FramedStage.Concat(info.DnsServers, NetworkHelpers.ToText(server.Address(), 250, 151), 539, 542);
			}
			// ZoneId is read from Mask[1], so Mask must have at least two entries.
			info.ZoneId = record.Mask[1];
			// When Index is below TotalSize, the method returns early. DhcpServers, the WINS
			// fields and Gateways then keep whatever a new AdapterInfo holds.
			if (record.Index < NetworkInterfaceRecord.TotalSize)
			{
				return info;
			}
			if (record.Address != null)
			{
				info.DhcpServers = NetworkHelpers.ToText(record.Address, 487, 394);
			}
			// Only the first two nodes of the PrimaryGateway chain are used, as primary and
			// secondary WINS. Later nodes are ignored.
			info.UsesWINS = record.PrimaryGateway != null;
			if (info.UsesWINS)
			{
				info.PrimaryWINSServer = record.PrimaryGateway.Address().ToString();
				if (record.PrimaryGateway.Next() != null)
				{
					info.SecondaryWINSServer = record.PrimaryGateway.Next().Address().ToString();
				}
			}
			for (AddrInfo gateway = record.SecondaryGateway; gateway != null; gateway = gateway.Next())
			{
				// This reads Gateways.Length directly, unlike the other lists, which go through
				// GetLength.
				if (info.Gateways.Length > 0)
				{
					info.Gateways += StringDecryptor.DecryptString(1421193891);
				}
				info.Gateways += gateway.Address().ToString();
			}
			return info;
		}
		
		/// <summary>
		/// Maps a SessionRecord. Code becomes ComboIndex and Timeout selects the type label, with
		/// the same fallback to the raw number as above.
		/// </summary>
		private static AdapterInfo FromAdapterInfo(SessionRecord record)
		{
			AdapterInfo info = new AdapterInfo();
			info.AdapterName = record.Name;
			info.ComboIndex = record.Code;
			switch (record.Timeout)
			{
				case 1:
					info.AdapterType = StringDecryptor.DecryptString2(2062723238);
					break;
				case 6:
					info.AdapterType = StringDecryptor.Decode(1153487739);
					break;
				case 9:
					info.AdapterType = StringDecryptor.DecodeString3(1452862052);
					break;
				case 15:
					info.AdapterType = StringDecryptor.DecryptText(226261312);
					break;
				case 23:
					info.AdapterType = StringDecryptor.DecodeString4(748154523);
					break;
				case 24:
					info.AdapterType = StringDecryptor.DecodeString(1698793356);
					break;
				case 28:
					info.AdapterType = StringDecryptor.DecodeString2(838501834);
					break;
				default:
					info.AdapterType = EnvironmentProbe.JoinValues(StringDecryptor.DecryptString(1421193919), record.Timeout, 706, 735);
					break;
			}
			info.Description = record.Description;
			byte[] physical = record.Payload;
			StringBuilder builder = new StringBuilder();
			// Same hardware-address formatting as above, with PayloadLength bounding the loop over
			// Payload.
			for (int i = 0; i < record.PayloadLength; i++)
			{
				RecordSession.AppendText(builder, ReflectionCryptoFactory.FormatMessage(StringDecryptor.Decode(1153487736), i > 0 ? StringDecryptor.DecryptText(226261313) : StringDecryptor.DecodeString4(748154502), physical[i] < 16 ? StringDecryptor.DecodeString2(838501835) : StringDecryptor.DecryptString2(2062723258), physical[i], 249, 136), 569, 596);
			}
			info.PhysicalAddress = NetworkHelpers.ToText(builder, 629, 536);
			info.Index = record.Flags;
			info.DhcpEnabled = record.IsEnabled;
			// The first node text becomes IpAddress and the second becomes SubnetMask. The whole
			// chain is also passed to AppendAddressChain for OtherIPAddresses.
			AddressInfoNode addresses = record.LocalAddress;
			if (addresses != null)
			{
				if (addresses.FirstAddress != null)
				{
					info.IpAddress = addresses.FirstAddress.Text;
				}
				if (addresses.SecondAddress != null)
				{
					info.SubnetMask = addresses.SecondAddress.Text;
				}
				info.OtherIPAddresses = IpHelperNative.AppendAddressChain(addresses, false);
			}
			info.Gateways = IpHelperNative.FormatAddressChain(record.RemoteAddress);
			info.DhcpServers = IpHelperNative.FormatAddressChain(record.GatewayAddress);
			// The per-adapter DNS lookup is keyed by info.Index, so Index must be set before this
			// point. Any exception switches to the global parameters, which join dnsServer and
			// otherDNSServers with a separator.
			try
			{
				AddressLookup lookup = new AddressLookup(info.Index);
				info.DnsServers = IpHelperNative.FormatAddressChain(lookup.FirstEntry);
			}
			catch (Exception)
			{
				NetworkParameters parameters = IpHelperNative.GetNetworkParameters();
				info.DnsServers = HelperElement.Concatenate(parameters.dnsServer, StringDecryptor.DecodeString4(748154532), parameters.otherDNSServers, 584, 579);
			}
			// WINS servers are filled only when IsConnected is true. Each comes from the first
			// address of its own node, so a later node in either chain is not read.
			info.UsesWINS = record.IsConnected;
			if (record.IsConnected)
			{
				if (record.ExtraAddress != null)
				{
					info.PrimaryWINSServer = record.ExtraAddress.FirstAddress.Text;
				}
				if (record.BackupAddress != null)
				{
					info.SecondaryWINSServer = record.BackupAddress.FirstAddress.Text;
				}
			}
			// Both lease times use DateTime's default ToString, so their format follows the
			// current culture.
			info.LeaseObtained = record.CreatedAt.ToString();
			info.LeaseExpires = record.UpdatedAt.ToString();
			return info;
		}
		
		public AdapterInfoMapper()
		{
		}
		
		/// <summary>
		/// Returns the same builder after appending, so calls can be chained.
		/// </summary>
		internal static StringBuilder AppendChar(StringBuilder builder, char value, int first, int second)
		{
			while ((second ^ first) != 102)
			{
			}
			return builder.Append(value);
		}
		
		/// <summary>
		/// Hashtable.Clone gives a shallow copy: keys and values are shared with the source table.
		/// </summary>
		internal static object CloneTable(Hashtable table, int first, int second)
		{
			while ((second ^ first) != 9)
			{
			}
			return table.Clone();
		}
	}
}

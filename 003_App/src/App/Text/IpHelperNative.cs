/*
 * Wraps Windows IP Helper API calls for adapter address release and renewal, hardware-address
 * lookup, network parameter reads and adapter enumeration. GetPhysicalAddress uses the OS version
 * to pick a path: SendARP on older systems, otherwise ResolveIpNetEntry2 on an adapter row taken
 * from CopyChainToList. CopyChainToList also uses the OS version to choose between two native
 * record chains. GetNetworkParameters and GetDnsServerAddress read one ResultRecord, and
 * FormatAddressChain joins a linked chain of address nodes into one string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	/// <summary>
	/// Hidden from editor completion; holds only extern declarations and static helpers, so no
	/// instance is ever created.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class IpHelperNative
	{
		/// <summary>
		/// These Win32 imports follow the size-query pattern: when the buffer is too small the call
		/// fails and writes the required length into size.
		/// </summary>
		[DllImport("IPHlpAPI.dll", EntryPoint = "GetNetworkParams", CharSet = CharSet.Auto)]
		internal static extern int GetNetworkParams(IntPtr buffer, ref int size);

		[DllImport("IPHlpAPI.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Auto)]
		internal static extern int GetAdaptersInfo(IntPtr buffer, ref int size);

		[DllImport("IPHlpAPI.dll", EntryPoint = "GetAdaptersAddresses", CharSet = CharSet.Auto)]
		internal static extern uint GetAdaptersAddresses(uint family, uint flags, IntPtr reserved, IntPtr addresses, ref uint size);

		[DllImport("IPHlpAPI.dll", EntryPoint = "IpReleaseAddress", CharSet = CharSet.Auto)]
		internal static extern int IpReleaseAddress(IntPtr adapterInfo);

		[DllImport("IPHlpAPI.dll", EntryPoint = "GetPerAdapterInfo", CharSet = CharSet.Auto)]
		internal static extern int GetPerAdapterInfo(int index, IntPtr buffer, ref int size);

		[DllImport("IPHlpAPI.dll", EntryPoint = "IpRenewAddress", CharSet = CharSet.Auto)]
		internal static extern int IpRenewAddress(IntPtr adapterInfo);

		/// <summary>
		/// SendARP takes IPv4 addresses as 32-bit integers and writes up to length bytes of
		/// hardware address, updating length to the count written.
		/// </summary>
		[DllImport("IPHlpAPI.dll", EntryPoint = "SendARP", CharSet = CharSet.Auto)]
		internal static extern int SendARP(int destination, int source, byte[] macAddress, ref int length);

		/// <summary>
		/// ResolveIpNetEntry2 reads the interface and destination from the row it points to and
		/// writes the resolved hardware address back into that row.
		/// </summary>
		[DllImport("IPHlpAPI.dll", EntryPoint = "ResolveIpNetEntry2", CharSet = CharSet.Auto)]
		internal static extern int ResolveIpNetEntry2(IntPtr row, IntPtr sourceAddress);

		[DllImport("IPHlpAPI.dll", EntryPoint = "GetInterfaceInfo", CharSet = CharSet.Auto)]
		internal static extern int GetInterfaceInfo(IntPtr buffer, ref int size);

		/// <summary>
		/// Walks the HostNameList and acts on the first entry whose upper-cased name gives a
		/// positive IndexOfText result against the upper-cased adapterName. A nonzero native status
		/// is thrown as CSystemException, and an exception is thrown if no entry qualifies.
		/// </summary>
		internal static void RunAddressAction(string adapterName, bool release)
		{
			HostNameList list = new HostNameList();
			adapterName = EnvironmentProbe.ToUpperCase(adapterName, 797, 768);
			for (int i = 0; i < list.Count(); i++)
			{
				HostNameEntry entry = list.Entries()[i];
				if (SMIMECryptProv.IndexOfText(EnvironmentProbe.ToUpperCase(entry.Name(), 687, 690), adapterName, 169, 160) <= 0)
				{
					continue;
				}
				int result;
				if (release)
				{
					// The entry is converted to StructBase and then to IntPtr so the native call
					// receives a pointer rather than a managed object.
					result = IpReleaseAddress((IntPtr)(StructBase)list.Entries()[i]);
				}
				else
				{
					result = IpRenewAddress((IntPtr)(StructBase)list.Entries()[i]);
				}
				if (result == 0)
				{
					return;
				}
				throw new CSystemException(result);
			}
			throw new Exception(StringDecryptor.DecodeString4(748154521));
		}

		/// <summary>
		/// host may be a literal address or a name to resolve. localAddress is optional: null or
		/// empty means no source address. Returns the hardware address as text, one formatted piece
		/// per byte.
		/// </summary>
		internal static string GetPhysicalAddress(string host, string localAddress)
		{
			IPAddress target = null;
			IPAddress source = null;
			if (!Kerberos.TryParseAddress(host, ref target, 484, 443))
			{
				target = null;
			}
			bool parsed;
			if (localAddress == null || StringLengthHelper.Q(localAddress, 872, 877) == 0)
			{
				parsed = false;
			}
			else
			{
				parsed = Kerberos.TryParseAddress(localAddress, ref source, 667, 708);
			}
			if (!parsed)
			{
				source = null;
			}
			// A non-literal host is resolved, and its first returned address is used; an empty
			// result throws with the host name in the message.
			if (target == null)
			{
				IPHostEntry hostEntry = NetworkHelpers.ResolveHost(host, 358, 267);
				if (CodecException.J(hostEntry, 992, 978).Length == 0)
				{
					throw new Exception(HelperElement.Concatenate(StringDecryptor.DecodeString2(838501833), host, StringDecryptor.DecryptString(1421193895), 690, 697));
				}
				target = CodecException.J(hostEntry, 167, 149)[0];
			}
			// length is an in/out count: 32 bytes are offered, and the native call or the copy
			// below sets how many are valid.
			int length = 32;
			byte[] buffer = new byte[length];
			int result = 0;
			// When the OS version part is 5 or lower, only IPv4 targets are accepted because
			// SendARP cannot take any other family.
			if (RecordSession.GetVersionPart(ReflectionCryptoFactory.GetOsVersion(EnvironmentProbe.GetOsVersion(103, 122), 4, 117), 448, 429) <= 5)
			{
				if (CipherFactory.GetAddressFamily(target, 30, 93) != AddressFamily.InterNetwork)
				{
					throw new Exception(StringDecryptor.DecodeString3(1452862050));
				}
				int destinationIp = (int)SecHandle.Q(target, 40, 2);
				int sourceIp = 0;
				if (source != null)
				{
					sourceIp = (int)SecHandle.Q(source, 793, 819);
				}
				result = SendARP(destinationIp, sourceIp, buffer, ref length);
			}
			else
			{
				// On newer systems, picks the first adapter whose IPv4 or IPv6 text (chosen by the
				// source address family) matches source. With no source, it takes the first
				// adapter; if nothing matches, the row is never filled.
				SockAddrRecord row = new SockAddrRecord();
				ArrayList adapters = new ArrayList();
				CopyChainToList(adapters, false);
				IEnumerator enumerator = HashFactory.X(adapters, 884, 860);
				try
				{
					while (enumerator.MoveNext())
					{
						AdapterInfo adapter = (AdapterInfo)enumerator.Current;
						if (source != null)
						{
							bool matches;
							if (CipherFactory.GetAddressFamily(source, 678, 741) == AddressFamily.InterNetwork)
							{
								matches = SSLSockFilter.Q(adapter.IpAddress, NetworkHelpers.ToText(source, 597, 568), 720, 667);
							}
							else
							{
								matches = SSLSockFilter.Q(adapter.IpV6Address, NetworkHelpers.ToText(source, 932, 969), 669, 726);
							}
							if (!matches)
							{
								continue;
							}
						}
						// The index is narrowed to short before widening, so only its low 16 bits
						// survive; for example 65540 becomes 4.
						row.ReadAddressInfoAt((int)(short)adapter.Index);
						break;
					}
				}
				finally
				{
					// Disposes the enumerator the same way a foreach loop would, even when the
					// loop exits early.
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				row.Address(target);
				// The marshalled source address is freed right after the call, whether or not
				// resolution succeeded.
				IntPtr sourcePointer = IntPtr.Zero;
				if (source != null)
				{
					sourcePointer = NativeRecord2.MarshalAddress(source);
				}
				result = ResolveIpNetEntry2(((StructBase)row).Handle, sourcePointer);
				if (!FramedStage.AreEqual(sourcePointer, IntPtr.Zero, 386, 388))
				{
					HmacVariantB.FreeNativeBuffer(sourcePointer, 532, 569);
				}
				if (result == 0)
				{
					length = row.DataLength();
					MirroredStage.CopyArray(row.Data(), buffer, length, 194, 173);
				}
			}
			// Both paths share this status check, so no text is built from a failed lookup.
			if (result != 0)
			{
				throw new CSystemException(result);
			}
			StringBuilder builder = new StringBuilder();
			// A zero length yields an empty string. The first byte and the later bytes use
			// different format strings, and each byte's padding text depends on whether it is
			// below 16.
			if (length > 0)
			{
				builder.Append(string.Format(StringDecryptor.DecryptString3(1537393852), (buffer[0] < 16) ? StringDecryptor.DecryptString3(1537393855) : StringDecryptor.Decode(1153487716), buffer[0]));
				for (int i = 1; i < length; i++)
				{
					builder.Append(string.Format(StringDecryptor.Decode(1153487740), (buffer[i] < 16) ? StringDecryptor.DecryptString(1421193894) : StringDecryptor.GetText(1768584998), buffer[i]));
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Prefers the first address of the NextEntry chain, then the first address of the Detail
		/// chain, and returns null when both are absent.
		/// </summary>
		internal static string GetDnsServerAddress()
		{
			ResultRecord record = new ResultRecord();
			if (record.NextEntry() != null)
			{
				return record.NextEntry().FirstAddress.Text;
			}
			if (record.Detail() != null)
			{
				return record.Detail().FirstAddress.Text;
			}
			return null;
		}

		internal static NetworkParameters GetNetworkParameters()
		{
			ResultRecord record = new ResultRecord();
			NetworkParameters parameters = new NetworkParameters();
			parameters.hostName = record.CanonicalName();
			parameters.domainName = record.Alias();
			parameters.nodeType = record.Flags();
			// If NextEntry exists, it supplies dnsServer and the whole Detail chain becomes
			// otherDNSServers. Otherwise, Detail's head supplies dnsServer and only the rest of
			// Detail is listed. Example: NextEntry A with Detail B→C gives dnsServer A and others
			// B,C.
			AddressInfoNode chain = record.NextEntry();
			if (chain != null)
			{
				parameters.dnsServer = chain.FirstAddress.Text;
				chain = record.Detail();
			}
			else
			{
				chain = record.Detail();
				if (chain != null)
				{
					parameters.dnsServer = chain.FirstAddress.Text;
					chain = chain.Next;
				}
			}
			parameters.otherDNSServers = FormatAddressChain(chain);
			parameters.scopeId = record.Description();
			parameters.routingEnabled = record.IsTruncated();
			parameters.proxyEnabled = record.IsCanonical();
			parameters.dnsEnabled = record.HasMore();
			return parameters;
		}

		/// <summary>
		/// Clears list and refills it by walking Parent links on the legacy path, or Next links
		/// otherwise. The legacy path runs when the version part is 4 or lower or when
		/// useAdapterInfo is set.
		/// </summary>
		internal static void CopyChainToList(IList list, bool useAdapterInfo)
		{
			bool legacy = RecordSession.GetVersionPart(ReflectionCryptoFactory.GetOsVersion(EnvironmentProbe.GetOsVersion(250, 231), 539, 618), 487, 394) <= 4 || useAdapterInfo;
			if (legacy)
			{
				SessionRecord first = new SessionRecord();
				list.Clear();
				for (SessionRecord session = first; session != null; session = session.Parent)
				{
					list.Add(AdapterInfoMapper.CreateAdapterInfo(session));
				}
			}
			else
			{
				NetworkInterfaceRecord first = new NetworkInterfaceRecord();
				list.Clear();
				for (NetworkInterfaceRecord item = first; item != null; item = item.Next)
				{
					list.Add(AdapterInfoMapper.CreateAdapterInfo(item));
				}
			}
		}

		internal static string FormatAddressChain(AddressInfoNode node)
		{
			return AppendAddressChain(node, true);
		}

		/// <summary>
		/// A null node or one with a zero handle returns a fixed decoded text. includeFirst
		/// controls whether the head node's address is written.
		/// </summary>
		internal static string AppendAddressChain(AddressInfoNode node, bool includeFirst)
		{
			if (node == null || FramedStage.AreEqual(((StructBase)node).Handle, IntPtr.Zero, 706, 711))
			{
				return StringDecryptor.DecryptString2(2062723258);
			}
			StringBuilder builder = new StringBuilder();
			if (includeFirst && node.FirstAddress != null)
			{
				RecordSession.AppendText(builder, node.FirstAddress.Text, 249, 148);
			}
			// Stops when Next has the same handle as the current node, so a self-linked tail
			// cannot loop forever.
			while (node.Next != null && ((StructBase)node.Next).Handle != ((StructBase)node).Handle)
			{
				node = node.Next;
				// Nodes without an address are skipped; an extra decoded text is added between
				// entries only after something has been written.
				if (node.FirstAddress == null)
				{
					continue;
				}
				if (BuilderHelper.J(builder, 164, 237) > 0)
				{
					RecordSession.AppendText(builder, StringDecryptor.DecryptString3(1537393854), 462, 419);
				}
				RecordSession.AppendText(builder, node.FirstAddress.Text, 115, 30);
			}
			return builder.ToString();
		}
	}
}

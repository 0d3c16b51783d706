/*
 * Wraps native memory buffers as typed records: NativeRecord2 builds on StructBase, and each
 * derived class lays out its fields as a chain of static offsets computed from PTR_SIZE. Getters
 * read fields on demand. When a field is a pointer, the getter wraps it in a new record that does
 * not own the memory, so a whole linked structure can be walked from a single owning record.
 * AddressLookup, SessionRecord and NetworkInterfaceRecord fill their own buffer from an
 * IpHelperNative call and retry once with a resized buffer. Static offsets rely on C# running
 * static initializers in textual order, so each one must be declared after the offsets it adds to.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;

namespace App.Text
{
	#region "Win32 Support Classes"

	/// <summary>
	/// Base for every record here; it adds ownership tracking and null-aware factory helpers for
	/// reading nested records and socket-address blobs out of the underlying buffer.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class NativeRecord2: nsoftware.Sys.Internal.Public.StructBase
	{
		internal NativeRecord2()
			: this(true)
		{
		}

		/// <summary>
		/// Decides whether Dispose releases the buffer; the parameterless constructor sets it to
		/// true, and the pointer factories below pass false.
		/// </summary>
		protected bool ownsHandle = false;
		/// <summary>
		/// Passes false and true to the base unchanged in every case; only ownsHandle depends on
		/// the argument.
		/// </summary>
		internal NativeRecord2(bool autoInit)
			: base(false, true)
		{
			ownsHandle = autoInit;
		}

		internal NativeRecord2(bool autoInit, IntPtr ptr)
			: base(false, true, ptr)
		{
			ownsHandle = autoInit;
		}

		/// <summary>
		/// When ownsHandle is false, a view built over a pointer read from another record leaves
		/// that memory alone; disposing it does nothing.
		/// </summary>
		public override void Dispose()
		{
			if (ownsHandle)
			{
				base.Dispose();
			}
		}

		/// <summary>
		/// Each Read* factory maps IntPtr.Zero to null, so getters can end a linked list walk by
		/// returning null. Every wrapper is built with false, so it never frees the memory it
		/// points at.
		/// </summary>
		protected SessionRecord ReadSession(IntPtr structRef)
		{
			return (structRef != IntPtr.Zero) ? new SessionRecord(false, structRef) : null;
		}

		/// <summary>
		/// For records embedded inline rather than referenced by pointer: ReadStruct yields a
		/// pointer to the TotalSize-byte region at offset, which is then wrapped.
		/// </summary>
		protected AddressInfoNode ReadAddressInfoAt(int offset)
		{
			return ReadAddressInfo(ReadStruct(offset, AddressInfoNode.TotalSize));
		}

		protected AddressInfoNode ReadAddressInfo(IntPtr structRef)
		{
			return (structRef != IntPtr.Zero) ? new AddressInfoNode(false, structRef) : null;
		}

		protected StringRecord ReadStringRecordAt(int offset)
		{
			return ReadStringRecord(ReadStruct(offset, StringRecord.TextEnd));
		}

		protected StringRecord ReadStringRecord(IntPtr structRef)
		{
			return (structRef != IntPtr.Zero) ? new StringRecord(false, structRef) : null;
		}

		protected NetworkInterfaceRecord ReadInterfaceRecord(IntPtr structRef)
		{
			return (structRef != IntPtr.Zero) ? new NetworkInterfaceRecord(false, structRef) : null;
		}

		protected InterfaceStatistics ReadInterfaceStatistics(IntPtr structRef)
		{
			return (structRef != IntPtr.Zero) ? new InterfaceStatistics(false, structRef) : null;
		}

		protected AddrInfo ReadGatewayRecord(IntPtr structRef)
		{
			return (structRef != IntPtr.Zero) ? new AddrInfo(false, structRef) : null;
		}

		protected AddrInfoEx ReadMulticastRecord(IntPtr structRef)
		{
			return (structRef != IntPtr.Zero) ? new AddrInfoEx(false, structRef) : null;
		}

		/// <summary>
		/// Reads a pointer/length pair: a socket-address pointer at offset and an Int32 length
		/// right after it. It returns null when the pointer is zero or the family is not IPv4 or
		/// IPv6.
		/// </summary>
		protected IPAddress ReadIPAddressAt(int offset)
		{
			int addrLen;
			int addrFam;
			IPAddress ipAddress;
			IntPtr ptrToSockAddr = ReadIntPtr(offset);

			if (ptrToSockAddr == IntPtr.Zero)
			{
				return null;
			}

			// The length is taken to include 12 bytes beyond the raw address, matching
			// MarshalAddressBytes, which writes rawIp.Length + 12.
			addrLen = ReadInt32(offset + PTR_SIZE);
			addrFam = CompositeElement.ReadPointer(ptrToSockAddr, 672, 753);

			switch ((AddressFamily)addrFam)
			{
				case AddressFamily.InterNetwork:
					// IPv4 address bytes start 4 bytes in; with addrLen 16 this reads 16 - 12 = 4
					// bytes.
					ipAddress = new IPAddress(ReadBString(new IntPtr(ptrToSockAddr.ToInt64() + 4), addrLen - 12));
					break;

				case AddressFamily.InterNetworkV6:
					// IPv6 address bytes start 8 bytes in, after 4 more bytes than IPv4; with
					// addrLen 28 this reads 28 - 12 = 16 bytes.
					ipAddress = new IPAddress(ReadBString(new IntPtr(ptrToSockAddr.ToInt64() + 8), addrLen - 12));
					break;

				default:
					ipAddress = null;
					break;
			}

			return ipAddress;
		}

		#region "Pointer Helpers"

		/// <summary>
		/// Same as MarshalAddressBytes, but the length is discarded, so the caller cannot tell the
		/// buffer size from the result.
		/// </summary>
		public static IntPtr MarshalAddress (IPAddress addr)
		{
			int length;
			return MarshalAddressBytes(addr, out length);
		}

		/// <summary>
		/// Builds the layout ReadIPAddressAt parses: the Int32 family at byte 0, then the raw
		/// address bytes at byte 4 for IPv4 or byte 8 for IPv6.
		/// </summary>
		public static IntPtr MarshalAddressBytes (IPAddress addr, out int length)
		{
			int addrOffset;
			byte[] rawIp = addr.GetAddressBytes();

			// IPv4 gives 4 + 12 = 16 bytes and IPv6 gives 16 + 12 = 28; the same +12 is undone
			// when reading.
			length = rawIp.Length + 12;
			IntPtr ptr = NativePacketBuffer.AllocateNativeMemory(length, 610, 616);

			bool isIPv6 = (addr.AddressFamily == AddressFamily.InterNetworkV6);

			WriteInt32(ptr, 0, (int)addr.AddressFamily);
			// IPv6 skips an extra 4 bytes, so its address bytes land at 8 and IPv4's at 4, as
			// ReadIPAddressAt expects.
			addrOffset = 4 + ((isIPv6) ? 4 : 0);

			WriteBString(new IntPtr(ptr.ToInt64() + addrOffset), rawIp);

			return ptr;
		}

		#endregion

	}
	#endregion
	#region "Structs"

	/// <summary>
	/// A fixed 16-byte inline text field; the whole record is its text.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class StringRecord : NativeRecord2
	{
		protected override int Size { get { return TextEnd; } }

		internal StringRecord(bool autoInit, IntPtr ptr) : base(autoInit, ptr) {}

		internal static int TextStart = 0;
		/// <summary>
		/// TextEnd is both the record size and the span ReadCString may scan, so the text never
		/// extends past 16 bytes.
		/// </summary>
		internal static int TextEnd = TextStart + 16;

		#region " Properties"

		internal string Text
		{
			get
			{
				string textVal = ReadCString(TextStart, TextEnd - TextStart);
				return textVal;
			}
		}

		#endregion
	}

	/// <summary>
	/// A linked node with two inline 16-byte string fields; Next follows a pointer and yields null
	/// at the end of the chain.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class AddressInfoNode : NativeRecord2
	{
		protected override int Size { get { return TotalSize; } }

		internal AddressInfoNode(bool autoInit, IntPtr ptr) : base(autoInit, ptr) {}

		/// <summary>
		/// If PTR_SIZE is 8, the offsets are Next 0, First 8, Second 24, Flags 40 and TotalSize 48;
		/// if it is 4, they are 0, 4, 20, 36 and 40. The Flags slot is included in the size but has
		/// no getter.
		/// </summary>
		internal static int NextOffset = 0;
		internal static int FirstOffset = NextOffset + PTR_SIZE;
		internal static int SecondOffset = FirstOffset + StringRecord.TextEnd;
		internal static int FlagsOffset = SecondOffset + StringRecord.TextEnd;
		internal static int TotalSize = FlagsOffset + PTR_SIZE;

		#region " Properties"

		internal AddressInfoNode Next
		{
			get
			{
				AddressInfoNode nextVal = ReadAddressInfo(ReadIntPtr(NextOffset));
				return nextVal;
			}
		}

		internal StringRecord FirstAddress
		{
			get
			{
				StringRecord firstAddressVal = ReadStringRecordAt(FirstOffset);
				return firstAddressVal;
			}
		}

		internal StringRecord SecondAddress
		{
			get
			{
				StringRecord secondAddressVal = ReadStringRecordAt(SecondOffset);
				return secondAddressVal;
			}
		}

		#endregion
	}

	/// <summary>
	/// The buffer is filled by IpHelperNative.GetPerAdapterInfo for one index. The first
	/// AddressInfoNode is stored inline, and later nodes are reached through Next.
	/// </summary>
	internal sealed class AddressLookup : NativeRecord2
	{
		protected override int Size { get { return EntrySize; } }

		/// <summary>
		/// A first call with EntrySize bytes may write back a larger required size. When it returns
		/// 111, the buffer is resized to that size and the call is repeated once. Any nonzero
		/// result after that throws CSystemException carrying the code.
		/// </summary>
		internal AddressLookup(int index) : base()
		{
			int size = EntrySize;
			int returncode = IpHelperNative.GetPerAdapterInfo(index, this.Handle, ref size);
			if (returncode == 111)
			{
				ReAlloc(size);
				returncode = IpHelperNative.GetPerAdapterInfo(index, this.Handle, ref size);
			}
			if (returncode != 0)
				throw new nsoftware.Sys.Internal.Public.CSystemException(returncode);
		}

		/// <summary>
		/// With PTR_SIZE 8: Count 0, Type 4, Value 8, Entry 16 and EntrySize 16 + 48 = 64.
		/// </summary>
		internal static int CountOffset = 0;
		internal static int TypeOffset = CountOffset + 4;
		internal static int ValueOffset = TypeOffset + 4;
		internal static int EntryOffset = ValueOffset + PTR_SIZE;
		internal static int EntrySize = EntryOffset + AddressInfoNode.TotalSize;

		#region " Properties"

		internal AddressInfoNode FirstEntry
		{
			get
			{
				AddressInfoNode firstEntryVal = ReadAddressInfoAt(EntryOffset);
				return firstEntryVal;
			}
		}

		#endregion
	}

	/// <summary>
	/// Same fill-and-retry pattern as AddressLookup, using GetAdaptersInfo. Parent follows a
	/// pointer to a further SessionRecord, and several AddressInfoNode records are embedded inline.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class SessionRecord : NativeRecord2
	{
		protected override int Size { get { return TotalSize; } }

		/// <summary>
		/// Only this constructor creates an owning record; the pointer constructor below always
		/// passes false, whatever autoInit says.
		/// </summary>
		internal SessionRecord() : base()
		{
			int size = TotalSize;
			int returncode = IpHelperNative.GetAdaptersInfo(this.Handle, ref size);
			if (returncode == 111)
			{
				ReAlloc(size);
				returncode = IpHelperNative.GetAdaptersInfo(this.Handle, ref size);
			}
			if (returncode != 0)
				throw new nsoftware.Sys.Internal.Public.CSystemException(returncode);
		}

		internal SessionRecord(bool autoInit, IntPtr ptr) : base(false, ptr) {}

		internal static int ParentOffset = 0;
		internal static int CodeOffset = ParentOffset + PTR_SIZE;
		internal static int NameOffset = CodeOffset + 4;
		/// <summary>
		/// Name gets 256 + 4 bytes and Description 128 + 4; the getters scan each whole span with
		/// ReadCString.
		/// </summary>
		internal static int DescriptionOffset = NameOffset + 256 + 4;
		internal static int LengthOffset = DescriptionOffset + 128 + 4;
		internal static int PayloadOffset = LengthOffset + 4;
		internal static int FlagsOffset = PayloadOffset + 8;
		internal static int TimeoutOffset = FlagsOffset + 4;
		internal static int EnabledOffset = TimeoutOffset + 4;
		internal static int ReservedOffset = EnabledOffset + PTR_SIZE;
		internal static int LocalAddressOffset = ReservedOffset + PTR_SIZE;
		internal static int RemoteAddressOffset = LocalAddressOffset + AddressInfoNode.TotalSize;
		internal static int GatewayAddressOffset = RemoteAddressOffset + AddressInfoNode.TotalSize;
		internal static int ConnectedOffset = GatewayAddressOffset + AddressInfoNode.TotalSize;
		internal static int ExtraAddressOffset = ConnectedOffset + PTR_SIZE;
		internal static int BackupAddressOffset = ExtraAddressOffset + AddressInfoNode.TotalSize;
		internal static int CreatedOffset = BackupAddressOffset + AddressInfoNode.TotalSize;
		internal static int UpdatedOffset = CreatedOffset + PTR_SIZE;
		internal static int TotalSize = UpdatedOffset + PTR_SIZE;

		#region " Properties"

		internal SessionRecord Parent
		{
			get
			{
				SessionRecord parentVal = ReadSession(ReadIntPtr(ParentOffset));
				return parentVal;
			}
		}

		internal int Code
		{
			get
			{
				int codeVal = ReadInt32(CodeOffset);
				return codeVal;
			}
		}

		internal string Name
		{
			get
			{
				string nameVal = ReadCString(NameOffset, DescriptionOffset - NameOffset);
				return nameVal;
			}
		}

		internal string Description
		{
			get
			{
				string descriptionVal = ReadCString(DescriptionOffset, LengthOffset - DescriptionOffset);
				return descriptionVal;
			}
		}

		/// <summary>
		/// Capped at 8 because the payload slot is 8 bytes wide (FlagsOffset = PayloadOffset + 8).
		/// A stored 6 yields 6; a stored 20 yields 8.
		/// </summary>
		internal int PayloadLength
		{
			get
			{
				int payloadLengthVal = Math.Min(8, ReadInt32(LengthOffset));
				return payloadLengthVal;
			}
		}

		internal byte[] Payload
		{
			get
			{
				byte[] payloadVal = ReadBString(PayloadOffset, PayloadLength);
				return payloadVal;
			}
		}

		internal int Flags
		{
			get
			{
				int flagsVal = ReadInt32(FlagsOffset);
				return flagsVal;
			}
		}

		internal int Timeout
		{
			get
			{
				int timeoutVal = ReadInt32(TimeoutOffset);
				return timeoutVal;
			}
		}

		internal bool IsEnabled
		{
			get
			{
				bool isEnabledVal = ReadInt32(EnabledOffset) != 0;
				return isEnabledVal;
			}
		}

		internal AddressInfoNode LocalAddress
		{
			get
			{
				AddressInfoNode localAddressVal = ReadAddressInfoAt(LocalAddressOffset);
				return localAddressVal;
			}
		}

		internal AddressInfoNode RemoteAddress
		{
			get
			{
				AddressInfoNode remoteAddressVal = ReadAddressInfoAt(RemoteAddressOffset);
				return remoteAddressVal;
			}
		}

		internal AddressInfoNode GatewayAddress
		{
			get
			{
				AddressInfoNode gatewayAddressVal = ReadAddressInfoAt(GatewayAddressOffset);
				return gatewayAddressVal;
			}
		}

		internal bool IsConnected
		{
			get
			{
				bool isConnectedVal = ReadInt32(ConnectedOffset) != 0;
				return isConnectedVal;
			}
		}

		internal AddressInfoNode ExtraAddress
		{
			get
			{
				AddressInfoNode extraAddressVal = ReadAddressInfoAt(ExtraAddressOffset);
				return extraAddressVal;
			}
		}

		internal AddressInfoNode BackupAddress
		{
			get
			{
				AddressInfoNode backupAddressVal = ReadAddressInfoAt(BackupAddressOffset);
				return backupAddressVal;
			}
		}

		internal DateTime CreatedAt
		{
			get
			{
				// Treats the stored Int32 as whole seconds, each 10,000,000 ticks, added to a
				// fixed tick base, then converts to local time. A stored 60 gives base +
				// 600,000,000 ticks, one minute past the base.
				DateTime createdAtVal = new DateTime(621355968000000000L + ReadInt32(CreatedOffset) * 10000000L);
				return createdAtVal.ToLocalTime();
			}
		}

		internal DateTime UpdatedAt
		{
			get
			{
				// Same seconds-to-ticks conversion as CreatedAt, applied to the UpdatedOffset
				// field.
				DateTime updatedAtVal = new DateTime(621355968000000000L + ReadInt32(UpdatedOffset) * 10000000L);
				return updatedAtVal.ToLocalTime();
			}
		}

		#endregion
	}

	/// <summary>
	/// A linked interface record filled by GetAdaptersAddresses. Its pointer fields lead to
	/// statistics, address and gateway records, and some fields are only read when the OS major
	/// version is above 5.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class NetworkInterfaceRecord : NativeRecord2
	{
		protected override int Size { get { return TotalSize; } }

		/// <summary>
		/// Set by both the initializer and the pointer constructor. PrimaryGateway,
		/// SecondaryGateway and Address return null, and PreferredLifetime returns 0, when the
		/// major version is 5 or lower.
		/// </summary>
		private bool isVistaOrLater = (Environment.OSVersion.Version.Major > 5);

		/// <summary>
		/// The size travels as uint to match the native signature and is cast back to int for
		/// ReAlloc and for the result check. Apart from that, the retry-once-on-111 pattern is the
		/// same as in the other filling constructors.
		/// </summary>
		internal NetworkInterfaceRecord() : base()
		{
			uint size = (uint)TotalSize;
			int returncode = (int)IpHelperNative.GetAdaptersAddresses(0u, 208u, IntPtr.Zero, this.Handle, ref size);
			if (returncode == 111)
			{
				ReAlloc((int)size);
				returncode = (int)IpHelperNative.GetAdaptersAddresses(0u, 208u, IntPtr.Zero, this.Handle, ref size);
			}
			if (returncode != 0)
				throw new nsoftware.Sys.Internal.Public.CSystemException(returncode);
		}

		internal NetworkInterfaceRecord(bool autoInit, IntPtr ptr) : base(false, ptr)
		{
			isVistaOrLater = (Environment.OSVersion.Version.Major > 5);
		}

		internal static int IndexOffset = 0;
		internal static int MetricOffset = IndexOffset + 4;
		internal static int NextOffset = MetricOffset + 4;
		internal static int AdapterNameOffset = NextOffset + PTR_SIZE;
		internal static int StatisticsOffset = AdapterNameOffset + PTR_SIZE;
		internal static int ExtraPointerOffset = StatisticsOffset + PTR_SIZE;
		internal static int ExtraPointer2Offset = ExtraPointerOffset + PTR_SIZE;
		internal static int ExtensionOffset = ExtraPointer2Offset + PTR_SIZE;
		internal static int SpareOffset1 = ExtensionOffset + PTR_SIZE;
		internal static int FriendlyNameOffset = SpareOffset1 + PTR_SIZE;
		internal static int SpareOffset2 = FriendlyNameOffset + PTR_SIZE;
		internal static int PhysicalAddressOffset = SpareOffset2 + PTR_SIZE;
		internal static int InterfaceTypeOffset = PhysicalAddressOffset + 8;
		internal static int OperStatusOffset = InterfaceTypeOffset + 4;
		internal static int SpareIntOffset = OperStatusOffset + 4;
		internal static int FlagsOffset = SpareIntOffset + 4;
		internal static int Spare2IntOffset = FlagsOffset + 4;
		internal static int MaskOffset = Spare2IntOffset + 4;
		internal static int ExtraBufferOffset = MaskOffset + 4;
		internal static int MulticastOffset = ExtraBufferOffset + 64;
		internal static int ReservedDataOffset = MulticastOffset + PTR_SIZE;
		internal static int ReservedLongOffset = ReservedDataOffset + 8;
		internal static int PrimaryGatewayOffset = ReservedLongOffset + 8;
		internal static int SecondaryGatewayOffset = PrimaryGatewayOffset + PTR_SIZE;
		internal static int SpareOffset3 = SecondaryGatewayOffset + PTR_SIZE;
		internal static int SpareIntOffset2 = SpareOffset3 + 4;
		internal static int PreferredLifetimeOffset = SpareIntOffset2 + 4;
		internal static int AddressOffset = PreferredLifetimeOffset + 8;
		/// <summary>
		/// AddressOffset is followed by a pointer and a 4-byte length, the pair ReadIPAddressAt
		/// expects, which is why the next offset adds PTR_SIZE + 4.
		/// </summary>
		internal static int ExtraAddressOffset = AddressOffset + PTR_SIZE + 4;
		internal static int SpareOffset4 = ExtraAddressOffset + PTR_SIZE;
		internal static int ExtraIntOffset = SpareOffset4 + PTR_SIZE;
		internal static int ExtraPointer3Offset = ExtraIntOffset + 4;
		internal static int ExtraOffset2 = ExtraPointer3Offset + PTR_SIZE;
		internal static int ExtraPointer4Offset = ExtraOffset2 + 4;
		/// <summary>
		/// Leaves a 130-byte inline name buffer; no getter reads it.
		/// </summary>
		internal static int NameBufferOffset = ExtraPointer4Offset + PTR_SIZE + 4;
		internal static int Spare5Offset = NameBufferOffset + 130;
		internal static int Spare6Offset = Spare5Offset + 4;
		internal static int Spare7Offset = Spare6Offset + 4;
		internal static int TotalSize = Spare7Offset + PTR_SIZE;

		#region " Properties"

		internal int Index
		{
			get
			{
				int indexVal = ReadInt32(IndexOffset);
				return indexVal;
			}
		}

		internal int Metric
		{
			get
			{
				int metricVal = ReadInt32(MetricOffset);
				return metricVal;
			}
		}

		internal NetworkInterfaceRecord Next
		{
			get
			{
				NetworkInterfaceRecord nextVal = ReadInterfaceRecord(ReadIntPtr(NextOffset));
				return nextVal;
			}
		}

		internal string AdapterName
		{
			get
			{
				string adapterNameVal = ReadPCHARString(AdapterNameOffset);
				return adapterNameVal;
			}
		}

		internal InterfaceStatistics Statistics
		{
			get
			{
				InterfaceStatistics statisticsVal = ReadInterfaceStatistics(ReadIntPtr(StatisticsOffset));
				return statisticsVal;
			}
		}

		internal AddrInfo Extension
		{
			get
			{
				AddrInfo extensionVal = ReadGatewayRecord(ReadIntPtr(ExtensionOffset));
				return extensionVal;
			}
		}

		internal string FriendlyName
		{
			get
			{
				string friendlyNameVal = ReadPWCHARString(FriendlyNameOffset);
				return friendlyNameVal;
			}
		}

		/// <summary>
		/// Always returns 8 bytes, the full slot, whatever part of it holds a meaningful address.
		/// </summary>
		internal byte[] PhysicalAddress
		{
			get
			{
				byte[] physicalAddressVal = ReadBString(PhysicalAddressOffset, 8);
				return physicalAddressVal;
			}
		}

		internal int InterfaceType
		{
			get
			{
				int interfaceTypeVal = ReadInt32(InterfaceTypeOffset);
				return interfaceTypeVal;
			}
		}

		internal int OperStatus
		{
			get
			{
				int operStatusVal = ReadInt32(OperStatusOffset);
				return operStatusVal;
			}
		}

		internal int Flags
		{
			get
			{
				int flagsVal = ReadInt32(FlagsOffset);
				return flagsVal;
			}
		}

		/// <summary>
		/// Reads 16 consecutive Int32 values, 64 bytes in all, starting at MaskOffset; index i is
		/// at MaskOffset + 4 * i.
		/// </summary>
		internal int[] Mask
		{
			get
			{
				int[] maskVal = new int[16];
				for (int i = 0; i < 16; i++)
				{
					maskVal[i] = ReadInt32(MaskOffset + i * 4);
				}
				return maskVal;
			}
		}

		internal AddrInfoEx Multicast
		{
			get
			{
				AddrInfoEx multicastVal = ReadMulticastRecord(ReadIntPtr(MulticastOffset));
				return multicastVal;
			}
		}

		internal AddrInfo PrimaryGateway
		{
			get
			{
				AddrInfo primaryGatewayVal = isVistaOrLater ? ReadGatewayRecord(ReadIntPtr(PrimaryGatewayOffset)) : null;
				return primaryGatewayVal;
			}
		}

		internal AddrInfo SecondaryGateway
		{
			get
			{
				AddrInfo secondaryGatewayVal = isVistaOrLater ? ReadGatewayRecord(ReadIntPtr(SecondaryGatewayOffset)) : null;
				return secondaryGatewayVal;
			}
		}

		internal int PreferredLifetime
		{
			get
			{
				int preferredLifetimeVal = isVistaOrLater ? ReadInt32(PreferredLifetimeOffset) : 0;
				return preferredLifetimeVal;
			}
		}

		internal IPAddress Address
		{
			get
			{
				IPAddress addressVal = isVistaOrLater ? ReadIPAddressAt(AddressOffset) : null;
				return addressVal;
			}
		}

		#endregion
	}

	/// <summary>
	/// Despite the name, it is built like the other linked records: Next is followed through a
	/// pointer, Address uses the pointer/length pair at AddressOffset, and two counters are read.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class InterfaceStatistics : NativeRecord2
	{
		protected override int Size { get { return TotalSize; } }

		internal InterfaceStatistics(bool autoInit, IntPtr ptr) : base(autoInit, ptr) {}

		internal static int ReservedOffset = 0;
		internal static int IndexOffset = ReservedOffset + 4;
		internal static int NextOffset = IndexOffset + 4;
		internal static int AddressOffset = NextOffset + PTR_SIZE;
		/// <summary>
		/// AddressOffset reserves PTR_SIZE + 4 for the address pointer and its Int32 length.
		/// </summary>
		internal static int SpareOffset = AddressOffset + PTR_SIZE + 4;
		internal static int ReservedLongOffset = SpareOffset + 4;
		internal static int PacketsOffset = ReservedLongOffset + 4;
		internal static int ReceivedOffset = PacketsOffset + 4;
		internal static int ErrorsOffset = ReceivedOffset + 4;
		internal static int SentOffset = ErrorsOffset + 4;
		internal static int DropsOffset = SentOffset + 4;
		internal static int TotalSize = DropsOffset + 4;

		#region " Properties"

		internal InterfaceStatistics Next
		{
			get
			{
				InterfaceStatistics nextVal = ReadInterfaceStatistics(ReadIntPtr(NextOffset));
				return nextVal;
			}
		}

		internal IPAddress Address
		{
			get
			{
				IPAddress addressVal = ReadIPAddressAt(AddressOffset);
				return addressVal;
			}
		}

		/// <summary>
		/// Reads a 4-byte field and widens it to ulong, so the value never exceeds 4,294,967,295.
		/// </summary>
		internal ulong BytesReceived
		{
			get
			{
				ulong bytesReceivedVal = (ulong)ReadLong(ReceivedOffset, 4);
				return bytesReceivedVal;
			}
		}

		internal ulong BytesSent
		{
			get
			{
				ulong bytesSentVal = (ulong)ReadLong(SentOffset, 4);
				return bytesSentVal;
			}
		}

		#endregion
	}

	/// <summary>
	/// Offsets only, with no getters. With PTR_SIZE 8: Family 0, Port 4, Address 8, Extra 16 and
	/// TotalSize 28.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class SocketAddressLayout : NativeRecord2
	{
		protected override int Size { get { return TotalSize; } }

		internal static int FamilyOffset = 0;
		internal static int PortOffset = FamilyOffset + 4;
		internal static int AddressOffset = PortOffset + 4;
		internal static int ExtraOffset = AddressOffset + PTR_SIZE;
		internal static int TotalSize = ExtraOffset + PTR_SIZE + 4;
	}

	/// <summary>
	/// Offsets only, with no getters. With PTR_SIZE 8: Header 0, Length 4, Data 8, Trailer 16 and
	/// TotalSize 28.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class DescriptorLayout : NativeRecord2
	{
		protected override int Size { get { return TotalSize; } }

		internal static int HeaderOffset = 0;
		internal static int LengthOffset = HeaderOffset + 4;
		internal static int DataOffset = LengthOffset + 4;
		internal static int TrailerOffset = DataOffset + PTR_SIZE;
		internal static int TotalSize = TrailerOffset + PTR_SIZE + 4;
	}
	#endregion

}

/*
 * Gives managed views over fixed-layout native memory blocks. Each class derives from
 * NativeRecord2, computes byte positions in static offset fields, reports the total through Size,
 * and reads or writes fields at those offsets through base helpers. ResultRecord and HostNameList
 * fill their own buffer by calling an IpHelperNative function: the call is retried once after
 * growing the buffer, and any remaining error is thrown. Linked records follow the pointer stored
 * at NextOffset to get the next wrapper. Address writes pass from SockAddrRecord to SockAddrHolder
 * and then to Ipv4Address or Ipv6Address, and all of these views start at the same memory.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class AddrInfo : NativeRecord2
	{
		/// <summary>
		/// Reports the layout total computed by the static offsets, so Size changes whenever a
		/// field offset changes.
		/// </summary>
		protected override int Size
		{
			get
			{
				int result = StructSize;
				return result;
			}
		}

		internal AddrInfo(bool ownsMemory, IntPtr pointer) : base(ownsMemory, pointer)
		{
		}

		/// <summary>
		/// Reads the pointer stored at NextOffset and wraps it through ReadGatewayRecord, so a
		/// chain is walked by calling Next on each returned record in turn.
		/// </summary>
		[SpecialName]
		internal AddrInfo Next()
		{
			AddrInfo result = this.ReadGatewayRecord(this.ReadIntPtr(NextOffset));
			return result;
		}

		[SpecialName]
		internal IPAddress Address()
		{
			IPAddress result = this.ReadIPAddressAt(AddressOffset);
			return result;
		}

		/// <summary>
		/// Offsets are cumulative. With an 8-byte PTR_SIZE, Family is 4, Next is 8, Address is 16
		/// and StructSize is 28. Static initializers run in declaration order, so a field must stay
		/// below every field it references.
		/// </summary>
		internal static int FlagsOffset = 0;
		internal static int FamilyOffset = FlagsOffset + 4;
		internal static int NextOffset = FamilyOffset + 4;
		internal static int AddressOffset = NextOffset + nsoftware.Sys.Internal.Public.StructBase.PTR_SIZE;
		internal static int StructSize = AddressOffset + nsoftware.Sys.Internal.Public.StructBase.PTR_SIZE + 4;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class AddrInfoEx : NativeRecord2
	{
		protected override int Size
		{
			get
			{
				int result = StructSize;
				return result;
			}
		}

		internal AddrInfoEx(bool ownsMemory, IntPtr pointer) : base(ownsMemory, pointer)
		{
		}

		/// <summary>
		/// Follows the pointer at NextOffset in the same way as AddrInfo.Next, but wraps it through
		/// ReadMulticastRecord.
		/// </summary>
		[SpecialName]
		internal AddrInfoEx Next()
		{
			AddrInfoEx result = this.ReadMulticastRecord(this.ReadIntPtr(NextOffset));
			return result;
		}

		[SpecialName]
		internal IPAddress Address()
		{
			IPAddress result = this.ReadIPAddressAt(AddressOffset);
			return result;
		}

		/// <summary>
		/// With an 8-byte PTR_SIZE, Next is 8, Address is 16, AddressLength is 28 (Address plus one
		/// pointer plus 4) and StructSize is 32.
		/// </summary>
		internal static int FlagsOffset = 0;
		internal static int FamilyOffset = FlagsOffset + 4;
		internal static int NextOffset = FamilyOffset + 4;
		internal static int AddressOffset = NextOffset + nsoftware.Sys.Internal.Public.StructBase.PTR_SIZE;
		internal static int AddressLengthOffset = AddressOffset + nsoftware.Sys.Internal.Public.StructBase.PTR_SIZE + 4;
		internal static int StructSize = AddressLengthOffset + 4;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class NameBuffer : NativeRecord2
	{
		protected override int Size
		{
			get
			{				
				int result = StructSize;				
				return result;
			}
		}

		/// <summary>
		/// A pointer-sized header is followed by a 256-byte name area, so an 8-byte PTR_SIZE gives
		/// a StructSize of 264.
		/// </summary>
		internal static int HeaderOffset = 0;
		internal static int NameOffset = HeaderOffset + nsoftware.Sys.Internal.Public.StructBase.PTR_SIZE;
		internal static int StructSize = NameOffset + 256;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class ResultRecord : NativeRecord2
	{
		protected override int Size
		{
			get
			{				
				int result = StructSize;				
				return result;
			}
		}

		/// <summary>
		/// The buffer starts at StructSize bytes and is passed to GetNetworkParams. The call writes
		/// back a size through the ref argument.
		/// </summary>
		internal ResultRecord()
		{
			int size = StructSize;
			int error = IpHelperNative.GetNetworkParams(this.Handle, ref size);
			// On error 111 the buffer is grown to the size reported by the call, and the call is
			// made one more time.
			bool flag = error == 111;
			if (flag)
			{
                ReAlloc(size);
                error = IpHelperNative.GetNetworkParams(this.Handle, ref size);
			}
			// Any nonzero error, whether from the first call or the retry, throws. A constructed
			// ResultRecord therefore always holds a successful result.
			flag = error != 0;
			if (flag)
			{
				throw new CSystemException(error);
			}
		}

		[SpecialName]
		internal string CanonicalName()
		{
			// The read is bounded by the gap to the next field, which is 132 bytes here (a
			// 128-byte area plus 4).
			string result = ReadCString(CanonicalNameOffset, AliasOffset - CanonicalNameOffset);			
			return result;
		}

		[SpecialName]
		internal string Alias()
		{
			string result = ReadCString(AliasOffset, NextOffset - AliasOffset);			
			return result;
		}

		[SpecialName]
		internal AddressInfoNode NextEntry()
		{
			// NextEntry follows a pointer stored at NextOffset. Detail below reads an
			// AddressInfoNode stored inline at DetailOffset.
			AddressInfoNode result = this.ReadAddressInfo(this.ReadIntPtr(NextOffset));			
			return result;
		}

		[SpecialName]
		internal AddressInfoNode Detail()
		{
			AddressInfoNode result = this.ReadAddressInfoAt(DetailOffset);			
			return result;
		}

		[SpecialName]
		internal int Flags()
		{
			int result = this.ReadInt32(FlagsOffset);			
			return result;
		}

		[SpecialName]
		internal string Description()
		{
			string result = ReadCString(DescriptionOffset, TruncatedOffset - DescriptionOffset);			
			return result;
		}

		[SpecialName]
		internal bool IsTruncated()
		{
			bool result = this.ReadInt32(TruncatedOffset) != 0;			
			return result;
		}

		[SpecialName]
		internal bool IsCanonical()
		{
			bool result = this.ReadInt32(CanonicalOffset) != 0;			
			return result;
		}

		[SpecialName]
		internal bool HasMore()
		{
			bool result = this.ReadInt32(HasMoreOffset) != 0;			
			return result;
		}

		/// <summary>
		/// AliasOffset is 132 and NextOffset is 264. FlagsOffset depends on
		/// AddressInfoNode.TotalSize, so changing that layout moves every later field.
		/// </summary>
		internal static int CanonicalNameOffset = 0;
		internal static int AliasOffset = CanonicalNameOffset + 128 + 4;
		internal static int NextOffset = AliasOffset + 128 + 4;
		internal static int DetailOffset = NextOffset + nsoftware.Sys.Internal.Public.StructBase.PTR_SIZE;
		internal static int FlagsOffset = DetailOffset + AddressInfoNode.TotalSize;
		internal static int DescriptionOffset = FlagsOffset + 4;
		/// <summary>
		/// Description reads up to 260 bytes, the span between DescriptionOffset and
		/// TruncatedOffset.
		/// </summary>
		internal static int TruncatedOffset = DescriptionOffset + 256 + 4;
		internal static int CanonicalOffset = TruncatedOffset + 4;
		internal static int HasMoreOffset = CanonicalOffset + 4;
		internal static int StructSize = HasMoreOffset + 4;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class HostNameEntry : NativeRecord2
	{
		protected override int Size
		{
			get
			{				
				int result = StructSize;				
				return result;
			}
		}

		internal HostNameEntry(bool ownsMemory, IntPtr pointer) : base(ownsMemory, pointer)
		{
		}

		[SpecialName]
		internal string Name()
		{
			// Reads up to 256 bytes, from NameOffset to the end of the record. Unlike the other
			// ReadCString calls in this code, it passes false as the third argument.
			string result = ReadCString(NameOffset, StructSize - NameOffset, false);			
			return result;
		}

		/// <summary>
		/// The layout is Index at 0, Name at 4 and StructSize 260.
		/// </summary>
		internal static int IndexOffset = 0;
		internal static int NameOffset = IndexOffset + 4;
		internal static int StructSize = NameOffset + 256;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class HostNameList : NativeRecord2
	{
		/// <summary>
		/// The buffer starts at StructSize bytes and is passed to GetInterfaceInfo, which writes
		/// back a size through the ref argument.
		/// </summary>
		internal HostNameList()
		{
			int size = StructSize;
			int error = IpHelperNative.GetInterfaceInfo(this.Handle, ref size);
			// On error 122 the buffer is grown to the reported size and the call is made once
			// more. Any other nonzero result throws.
			bool flag = error == 122;
			if (flag)
			{
                ReAlloc(size);
                error = IpHelperNative.GetInterfaceInfo(this.Handle, ref size);
			}
			flag = error != 0;
			if (flag)
			{
				throw new CSystemException(error);
			}
			// The array length is the count read at CountOffset. A count of 0 leaves an empty
			// array, and Count then returns 0.
			this.entries = new HostNameEntry[this.ReadInt32(CountOffset)];
			long baseAddress = Diagnostics.X(ref this.Handle, 7, 42) + (long)EntriesOffset;
			for (int i = 0; i < this.entries.Length; i++)
			{
				// Entries sit back to back, HostNameEntry.StructSize apart. For example, entry 2
				// lies 520 bytes past the first entry's address. Each entry is created with
				// ownsMemory false.
				IntPtr entryPointer = new IntPtr(baseAddress + (long)(i * HostNameEntry.StructSize));
				this.entries[i] = new HostNameEntry(false, entryPointer);
				string name = this.entries[i].Name();
			}
		}

		protected override int Size
		{
			get
			{
				int result = StructSize;
				return result;
			}
		}

		[SpecialName]
		internal int Count()
		{
			int result = this.entries.Length;
			return result;
		}

		[SpecialName]
		internal HostNameEntry[] Entries()
		{
			HostNameEntry[] result = this.entries;
			return result;
		}

		private HostNameEntry[] entries = new HostNameEntry[0];

		internal static int CountOffset = 0;
		internal static int EntriesOffset = CountOffset + 4;
		/// <summary>
		/// StructSize is 264, enough for the count and one entry. Longer lists depend on the
		/// grow-and-retry path in the constructor.
		/// </summary>
		internal static int StructSize = EntriesOffset + HostNameEntry.StructSize;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class Ipv4Address : NativeRecord2
	{
		internal Ipv4Address(IntPtr pointer) : base(false, pointer)
		{
		}

		protected override int Size
		{
			get
			{				
				int result = StructSize;				
				return result;
			}
		}

		[SpecialName]
		internal void Address(IPAddress address)
		{
			// Writes the address bytes at AddressOffset 4. The byte count comes from
			// CSystemTime.SmallerOf applied to the array length and 4. Family and port are left
			// untouched.
			byte[] array = NetworkHelpers.GetAddressBytes(address, 7, 100);
			this.WriteBString(AddressOffset, array, CSystemTime.SmallerOf(array.Length, 4, 339, 327));
		}

		/// <summary>
		/// The layout is Family at 0, Port at 2, Address at 4 and padding at 8, for a StructSize of
		/// 16.
		/// </summary>
		internal static int FamilyOffset = 0;
		internal static int PortOffset = FamilyOffset + 2;
		internal static int AddressOffset = PortOffset + 2;
		internal static int PaddingOffset = AddressOffset + 4;
		internal static int StructSize = PaddingOffset + 8;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class Ipv6Address : NativeRecord2
	{
		internal Ipv6Address(IntPtr pointer) : base(false, pointer)
		{
		}

		protected override int Size
		{
			get
			{				
				int result = StructSize;				
				return result;
			}
		}

		[SpecialName]
		internal void Address(IPAddress address)
		{
			byte[] array = NetworkHelpers.GetAddressBytes(address, 7, 100);
			this.WriteBString(AddressOffset, array, CSystemTime.SmallerOf(array.Length, 16, 339, 327));
			// ScopeId is a long, and the unchecked cast keeps only its low 32 bits.
			this.WriteInt32(ScopeIdOffset, (int)address.ScopeId);
		}

		/// <summary>
		/// The layout is Family at 0, Port at 2, FlowInfo at 4, Address at 8 and ScopeId at 24, for
		/// a StructSize of 28.
		/// </summary>
		internal static int FamilyOffset = 0;
		internal static int PortOffset = FamilyOffset + 2;
		internal static int FlowInfoOffset = PortOffset + 2;
		internal static int AddressOffset = FlowInfoOffset + 4;
		internal static int ScopeIdOffset = AddressOffset + 16;
		internal static int StructSize = ScopeIdOffset + 4;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class SockAddrHolder : NativeRecord2
	{
		internal SockAddrHolder(IntPtr pointer) : base(false, pointer)
		{
		}

		protected override int Size
		{
			get
			{				
				int result = StructSize;				
				return result;
			}
		}

		[SpecialName]
		internal Ipv4Address Ipv4()
		{
			Ipv4Address result = new Ipv4Address(this.ReadStruct(Ipv4Offset, Ipv4Address.StructSize));			
			return result;
		}

		[SpecialName]
		internal Ipv6Address Ipv6()
		{
			Ipv6Address result = new Ipv6Address(this.ReadStruct(Ipv6Offset, Ipv6Address.StructSize));			
			return result;
		}

		[SpecialName]
		internal void Address(IPAddress address)
		{
			// The family is written first because the IPv4 and IPv6 writers never set it. For any
			// family other than those two, only this field is written.
			this.WriteInt16(FamilyOffset, (short)CipherFactory.GetAddressFamily(address, 7, 68));
			AddressFamily addressFamily = CipherFactory.GetAddressFamily(address, 339, 272);
			if (addressFamily == AddressFamily.InterNetwork)
			{
				this.Ipv4().Address(address);
			}
			else if (addressFamily == AddressFamily.InterNetworkV6)
			{
				this.Ipv6().Address(address);
			}
		}

		/// <summary>
		/// Every view starts at offset 0, so they overlay the same bytes. StructSize is taken from
		/// the larger IPv6 layout, which is 28 bytes.
		/// </summary>
		internal static int FamilyOffset = 0;
		internal static int Ipv4Offset = 0;
		internal static int Ipv6Offset = 0;
		internal static int StructSize = Ipv6Address.StructSize;
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class SockAddrRecord : NativeRecord2
	{
		protected override int Size
		{
			get
			{				
				int result = StructSize;				
				return result;
			}
		}

		[SpecialName]
		internal SockAddrHolder Header()
		{
			SockAddrHolder result = new SockAddrHolder(this.ReadStruct(HeaderOffset, SockAddrHolder.StructSize));			
			return result;
		}

		[SpecialName]
		internal void Address(IPAddress address)
		{
			// Delegates to a SockAddrHolder over the header at offset 0, which writes the family
			// and then the family-specific fields.
			this.Header().Address(address);
		}

		[SpecialName]
		internal void ReadAddressInfoAt(int scopeId)
		{
			this.WriteInt32(ScopeIdOffset, scopeId);
		}

		[SpecialName]
		internal byte[] Data()
		{
			// Reads the number of bytes stored at DataLengthOffset, starting at DataOffset. The
			// span between those two offsets is 32 bytes.
			byte[] result = this.ReadBString(DataOffset, this.DataLength());			
			return result;
		}

		[SpecialName]
		internal int DataLength()
		{
			int result = this.ReadInt32(DataLengthOffset);			
			return result;
		}

		/// <summary>
		/// ScopeId is at 28, Reserved at 32, Data at 40, DataLength at 72, Flags at 76, Port at 80
		/// and padding at 82, for a StructSize of 86.
		/// </summary>
		internal static int HeaderOffset = 0;
		internal static int ScopeIdOffset = HeaderOffset + SockAddrHolder.StructSize;
		internal static int ReservedOffset = ScopeIdOffset + 4;
		internal static int DataOffset = ReservedOffset + 8;
		internal static int DataLengthOffset = DataOffset + 32;
		internal static int FlagsOffset = DataLengthOffset + 4;
		internal static int PortOffset = FlagsOffset + 4;
		internal static int PaddingOffset = PortOffset + 2;
		internal static int StructSize = PaddingOffset + 4;
	}
}

/*
 * Looks up Winsock service database entries by name or by port and turns the native servent
 * records into managed values. Each lookup wraps its native call in WSAStartup and WSACleanup, so
 * callers need no earlier setup. The returned pointer is turned into a servent before cleanup
 * runs. JoinAliases and ReadAnsiString read the alias strings that a servent points to, and
 * GetSubKeys lists registry subkey names.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class WinsockServices
	{
		[DllImport("Ws2_32.dll", EntryPoint = "WSAStartup")]
		private static extern int WSAStartup(ushort versionRequested, IntPtr data);

		[DllImport("Ws2_32.dll", EntryPoint = "WSACleanup")]
		private static extern int WSACleanup();

		[DllImport("Ws2_32.dll", EntryPoint = "getservbyname")]
		private static extern IntPtr GetServByName(string name, string protocol);

		[DllImport("Ws2_32.dll", EntryPoint = "getservbyport")]
		private static extern IntPtr GetServByPort(short port, string protocol);

		[DllImport("Ws2_32.dll", EntryPoint = "WSAGetLastError")]
		private static extern int WSAGetLastError();

		internal static servent GetServEntryByName(string name, string protocol)
		{
			servent result;
			WsaData wsaData = new WsaData();
			// 257 is 0x0101, which requests Winsock version 1.1.
			ushort wVersionRequired = 257;
			int error = WinsockServices.WSAStartup(wVersionRequired, (IntPtr)(StructBase)wsaData);
			if (error != 0)
			{
				throw new CSystemException(WinsockServices.WSAGetLastError());
			}
			// Stays at its default unless the pointer check below passes, so a lookup that returns
			// a null pointer yields an empty servent.
			servent entry = default(servent);
			try
			{
				IntPtr entryPointer = WinsockServices.GetServByName(name, protocol);
				if (!FramedStage.AreEqual(entryPointer, IntPtr.Zero, 974, 971))
				{
					entry = (servent)HashtableAccessor.ToStructure(entryPointer, EncryptorBase.ResolveType(typeof(servent).TypeHandle, 321, 277), 430, 496);
					entry.port = KeyLabelPair.NetworkToHost(entry.port, 746, 735);
				}
				result = entry;
			}
			finally
			{
				// Runs even if the lookup or the conversion throws, so each successful WSAStartup
				// is paired with one WSACleanup.
				WinsockServices.WSACleanup();
			}
			return result;
		}

		internal static servent GetServEntryByPort(int port, string protocol)
		{
			servent result;
			WsaData wsaData = new WsaData();
			ushort wVersionRequired = 257;
			int error = WinsockServices.WSAStartup(wVersionRequired, (IntPtr)(StructBase)wsaData);
			if (error != 0)
			{
				throw new CSystemException(WinsockServices.WSAGetLastError());
			}
			servent entry = default(servent);
			try
			{
				// The port is narrowed to short and passed through ToNetworkOrderShort, because
				// getservbyport takes the port in network byte order.
				IntPtr entryPointer = WinsockServices.GetServByPort(XteaCryptoTransform.ToNetworkOrderShort((short)port, 159, 202), protocol);
				if (!FramedStage.AreEqual(entryPointer, IntPtr.Zero, 767, 762))
				{
					entry = (servent)HashtableAccessor.ToStructure(entryPointer, EncryptorBase.ResolveType(typeof(servent).TypeHandle, 260, 336), 682, 756);
				}
				result = entry;
			}
			finally
			{
				WinsockServices.WSACleanup();
			}
			return result;
		}

		internal static string JoinAliases(servent entry)
		{
			string result;
			// The aliases field points to an array of string pointers that ends with a null slot.
			// If the array pointer is itself null, a fixed string is returned.
			if (!FramedStage.AreEqual(ChunkReader.ToIntPtr(entry.aliases, 10, 62), IntPtr.Zero, 351, 346))
			{
				IntPtr cursor = ChunkReader.ToIntPtr(entry.aliases, 178, 134);
				IntPtr alias = RasInterop.ReadPointerAt(cursor, 770, 835);
				string text = StringDecryptor.DecodeString4(748154502);
				while (alias != IntPtr.Zero)
				{
					// Picks one of two strings depending on whether text is still empty, so the
					// first alias gets a different prefix from the ones after it.
					text = FramedStage.Concat(text, (StringLengthHelper.GetLength(text, 866, 871) > 0) ? StringDecryptor.DecodeString2(838501872) : StringDecryptor.DecryptString2(2062723258), 212, 209);
					text = FramedStage.Concat(text, WinsockServices.ReadAnsiString(alias), 735, 730);
					// Moves one slot forward by the size GetPointerSize returns. The loop stops at
					// the null slot.
					cursor = new IntPtr(cursor.ToInt64() + CSystemTime.GetPointerSize(568, 581));
					alias = Marshal.ReadIntPtr(cursor);
				}
				result = text;
			}
			else
			{
				result = StringDecryptor.Decode(1153487716);
			}
			return result;
		}

		protected static string ReadAnsiString(IntPtr pointer)
		{
			int length = 0;
			// Counts bytes up to the terminating zero. For the bytes 't','c','p',0 the length is
			// 3, and the zero is not copied.
			while (HmacVariantA.ReadByteAt(pointer, length, 588, 578) != 0)
			{
				length++;
			}
			byte[] bytes = new byte[length];
			RecordSession.CopyFromUnmanaged(pointer, bytes, 0, length, 505, 506);
			string result = SMIMECryptProv.GetAsciiEncoding(323, 270).GetString(bytes, 0, bytes.Length);
			return result;
		}

		public WinsockServices()
		{
		}

		internal static string[] GetSubKeys(RegistryKey key, int first, int second)
		{
			// Spins until second XOR first equals 14, then returns the names of key's direct
			// subkeys.
			while ((second ^ first) != 14)
			{
			}
			return key.GetSubKeyNames();
		}
	}
}

/*
 * Wraps Win32 native calls for local memory, performance counters, the last-error value, system
 * message text and qWAVE socket QoS flows. At run time it picks the Kernel32.dll or coredll.dll
 * entry point based on the platform value from FrameCodec.GetPlatformId. Most wrappers throw
 * SystemException on any other platform, while the counter readers return false instead.
 * ConfigureSocketQos combines the QoS helpers: it creates a QoS handle on first use, detaches the
 * previous socket's flow and attaches the new socket, keeping the handle and flow id in
 * caller-owned ref variables. Failures report the last Win32 error, which FormatErrorMessage turns
 * into readable text.
 */
using System;
using System.Web;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Management.Automation;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace App.Text{
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class NativeQos{
		/// <summary>
		/// Mirrors the native QOS_VERSION layout of two 16-bit fields; ConfigureSocketQos fills it
		/// with 1.0 before QOSCreateHandle.
		/// </summary>
		internal struct QosVersion
		{
			public ushort MajorVersion;

			public ushort MinorVersion;
		}

		/// <summary>
		/// LocalAlloc flag that zero-fills the block, so AllocateLocalMemory always hands out
		/// cleared memory.
		/// </summary>
		private const int LMEM_ZEROINIT = 0x40;
		/// <summary>
		/// Combines the FormatMessage flags FROM_SYSTEM, IGNORE_INSERTS and ALLOCATE_BUFFER, so the
		/// text comes from the system table and insert markers are left unexpanded.
		/// </summary>
		private const int FORMAT_MESSAGE_SYSTEM_FLAGS = 0x1300;

		[DllImport("Kernel32.dll", EntryPoint="LocalAlloc")]
		private static extern IntPtr Kernel32LocalAlloc(int flags, int size);
		/// <summary>
		/// Each native function is declared twice, once per system library; P/Invoke resolves a DLL
		/// only on the first call to its import, so the library for the other platform never has to
		/// exist.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint="LocalAlloc")]
		private static extern IntPtr CoreDllLocalAlloc(int flags, int size);
		[DllImport("Kernel32.dll", EntryPoint="LocalFree")]
		private static extern IntPtr Kernel32LocalFree(IntPtr memory);
		[DllImport("coredll.dll", EntryPoint="LocalFree")]
		private static extern IntPtr CoreDllLocalFree(IntPtr memory);
		[DllImport("Kernel32.dll", EntryPoint="QueryPerformanceCounter")]
		private static extern bool Kernel32QueryPerformanceCounter(ref long counter);
		[DllImport("coredll.dll", EntryPoint="QueryPerformanceCounter")]
		private static extern bool CoreDllQueryPerformanceCounter(ref long counter);
		[DllImport("Kernel32.dll", EntryPoint="QueryPerformanceFrequency")]
		private static extern bool Kernel32QueryPerformanceFrequency(ref long frequency);
		[DllImport("coredll.dll", EntryPoint="QueryPerformanceFrequency")]
		private static extern bool CoreDllQueryPerformanceFrequency(ref long frequency);
		[DllImport("Kernel32.dll", EntryPoint="GetLastError")]
		private static extern int Kernel32GetLastError();
		[DllImport("coredll.dll", EntryPoint="GetLastError")]
		private static extern int CoreDllGetLastError();
		[DllImport("Kernel32.dll", EntryPoint="SetLastError")]
		private static extern void Kernel32SetLastError(int errorCode);
		[DllImport("coredll.dll", EntryPoint="SetLastError")]
		private static extern void CoreDllSetLastError(int errorCode);

		[DllImport("Kernel32.dll", CharSet=CharSet.Auto, EntryPoint="FormatMessage")]
		private static extern int Kernel32FormatMessage(int flags, IntPtr source, int messageId, int languageId, ref string buffer, int size, IntPtr arguments);
		[DllImport("coredll.dll", CharSet=CharSet.Auto, EntryPoint="FormatMessage")]
		private static extern int CoreDllFormatMessage(int flags, IntPtr source, int messageId, int languageId, ref string buffer, int size, IntPtr arguments);
		/// <summary>
		/// The qwave.dll imports are reached only through the QoS wrappers below, which check the
		/// platform and version before calling them.
		/// </summary>
		[DllImport("qwave.dll", CharSet=CharSet.Auto, EntryPoint="QOSCreateHandle")]
		private static extern bool QosCreateHandle(ref QosVersion version, ref IntPtr qosHandle);
		[DllImport("qwave.dll", CharSet=CharSet.Auto, EntryPoint="QOSCloseHandle")]
		private static extern bool QosCloseHandle(IntPtr qosHandle);
		[DllImport("qwave.dll", CharSet=CharSet.Auto, EntryPoint="QOSAddSocketToFlow")]
		private static extern bool QosAddSocketToFlow(IntPtr qosHandle, IntPtr socket, byte[] destination, short trafficType, int flags, ref int flowId);
		[DllImport("qwave.dll", CharSet=CharSet.Auto, EntryPoint="QOSRemoveSocketFromFlow")]
		private static extern bool QosRemoveSocketFromFlow(IntPtr qosHandle, IntPtr socket, int flowId, int flags);

		/// <summary>
		/// Returns LocalAlloc's pointer as is, with IntPtr.Zero meaning the allocation failed;
		/// callers must test it and release the block with FreeLocalMemory.
		/// </summary>
		internal static IntPtr AllocateLocalMemory(int size)
		{
			IntPtr memory;
			switch (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(606, 579), 634, 614))
			{
			case PlatformID.Win32NT:
				memory = Kernel32LocalAlloc(LMEM_ZEROINIT, size);
				break;
			case PlatformID.WinCE:
				memory = CoreDllLocalAlloc(LMEM_ZEROINIT, size);
				break;
			default:
				throw new SystemException(string.Format(StringDecryptor.DecodeString(1698793358), EnvironmentProbe.GetOsVersion(242, 239).ToString()));
			}
			return memory;
		}

		/// <summary>
		/// The ref parameter receives LocalFree's return value, so on success the caller's pointer
		/// ends up as IntPtr.Zero.
		/// </summary>
		internal static void FreeLocalMemory(ref IntPtr memory)
		{
			if (FramedStage.AreEqual(memory, IntPtr.Zero, 644, 642))
			{
				switch (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(675, 702), 448, 476))
				{
				case PlatformID.Win32NT:
					memory = Kernel32LocalFree(memory);
					break;
				case PlatformID.WinCE:
					memory = CoreDllLocalFree(memory);
					break;
				default:
					throw new SystemException(ErrorFormatter.J(StringDecryptor.DecodeString3(1452862040), NetworkHelpers.ToText(EnvironmentProbe.GetOsVersion(573, 544), 742, 651), 264, 295));
				}
			}
			// LocalFree returns the original handle when it fails, so any nonzero value here is
			// raised together with the last Win32 error code.
			if (memory != IntPtr.Zero)
			{
				throw new nsoftware.Sys.Internal.Public.CSystemException(GetLastWin32Error());
			}
		}

		/// <summary>
		/// On an unrecognised platform this returns false and leaves counter unchanged rather than
		/// throwing.
		/// </summary>
		internal static bool TryReadCounter(ref long counter)
		{
			bool result;
			switch (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(261, 280), 350, 322))
			{
			case PlatformID.Win32NT:
				result = Kernel32QueryPerformanceCounter(ref counter);
				break;
			case PlatformID.WinCE:
				result = CoreDllQueryPerformanceCounter(ref counter);
				break;
			default:
				result = false;
				break;
			}
			return result;
		}

		/// <summary>
		/// Gives ticks per second for TryReadCounter's values; for example, 3,000,000 ticks at a
		/// frequency of 10,000,000 is 0.3 seconds.
		/// </summary>
		internal static bool TryReadFrequency(ref long frequency)
		{
			bool result;
			switch (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(976, 973), 440, 420))
			{
			case PlatformID.Win32NT:
				result = Kernel32QueryPerformanceFrequency(ref frequency);
				break;
			case PlatformID.WinCE:
				result = CoreDllQueryPerformanceFrequency(ref frequency);
				break;
			default:
				result = false;
				break;
			}
			return result;
		}

		/// <summary>
		/// Callers must read this right after the failing native call, because any later native
		/// call on the same thread can overwrite the value.
		/// </summary>
		internal static int GetLastWin32Error()
		{
			int errorCode;
			switch (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(703, 674), 91, 71))
			{
			case PlatformID.Win32NT:
				errorCode = Kernel32GetLastError();
				break;
			case PlatformID.WinCE:
				errorCode = CoreDllGetLastError();
				break;
			default:
				throw new SystemException(string.Format(StringDecryptor.Decode(1153487684), EnvironmentProbe.GetOsVersion(932, 953).ToString()));
			}
			return errorCode;
		}

		internal static void SetLastWin32Error(int errorCode)
		{
			switch (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(1002, 1015), 695, 683))
			{
			case PlatformID.Win32NT:
				Kernel32SetLastError(errorCode);
				break;
			case PlatformID.WinCE:
				CoreDllSetLastError(errorCode);
				break;
			default:
				throw new SystemException(string.Format(StringDecryptor.DecodeString3(1452862041), EnvironmentProbe.GetOsVersion(136, 149).ToString()));
			}
		}

		/// <summary>
		/// Writes only when the code is nonzero, so an already clear state costs a single native
		/// read.
		/// </summary>
		internal static void ClearLastError()
		{
			if (GetLastWin32Error() != 0)
			{
				SetLastWin32Error(0);
			}
		}

		/// <summary>
		/// Returns the number of characters FormatMessage produced, or 0 on failure; the text comes
		/// back through the ref string.
		/// </summary>
		internal static int FormatSystemMessage(int flags, IntPtr source, int messageId, int languageId, ref string buffer, int size, IntPtr arguments)
		{
			int length;
			switch (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(824, 805), 167, 187))
			{
			case PlatformID.Win32NT:
				length = Kernel32FormatMessage(flags, source, messageId, languageId, ref buffer, size, arguments);
				break;
			case PlatformID.WinCE:
				length = CoreDllFormatMessage(flags, source, messageId, languageId, ref buffer, size, arguments);
				break;
			default:
				throw new SystemException(string.Format(StringDecryptor.DecodeString3(1452862042), EnvironmentProbe.GetOsVersion(285, 256).ToString()));
			}
			return length;
		}

		internal static bool TryCreateQosHandle(ref QosVersion version, ref IntPtr qosHandle)
		{
			bool supported;
			// QoS calls go ahead only when this version part is at least 6 and the platform is
			// Win32NT; otherwise a SystemException naming the OS version is thrown before
			// qwave.dll is called.
			if (RecordSession.GetVersionPart(ReflectionCryptoFactory.GetOsVersion(EnvironmentProbe.GetOsVersion(938, 951), 985, 936), 63, 82) < 6)
			{
				supported = false;
			}
			else
			{
				supported = FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(658, 655), 100, 120) == PlatformID.Win32NT;
			}
			if (!supported)
			{
				throw new SystemException(string.Format(StringDecryptor.DecryptString2(2062723225), Environment.OSVersion.ToString()));
			}
			return QosCreateHandle(ref version, ref qosHandle);
		}

		/// <summary>
		/// Uses the same gate as TryCreateQosHandle; a false result means the last Win32 error
		/// holds the reason.
		/// </summary>
		internal static bool TryCloseQosHandle(IntPtr qosHandle)
		{
			bool supported;
			if (RecordSession.GetVersionPart(ReflectionCryptoFactory.GetOsVersion(EnvironmentProbe.GetOsVersion(664, 645), 369, 256), 61, 80) < 6)
			{
				supported = false;
			}
			else
			{
				supported = FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(937, 948), 181, 169) == PlatformID.Win32NT;
			}
			if (!supported)
			{
				throw new SystemException(string.Format(StringDecryptor.DecodeString4(748154529), Environment.OSVersion.ToString()));
			}
			return QosCloseHandle(qosHandle);
		}

		internal static bool TryAddSocketToFlow(IntPtr qosHandle, Socket socket, SocketAddress destination, short trafficType, int flags, ref int flowId)
		{
			bool supported;
			if (RecordSession.GetVersionPart(ReflectionCryptoFactory.GetOsVersion(EnvironmentProbe.GetOsVersion(963, 990), 706, 691), 775, 874) < 6)
			{
				supported = false;
			}
			else
			{
				supported = FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(707, 734), 1016, 996) == PlatformID.Win32NT;
			}
			if (!supported)
			{
				throw new SystemException(ErrorFormatter.J(StringDecryptor.DecodeString(1698793393), NetworkHelpers.ToText(EnvironmentProbe.GetOsVersion(772, 793), 366, 259), 990, 1009));
			}
			// QOSAddSocketToFlow expects a native sockaddr, so the SocketAddress bytes are copied
			// one by one into an array sized by GetSocketAddressSize, and the array is marshaled
			// as a pointer to its first byte.
			byte[] addressBytes = new byte[AsyncOperationResult.GetSocketAddressSize(destination, 686, 677)];
			for (int i = 0; i < addressBytes.Length; i++)
			{
				addressBytes[i] = destination[i];
			}
			// flowId receives the identifier assigned by the native side, which
			// TryRemoveSocketFromFlow needs later.
			return QosAddSocketToFlow(qosHandle, socket.Handle, addressBytes, trafficType, flags, ref flowId);
		}

		internal static bool TryRemoveSocketFromFlow(IntPtr qosHandle, Socket socket, int flowId, int flags)
		{
			bool supported;
			if (RecordSession.GetVersionPart(ReflectionCryptoFactory.GetOsVersion(EnvironmentProbe.GetOsVersion(576, 605), 226, 147), 639, 530) < 6)
			{
				supported = false;
			}
			else
			{
				supported = FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(864, 893), 706, 734) == PlatformID.Win32NT;
			}
			if (!supported)
			{
				throw new SystemException(string.Format(StringDecryptor.DecryptString(1421193886), EnvironmentProbe.GetOsVersion(852, 841).ToString()));
			}
			return QosRemoveSocketFromFlow(qosHandle, socket.Handle, flowId, flags);
		}

		/// <summary>
		/// Both qosHandle and flowId persist across calls: the handle is created once and then
		/// reused, and flowId tracks the single socket currently attached.
		/// </summary>
		internal static void ConfigureSocketQos(Socket previousSocket, Socket socket, ref IntPtr qosHandle, short trafficType, ref int flowId)
		{
			// A traffic type of 0 means no QoS is wanted, so nothing is created, removed or added.
			if (trafficType == 0)
			{
				return;
			}
			if (FramedStage.AreEqual(qosHandle, IntPtr.Zero, 484, 481))
			{
				// Requests version 1.0, because MinorVersion stays 0 from default initialisation.
				QosVersion version = default(QosVersion);
				version.MajorVersion = 1;
				if (!TryCreateQosHandle(ref version, ref qosHandle))
				{
					throw new Exception(ErrorHelper.J(StringDecryptor.DecodeString3(1452862043), GetLastWin32Error(), StringDecryptor.DecryptString2(2062723224), 99, 67));
				}
			}
			// The old flow is dropped first and the result is ignored; resetting flowId keeps a
			// later call from removing it a second time.
			if (previousSocket != null && flowId != 0)
			{
				TryRemoveSocketFromFlow(qosHandle, previousSocket, flowId, 0);
				flowId = 0;
			}
			if (socket != null)
			{
				// The destination is the endpoint that FileReadStream.GetRemoteEndPoint returns
				// for this socket, serialized into a SocketAddress.
				bool added = TryAddSocketToFlow(qosHandle, socket, RecordSession.SerializeEndPoint(FileReadStream.GetRemoteEndPoint(socket, 359, 366), 83, 108), trafficType, 2, ref flowId);
				if (!added)
				{
					// Clearing flowId stops the failed attempt from being treated as an attached
					// flow by the next call.
					flowId = 0;
					throw new Exception(string.Concat(StringDecryptor.GetText(1768584967), GetLastWin32Error(), StringDecryptor.DecodeString4(748154530)));
				}
			}
		}

		internal static string GetLastErrorMessage()
		{
			return FormatErrorMessage(GetLastWin32Error());
		}

		internal static string FormatErrorMessage(int errorCode)
		{
			string message = StringDecryptor.DecryptString(1421193919);
			// Size 0 and language 0 leave the buffer size and the choice of language to the
			// system.
			int length = FormatSystemMessage(FORMAT_MESSAGE_SYSTEM_FLAGS, IntPtr.Zero, errorCode, 0, ref message, 0, IntPtr.Zero);
			if (message == null || length <= 0)
			{
				message = StringDecryptor.DecodeString2(838501839);
			}
			else
			{
				// System texts end in a line break, which is stripped by shrinking length; for
				// example, a 19-character text ending in CR LF is cut to 17 characters.
				while (NetworkHelpers.GetCharAt(message, length - 1, 158, 253) == '\r' || NetworkHelpers.GetCharAt(message, length - 1, 121, 26) == '\n')
				{
					length--;
				}
				message = Md4Hash.CutText(message, 0, length, 169, 130);
			}
			// Both the success and the fallback paths include the numeric code in the result.
			return string.Format(StringDecryptor.DecodeString(1698793392), message, errorCode);
		}

		/// <summary>
		/// A null pointer yields null rather than an empty array; otherwise exactly length bytes
		/// are copied, so length must fit inside the native block.
		/// </summary>
		internal static byte[] CopyMemoryToArray(IntPtr memory, int length)
		{
			byte[] result;
			if (!FramedStage.AreEqual(memory, IntPtr.Zero, 13, 8))
			{
				byte[] buffer = new byte[length];
				RecordSession.CopyFromUnmanaged(memory, buffer, 0, length, 758, 757);
				result = buffer;
			}
			else
			{
				result = null;
			}
			return result;
		}
	}
}

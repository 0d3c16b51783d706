namespace nsoftware.Sys.Internal.Public {
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Net.Sockets;
	using App.Text;

#pragma warning disable 162		// unreachable code avoid
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class NSSystem {
		public static IntPtr AllocHLocal(int size) {			return NativeQos.AllocateLocalMemory(size);
		}

		public static void ClearLastError() {			NativeQos.ClearLastError();
		}

		public static string FormatLastError() {			return NativeQos.GetLastErrorMessage();
		}

		public static string FormatMessage(int messageId) {			return NativeQos.FormatErrorMessage(messageId);
		}

		public static void FreeHLocal(ref IntPtr hMem) {			NativeQos.FreeLocalMemory(ref hMem);
		}

		public static int GetLastError() {			return NativeQos.GetLastWin32Error();
		}

		public static byte[] PtrToByteArray(IntPtr ptr, int size) {			return NativeQos.CopyMemoryToArray(ptr, size);
		}

		public static bool QueryPerformanceCounter(ref long lpPerformanceCount) {			return NativeQos.TryReadCounter(ref lpPerformanceCount);
		}

		public static bool QueryPerformanceFrequency(ref long lpFrequency) {			return NativeQos.TryReadFrequency(ref lpFrequency);
		}

		public static bool QOSCloseHandle(IntPtr hQOSHandle) {			return NativeQos.TryCloseQosHandle(hQOSHandle);
		}

		public static void UpdateQOS(Socket oldSocket, Socket newSocket, ref IntPtr hQOSHandle, short QOSTrafficType, ref int QOSLastFlowId) {			NativeQos.ConfigureSocketQos(oldSocket, newSocket, ref hQOSHandle, QOSTrafficType, ref QOSLastFlowId);
		}
	}
#pragma warning restore 162
}

/*
 * A static facade over NativeMethods in which each method forwards its arguments unchanged to one
 * NativeMethods call and returns its result. It covers local memory, last-error codes and text,
 * the performance counter and socket QoS handles. The by-ref parameters let NativeMethods update
 * the caller's own variables, such as the QoS handle and flow id that UpdateQOS carries from one
 * call to the next.
 */
namespace nsoftware.Sys.Internal.Public {
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Net.Sockets;
	using App.Text;
	using PowerShellServer.core;

#pragma warning disable 162		// unreachable code avoid
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class NSSystem {
		public static IntPtr AllocHLocal(int size) {			return NativeMethods.AllocHLocal(size);
		}

		public static void ClearLastError() {			NativeMethods.ClearLastError();
		}

		public static string FormatLastError() {			return NativeMethods.GetLastErrorMessage();
		}

		public static string FormatMessage(int messageId) {			return NativeMethods.GetErrorMessage(messageId);
		}

		public static void FreeHLocal(ref IntPtr hMem) {			NativeMethods.FreeHLocal(ref hMem);
		}

		public static int GetLastError() {			return NativeMethods.GetLastErrorCode();
		}

		public static byte[] PtrToByteArray(IntPtr ptr, int size) {			return NativeMethods.ReadLocalMemory(ptr, size);
		}

		/// <summary>
		/// The success flag is returned as a bool and the count is written into lpPerformanceCount;
		/// dividing a difference of counts by the value from QueryPerformanceFrequency gives
		/// seconds.
		/// </summary>
		public static bool QueryPerformanceCounter(ref long lpPerformanceCount) {			return NativeMethods.ReadPerformanceCounter(ref lpPerformanceCount);
		}

		public static bool QueryPerformanceFrequency(ref long lpFrequency) {			return NativeMethods.ReadPerformanceFrequency(ref lpFrequency);
		}

		public static bool QOSCloseHandle(IntPtr hQOSHandle) {			return NativeMethods.CloseQosHandle(hQOSHandle);
		}

		public static void UpdateQOS(Socket oldSocket, Socket newSocket, ref IntPtr hQOSHandle, short QOSTrafficType, ref int QOSLastFlowId) {			NativeMethods.SetSocketQos(oldSocket, newSocket, ref hQOSHandle, QOSTrafficType, ref QOSLastFlowId);
		}
	}
#pragma warning restore 162
}

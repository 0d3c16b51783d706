/*
 * Static wrappers over NativeTimeInterop that report the last error as a code or a formatted
 * message, and that read the system time into a SYSTEMTIME, which SystemTimeToFileTime can then
 * convert to a MYFILETIME.
 */
namespace nsoftware.Sys.Internal.Public {
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using App.Text;

#pragma warning disable 162			// unreachable code avoid
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class RtlLib {
		public static string FormatLastError() {			return NativeTimeInterop.GetLastErrorMessage();
		}

		public static int GetLastError() {			return NativeTimeInterop.GetLastErrorCode();
		}

		public static bool GetSystemTime(ref SYSTEMTIME lpSystemTime) {			return NativeTimeInterop.ReadSystemTime(ref lpSystemTime);
		}

		public static bool SystemTimeToFileTime(ref SYSTEMTIME lpSystemTime, ref MYFILETIME lpFileTime) {			return NativeTimeInterop.ConvertSystemTimeToFileTime(ref lpSystemTime, ref lpFileTime);
		}
	}
#pragma warning restore 162
}

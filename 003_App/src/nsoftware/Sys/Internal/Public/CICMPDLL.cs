/*
 * Wraps the native ICMP echo functions, binding each one twice: to the "icmp" library for Windows
 * NT and to "iphlpapi" for Windows CE. The three public helpers read
 * Environment.OSVersion.Platform on every call and forward to the matching binding, so callers
 * never pick a platform themselves. A handle from IcmpCreateFile is passed to IcmpSendEcho and
 * then released with IcmpCloseHandle. On any other platform each helper throws a SystemException
 * whose message includes the OS version.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using App.Text;

namespace nsoftware.Sys.Internal.Public {

	[EditorBrowsable(EditorBrowsableState.Never)]
	sealed partial class CICMPDLL {
		/// <summary>
		/// Library names have no extension, so the Windows loader appends ".dll" when it resolves
		/// them.
		/// </summary>
		const string ICMPDLL_NT = "icmp";
		const string IPHLPAPI_CE = "iphlpapi";

		// Methods specific to NT.
		[DllImport(ICMPDLL_NT, EntryPoint="IcmpCreateFile")]
		public static extern IntPtr IcmpCreateFileNT();
		// Methods specific to CE.
		[DllImport(IPHLPAPI_CE, EntryPoint="IcmpCreateFile")]
		public static extern IntPtr IcmpCreateFileCE();
		// Methods specific to NT.
		[DllImport(ICMPDLL_NT, EntryPoint="IcmpCloseHandle")]
		public static extern bool IcmpCloseHandleNT(IntPtr handle);
		// Methods specific to CE.
		[DllImport(IPHLPAPI_CE, EntryPoint="IcmpCloseHandle")]
		public static extern bool IcmpCloseHandleCE(IntPtr handle);
		// Methods specific to NT.
		[DllImport(ICMPDLL_NT, EntryPoint="IcmpSendEcho")]
		public static extern int IcmpSendEchoNT(IntPtr handle, int destAddress, 
			byte[] requestData, Int16 requestSize, ref ip_option_information options, 
			IntPtr replyBuffer, int replySize, int timeout);
		// Methods specific to CE.
		[DllImport(IPHLPAPI_CE, EntryPoint="IcmpSendEcho")]
		public static extern int IcmpSendEchoCE(IntPtr handle, int destAddress, 
			byte[] requestData, Int16 requestSize, ref ip_option_information options, 
			IntPtr replyBuffer, int replySize, int timeout);

		// Helper methods.
		public static IntPtr IcmpCreateFile() {
			// The platform is read again on every call and not cached, so each helper decides on
			// its own.
			switch (Environment.OSVersion.Platform) {
				case PlatformID.Win32NT:
					return IcmpCreateFileNT();
				case PlatformID.WinCE:
					return IcmpCreateFileCE();
				default:
					// Win32Windows, Win32S, Unix and every other PlatformID end here, and the OS
					// version string is formatted into the message.
					throw new SystemException(String.Format(StringDecryptor.GetText(1768584961), Environment.OSVersion.ToString()));
			}
		}
		public static bool IcmpCloseHandle(IntPtr handle) {
			switch (Environment.OSVersion.Platform) {
				case PlatformID.Win32NT:
					return IcmpCloseHandleNT(handle);
				case PlatformID.WinCE:
					return IcmpCloseHandleCE(handle);
				default:
					throw new SystemException(String.Format(StringDecryptor.DecryptString3(1537393796), Environment.OSVersion.ToString()));
			}
		}
		/// <summary>
		/// Every argument is passed through unchanged, and options is passed by ref so any changes
		/// the native call makes reach the caller.
		/// </summary>
		public static int IcmpSendEcho(IntPtr handle, int destAddress, 
			byte[] requestData, Int16 requestSize, ref ip_option_information options, 
			IntPtr replyBuffer, int replySize, int timeout) {
			switch (Environment.OSVersion.Platform) {
				case PlatformID.Win32NT:
					return IcmpSendEchoNT(handle, destAddress, requestData, requestSize, ref options, replyBuffer, replySize, timeout);
				case PlatformID.WinCE:
					return IcmpSendEchoCE(handle, destAddress, requestData, requestSize, ref options, replyBuffer, replySize, timeout);
				default:
					throw new SystemException(String.Format(StringDecryptor.Decode(1153487682), Environment.OSVersion.ToString()));
			}
		}
	}
}

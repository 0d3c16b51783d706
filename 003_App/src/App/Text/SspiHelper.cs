/*
 * Wraps native Windows calls for the security and time code. SspiHelper passes SecBuffer pointers
 * and a security context to SecurityBase and to pointer helpers. NativeTimeInterop sends each
 * time, memory-copy and error call to a kernel32 import on Windows NT or a coredll import on
 * Windows CE. Every NativeTimeInterop wrapper reads the OS version, tries Win32NT first and then
 * WinCE, and throws SystemException naming the OS version on any other platform. FormatFileTime
 * chains two of these wrappers and fills a format from the resulting fields. The only shared state
 * is the read-only MonthNames table.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;
using System.Threading;

namespace App.Text
{
    /// <summary>
    /// Static pass-throughs around SSPI buffers and contexts; the class keeps no state of its own.
    /// </summary>
    internal sealed class SspiHelper
    {
        internal static unsafe System.IntPtr GetBufferHandle(SecBuffer buffer)
        {
            // Only the pvBuffer pointer is used; the rest of the SecBuffer is ignored, and the
            // result of Diagnostics.J is returned as is.
            System.IntPtr handle = Diagnostics.J((void*)buffer.pvBuffer, 634, 599);
            return handle;
        }

        /// <summary>
        /// SecBuffer arrives by value, so the caller's copy still holds pvBuffer after the free and
        /// must not be freed or read again.
        /// </summary>
        internal static unsafe void FreeBuffer(SecBuffer buffer)
        {
            SecurityBase.FreeContextBuffer((void*)buffer.pvBuffer);
        }

        /// <summary>
        /// The status from QueryContextAttributes is returned unchanged, and certificateContext is
        /// written back whether or not that status reports success.
        /// </summary>
        internal static unsafe int QueryCertificateContext(SecHandle context, ref System.IntPtr certificateContext)
        {
            CERT_CONTEXT* certificate = (CERT_CONTEXT*)FramedStage.ToPointer(certificateContext, 242, 247);
            // The address of the local pointer is passed, so the native call can replace the
            // starting value with its own pointer for attribute 83.
            int result = SecurityBase.QueryContextAttributes(context, 83u, (void*)(&certificate));
            // Whatever the local now holds, the value the call wrote or the unchanged starting
            // pointer, goes back to the caller through Diagnostics.J.
            certificateContext = Diagnostics.J((void*)certificate, 644, 681);
            return result;
        }

        internal static bool SignalEvent(EventWaitHandle handle, int key1, int key2)
        {
            // Returns EventWaitHandle.Set's own success flag.
            return handle.Set();
        }

        internal static bool IsEmpty(string value, int key1, int key2)
        {
            // Null and "" both count as empty.
            return string.IsNullOrEmpty(value);
        }
    }

    /// <summary>
    /// Each native function is imported twice under different private names, once from kernel32.dll
    /// and once from coredll.dll, and only the wrappers below decide which one runs.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class NativeTimeInterop
    {
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern unsafe int MoveMemory(byte* destination, byte* source, [In] int length);

        [DllImport("kernel32.dll", EntryPoint = "FileTimeToLocalFileTime")]
        private static extern unsafe bool NtFileTimeToLocalFileTime([In] MYFILETIME* fileTime, MYFILETIME* localFileTime);

        [DllImport("coredll.dll", EntryPoint = "FileTimeToLocalFileTime")]
        private static extern unsafe bool CeFileTimeToLocalFileTime([In] MYFILETIME* fileTime, MYFILETIME* localFileTime);

        [DllImport("kernel32.dll", EntryPoint = "FileTimeToSystemTime")]
        private static extern unsafe bool NtFileTimeToSystemTime([In] MYFILETIME* fileTime, SYSTEMTIME* systemTime);

        [DllImport("coredll.dll", EntryPoint = "FileTimeToSystemTime")]
        private static extern unsafe bool CeFileTimeToSystemTime([In] MYFILETIME* fileTime, SYSTEMTIME* systemTime);

        [DllImport("kernel32.dll", EntryPoint = "GetSystemTime")]
        private static extern bool NtGetSystemTime(ref SYSTEMTIME systemTime);

        [DllImport("coredll.dll", EntryPoint = "GetSystemTime")]
        private static extern bool CeGetSystemTime(ref SYSTEMTIME systemTime);

        [DllImport("kernel32.dll", EntryPoint = "SystemTimeToFileTime")]
        private static extern bool NtSystemTimeToFileTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime);

        [DllImport("coredll.dll", EntryPoint = "SystemTimeToFileTime")]
        private static extern bool CeSystemTimeToFileTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        private static extern int NtGetLastError();

        [DllImport("coredll.dll", EntryPoint = "GetLastError")]
        private static extern int CeGetLastError();

        [DllImport("kernel32.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
        private static extern int NtFormatMessage(int flags, System.IntPtr source, int messageId, int languageId, ref string buffer, int size, System.IntPtr arguments);

        [DllImport("coredll.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
        private static extern int CeFormatMessage(int flags, System.IntPtr source, int messageId, int languageId, ref string buffer, int size, System.IntPtr arguments);

        /// <summary>
        /// Turns a file time into local time, then into calendar fields, and formats those fields.
        /// A failed conversion returns a fixed string instead of throwing, but an unsupported
        /// platform still throws from the wrappers.
        /// </summary>
        internal static unsafe string FormatFileTime(MYFILETIME fileTime, string format)
        {
            SYSTEMTIME systemTime = default(SYSTEMTIME);
            MYFILETIME localFileTime = default(MYFILETIME);

            // The local conversion must run first, because the SYSTEMTIME fields are read from
            // localFileTime and not from the input.
            if (!ToLocalFileTime(&fileTime, &localFileTime))
            {
                return StringDecryptor.DecryptString2(2062723258);
            }

            if (!ToSystemTime(&localFileTime, &systemTime))
            {
                return StringDecryptor.GetText(1768584998);
            }

            // Positions 0 to 5 hold the day, month name, year, hour, minute and second, and the
            // format string's placeholders follow that order.
            object[] values = new object[6];
            values[0] = systemTime.wDay;
            // A Win32 SYSTEMTIME keeps wMonth in 1 to 12, so with thirteen entries the lookup
            // stays in range. For example, wMonth 3 reads MonthNames[3], and entry 0 is never used
            // here.
            values[1] = MonthNames[(int)systemTime.wMonth];
            values[2] = systemTime.wYear;
            values[3] = systemTime.wHour;
            values[4] = systemTime.wMinute;
            values[5] = systemTime.wSecond;
            return BufferSegment.J(format, values, 644, 666);
        }

        /// <summary>
        /// On NT the result of the RtlMoveMemory import is passed back; on CE the copy is a plain
        /// forward byte loop that always returns 0.
        /// </summary>
        internal static unsafe int CopyMemory(byte* destination, byte* source, int length)
        {
            // Each check fetches the OS version anew, so on CE the version is read twice before
            // the second branch matches.
            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(675, 702), 448, 476) == System.PlatformID.Win32NT)
            {
                return MoveMemory(destination, source, length);
            }

            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(573, 544), 742, 762) == System.PlatformID.WinCE)
            {
                for (int i = 0; i < length; i++)
                {
                    destination[i] = source[i];
                }
                return 0;
            }

            // Reached only when the platform is neither Win32NT nor WinCE; the message includes
            // Environment.OSVersion so the failing platform can be seen.
            string message = string.Format(StringDecryptor.DecryptString3(1537393851), System.Environment.OSVersion.ToString());
            throw new System.SystemException(message);
        }

        /// <summary>
        /// Returns the native success flag on either platform; a false result reaches
        /// FormatFileTime as its first fallback string.
        /// </summary>
        internal static unsafe bool ToLocalFileTime(MYFILETIME* fileTime, MYFILETIME* localFileTime)
        {
            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(258, 287), 785, 781) == System.PlatformID.Win32NT)
            {
                return NtFileTimeToLocalFileTime(fileTime, localFileTime);
            }

            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(376, 357), 264, 276) == System.PlatformID.WinCE)
            {
                return CeFileTimeToLocalFileTime(fileTime, localFileTime);
            }

            string message = string.Format(StringDecryptor.DecryptString(1421193885), System.Environment.OSVersion.ToString());
            throw new System.SystemException(message);
        }

        internal static unsafe bool ToSystemTime(MYFILETIME* fileTime, SYSTEMTIME* systemTime)
        {
            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(261, 280), 350, 322) == System.PlatformID.Win32NT)
            {
                return NtFileTimeToSystemTime(fileTime, systemTime);
            }

            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(976, 973), 440, 420) == System.PlatformID.WinCE)
            {
                return CeFileTimeToSystemTime(fileTime, systemTime);
            }

            string message = string.Format(StringDecryptor.GetText(1768584966), System.Environment.OSVersion.ToString());
            throw new System.SystemException(message);
        }

        /// <summary>
        /// Fills the caller's SYSTEMTIME in place through the ref parameter and returns the native
        /// result.
        /// </summary>
        internal static bool ReadSystemTime(ref SYSTEMTIME systemTime)
        {
            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(703, 674), 91, 71) == System.PlatformID.Win32NT)
            {
                return NtGetSystemTime(ref systemTime);
            }

            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(932, 953), 1002, 1014) == System.PlatformID.WinCE)
            {
                return CeGetSystemTime(ref systemTime);
            }

            string message = string.Format(StringDecryptor.DecodeString2(838501836), System.Environment.OSVersion.ToString());
            throw new System.SystemException(message);
        }

        /// <summary>
        /// Both structures go by ref: systemTime is the input and fileTime receives the converted
        /// value.
        /// </summary>
        internal static bool ConvertSystemTimeToFileTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime)
        {
            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(695, 682), 136, 148) == System.PlatformID.Win32NT)
            {
                return NtSystemTimeToFileTime(ref systemTime, ref fileTime);
            }

            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(824, 805), 167, 187) == System.PlatformID.WinCE)
            {
                return CeSystemTimeToFileTime(ref systemTime, ref fileTime);
            }

            string message = string.Format(StringDecryptor.Decode(1153487687), System.Environment.OSVersion.ToString());
            throw new System.SystemException(message);
        }

        /// <summary>
        /// Reads the thread's last native error code from whichever library matches the platform.
        /// </summary>
        internal static int GetLastErrorCode()
        {
            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(285, 256), 938, 950) == System.PlatformID.Win32NT)
            {
                return NtGetLastError();
            }

            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(985, 964), 63, 35) == System.PlatformID.WinCE)
            {
                return CeGetLastError();
            }

            string message = string.Format(StringDecryptor.DecodeString4(748154534), System.Environment.OSVersion.ToString());
            throw new System.SystemException(message);
        }

        /// <summary>
        /// Private, and used only by GetLastErrorMessage.
        /// </summary>
        private static int FormatMessage(int flags, System.IntPtr source, int messageId, int languageId, ref string buffer, int size, System.IntPtr arguments)
        {
            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(658, 655), 100, 120) == System.PlatformID.Win32NT)
            {
                return NtFormatMessage(flags, source, messageId, languageId, ref buffer, size, arguments);
            }

            if (FrameCodec.GetPlatformId(EnvironmentProbe.GetOsVersion(664, 645), 369, 365) == System.PlatformID.WinCE)
            {
                return CeFormatMessage(flags, source, messageId, languageId, ref buffer, size, arguments);
            }

            string message = string.Format(StringDecryptor.DecodeString(1698793359), System.Environment.OSVersion.ToString());
            throw new System.SystemException(message);
        }

        /// <summary>
        /// Returns the seeded text whenever FormatMessage leaves the buffer untouched; the call's
        /// return value is not checked.
        /// </summary>
        internal static string GetLastErrorMessage()
        {
            int flags = 4864;
            string message = StringDecryptor.Decode(1153487716);
            // GetLastErrorCode is evaluated as an argument before FormatMessage runs, so the code
            // comes from whatever native call came before.
            FormatMessage(flags, System.IntPtr.Zero, GetLastErrorCode(), 0, ref message, 0, System.IntPtr.Zero);
            return message;
        }

        /// <summary>
        /// Built once when the type initializes, so every StringDecryptor call here runs on the
        /// first use of NativeTimeInterop, and any failure in them would surface there.
        /// </summary>
        static readonly string[] MonthNames = new string[]{StringDecryptor.DecodeString2(838501840), StringDecryptor.DecodeString3(1452862054), StringDecryptor.DecryptString(1421193884), StringDecryptor.DecodeString4(748154535), StringDecryptor.DecryptString3(1537393850), StringDecryptor.DecodeString2(838501837), StringDecryptor.DecodeString3(1452862055), StringDecryptor.DecryptString(1421193887), StringDecryptor.DecodeString4(748154528), StringDecryptor.DecryptString2(2062723226), StringDecryptor.DecryptString3(1537393797), StringDecryptor.DecryptText(226261372), StringDecryptor.DecodeString2(838501838)};
    }
}

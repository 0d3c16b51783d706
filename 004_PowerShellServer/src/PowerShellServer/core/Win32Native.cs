using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions; 

namespace PowerShellServer.core
{
    /// <summary>
    /// Each wrapper uses kernel32 on Windows NT and coredll on Windows CE, and throws
    /// SystemException on any other platform.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class Win32Native
    {
        private const string Kernel32 = "kernel32.dll"; 
        private const string CoreDll = "coredll.dll"; 
        private const int FormatMessageAllocateBuffer = 0x00000100;
        private const int FormatMessageIgnoreInserts = 0x00000200;
        private const int FormatMessageFromString = 0x00000400;
        private const int FormatMessageFromHModule = 0x00000800;
        private const int FormatMessageFromSystem = 0x00001000;
        private const int FormatMessageArgumentArray = 0x00002000;
        private const int FormatMessageMaxWidthMask = 0xff;
        /// <summary>
        /// Index 0 is a blank entry so that month numbers 1 to 12 index directly.
        /// </summary>
        private static string[] monthNames = {
                "",
                "Jan","Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"
        };

        /// <summary>
        /// kernel32 and coredll export the same entry points; each Nt and Ce pair differs only in
        /// the library loaded.
        /// </summary>
        [DllImport(Kernel32, EntryPoint = "RtlMoveMemory")]
        private static unsafe extern int RtlMoveMemory(byte* destination, byte* source, int length);
        [DllImport(Kernel32, EntryPoint = "FileTimeToLocalFileTime")]
        private static unsafe extern bool FileTimeToLocalFileTimeNt(UintPair* fileTime, UintPair* localFileTime);
        [DllImport(CoreDll, EntryPoint = "FileTimeToLocalFileTime")]
        private static unsafe extern bool FileTimeToLocalFileTimeCe(UintPair* fileTime, UintPair* localFileTime);
        [DllImport(Kernel32, EntryPoint = "FileTimeToSystemTime")]
        private static unsafe extern bool FileTimeToSystemTimeNt(UintPair* fileTime, SystemTimeStruct* systemTime);
        [DllImport(CoreDll, EntryPoint = "FileTimeToSystemTime")]
        private static unsafe extern bool FileTimeToSystemTimeCe(UintPair* fileTime, SystemTimeStruct* systemTime);
        [DllImport(Kernel32, EntryPoint = "GetSystemTime")]
        private static extern bool GetSystemTimeNt(ref SystemTimeStruct systemTime);
        [DllImport(CoreDll, EntryPoint = "GetSystemTime")]
        private static extern bool GetSystemTimeCe(ref SystemTimeStruct systemTime);
        [DllImport(Kernel32, EntryPoint = "SystemTimeToFileTime")]
        private static extern bool SystemTimeToFileTimeNt(ref SystemTimeStruct systemTime, ref UintPair fileTime);
        [DllImport(CoreDll, EntryPoint = "SystemTimeToFileTime")]
        private static extern bool SystemTimeToFileTimeCe(ref SystemTimeStruct systemTime, ref UintPair fileTime);
        [DllImport(Kernel32, EntryPoint = "GetLastError")]
        private static extern int GetLastErrorNt();
        [DllImport(CoreDll, EntryPoint = "GetLastError")]
        private static extern int GetLastErrorCe();
        [DllImport(Kernel32, EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
        private static extern int FormatMessageNt(
            int flags, IntPtr source, int messageId, int languageId, ref string buffer, int size,
            IntPtr arguments);
        [DllImport(CoreDll, EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
        private static extern int FormatMessageCe(
            int flags, IntPtr source, int messageId, int languageId, ref string buffer, int size,
            IntPtr arguments);

        internal static unsafe string
        FormatSystemTime(
            UintPair fileTime, string format
        )
        {
            SystemTimeStruct systemTime;
            UintPair localTime;
            // The file time is converted to local time first and then split into fields. Either
            // failure gives an empty string, not an exception.
            bool success = ConvertFileTimeToLocal(
                &fileTime, &localTime);
            if (!success)
                return "";
            success = ConvertFileTimeToSystemTime(
                &localTime, &systemTime);
            if (!success)
                return "";

            // format receives six arguments in this order, as {0} to {5}. The value used for the
            // month must be 1 to 12: 0 gives an empty name, and anything larger throws
            // IndexOutOfRangeException.
            return String.Format(
                format,
                systemTime.d,
                monthNames[systemTime.b],
                systemTime.a,
                systemTime.e,
                systemTime.f,
                systemTime.g);
        }

        /// <summary>
        /// On NT this calls RtlMoveMemory. On CE it copies forward one byte at a time and returns
        /// 0. A length of 0 copies nothing.
        /// </summary>
        internal static unsafe int CopyMemory(
            byte* destination, byte* source, int length)
        {
            // The platform is read again for each check, on every call.
            bool matches = Environment.OSVersion.Platform ==
                PlatformID.Win32NT;
            if (matches)
            {
                return RtlMoveMemory(destination, source, length);
            }

            matches = Environment.OSVersion.Platform == PlatformID.WinCE;
            if (matches)
            {
                for (int index = 0; index < length; index++)
                {
                    destination[index] = source[index];
                }
                return 0;
            }

            string message =
                String.Format("RtlMoveMemory not supported on current operating system ({0}).",
                Environment.OSVersion.ToString());
            throw new SystemException(message);
        }

        internal static unsafe bool ConvertFileTimeToLocal(
            UintPair* fileTime
          , UintPair* localFileTime
            )
        {
            bool matches = Environment.OSVersion.Platform ==
                PlatformID.Win32NT;
            if (matches)
            {
                return FileTimeToLocalFileTimeNt(fileTime, localFileTime);
            }

            matches = Environment.OSVersion.Platform == PlatformID.WinCE;
            if (matches)
            {
                return
                    FileTimeToLocalFileTimeCe(fileTime, localFileTime);
            }
            string message =
                String.Format("FileTimeToLocalFileTime not supported on current operating system ({0}).",
                Environment.OSVersion.ToString());
            throw new SystemException(message);
        }

        internal static unsafe bool ConvertFileTimeToSystemTime(UintPair* fileTime,
            SystemTimeStruct* systemTime)
        {
            bool matches = Environment.OSVersion.Platform ==
                PlatformID.Win32NT;
            if (matches)
            {
                return FileTimeToSystemTimeNt(
                    fileTime, systemTime);
            }

            matches = Environment.OSVersion.Platform == PlatformID.WinCE;
            if (matches)
            {
                return
                    FileTimeToSystemTimeCe(fileTime, systemTime);
            }

            string message =
                String.Format("FileTimeToSystemTime not supported on current operating system ({0}).",
                Environment.OSVersion.ToString());
            throw new SystemException(message);
        }

        internal static bool GetSystemTimeChecked(ref SystemTimeStruct systemTime)
        {
            bool matches = Environment.OSVersion.Platform ==
                PlatformID.Win32NT;
            if (matches)
            {
                return GetSystemTimeNt(ref systemTime);
            }

            matches = Environment.OSVersion.Platform ==
                PlatformID.WinCE;
            if (matches)
            {
                return GetSystemTimeCe(ref systemTime);
            }

            string message =
                String.Format("GetSystemTime not supported on current operating system ({0}).",
                Environment.OSVersion.ToString());
            throw new SystemException(message);
        }

        internal static bool ConvertSystemTimeToFileTime(
            ref SystemTimeStruct systemTime,
            ref UintPair fileTime
            )
        {
            bool matches = Environment.OSVersion.Platform == PlatformID.Win32NT;
            if (matches)
            {
                return SystemTimeToFileTimeNt(
                    ref systemTime,
                    ref fileTime
                    );
            }

            matches = Environment.OSVersion.Platform == PlatformID.WinCE;
            if (matches)
            {
                return
                SystemTimeToFileTimeCe(
                    ref systemTime,
                    ref fileTime
                    );
            }
            string message =
                String.Format("SystemTimeToFileTime not supported on current operating system ({0}).",
                Environment.OSVersion.ToString());
            throw new SystemException(message);
        }

        internal static int GetLastErrorCode()
        {
            bool matches = Environment.OSVersion.Platform == PlatformID.Win32NT;
            if (matches)
            {
                return GetLastErrorNt();
            }

            matches = Environment.OSVersion.Platform == PlatformID.WinCE;
            if (matches)
            {
                return GetLastErrorCe();
            }
            string message =
                String.Format("GetLastError not supported on current operating system ({0}).",
                Environment.OSVersion.ToString());
            throw new SystemException(message);
        }

        private static int FormatSystemMessage(int flags, IntPtr source, int messageId, int languageId,
            ref string buffer, int size, IntPtr arguments)
        {
            bool matches = Environment.OSVersion.Platform == PlatformID.Win32NT;
            if (matches)
            {
                return FormatMessageNt(
                    flags
                    , source
                    , messageId
                    , languageId
                    , ref buffer
                    , size
                    , arguments);
            }

            matches = Environment.OSVersion.Platform == PlatformID.WinCE;
            if (matches)
            {
                return
                FormatMessageCe(
                    flags
                    , source
                    , messageId
                    , languageId
                    , ref buffer
                    , size
                    , arguments);
            }
            string message =
                String.Format("FormatMessage not supported on current operating system ({0}).",
                Environment.OSVersion.ToString());
            throw new SystemException(message);
        }

        internal static string GetLastErrorText()
        {
            // 0x1300 is FormatMessageAllocateBuffer (0x100) | FormatMessageIgnoreInserts (0x200) |
            // FormatMessageFromSystem (0x1000). The system allocates the text for the last error
            // code, and inserts are left as they are.
            int flags = 0x1300;
            // Stays empty if FormatMessage writes nothing.
            string text = "";
            int length = FormatSystemMessage(flags,
                IntPtr.Zero, GetLastErrorCode(),
                0,
                ref text,
                0,
                IntPtr.Zero);
            return text;
        }
    }
}

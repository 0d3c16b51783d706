using System.Runtime.InteropServices;

namespace PowerShellServer.core
{
    /// <summary>minwinbase.h SYSTEMTIME: a = wYear, b = wMonth, c = wDayOfWeek, d = wDay, e = wHour, f = wMinute, g = wSecond, h = wMilliseconds.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SystemTimeStruct
    {
        internal short a;
        internal short b;
        internal short c;
        internal short d;
        internal short e;
        internal short f;
        internal short g;
        internal short h;
    }

    /// <summary>minwinbase.h FILETIME: a = dwLowDateTime, b = dwHighDateTime.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct UintPair
    {
        internal uint a;
        internal uint b;
    }
}

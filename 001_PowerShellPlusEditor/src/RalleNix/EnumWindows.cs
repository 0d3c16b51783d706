using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RalleNix.NativeAPI
{
    // The top-level windows, as user32 EnumWindows lists them.
    public class EnumWindows
    {
        private delegate int EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32", EntryPoint = "EnumWindows")]
        private static extern int EnumWindowsNative(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        public List<EnumWindowsItem> Items = new List<EnumWindowsItem>();

        public void GetWindows()
        {
            Items.Clear();
            EnumWindowsNative(WindowEnum, IntPtr.Zero);
        }

        private int WindowEnum(IntPtr hwnd, IntPtr lParam)
        {
            Items.Add(new EnumWindowsItem(hwnd));
            return 1;
        }
    }

    public class EnumWindowsItem
    {
        public IntPtr Handle;

        public EnumWindowsItem(IntPtr Handle)
        {
            this.Handle = Handle;
        }
    }
}

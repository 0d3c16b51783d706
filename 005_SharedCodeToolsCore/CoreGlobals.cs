using System;

namespace Melretro.Tools.Core
{
    public static class CoreGlobals
    {
        public static string productName = "PowerShell Plus";
        public static bool betaCopy = false;
        public static DateTime betaLicenseEndDate = DateTime.MinValue;
        public static bool trialCopy = true;
    }
}

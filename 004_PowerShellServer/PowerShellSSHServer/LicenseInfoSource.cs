#region Using Directives

using System;
using System.Text;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// Reads the licence block stored in the "License" setting and checks it with
    /// LicenseValidator. Returns the serial number; error holds the validator's code.
    /// </summary>
    internal class LicenseInfoSource
    {
        private static string PROD = "PSX5A";

        public static string GetLicenseDetails(int version, string license, ref int error, ref string serial, bool checkDate, bool useStored)
        {
            return a(version, license, ref error, ref serial, checkDate, useStored);
        }

        public static string a(int version, string license, ref int error, ref string serial, bool checkDate)
        {
            return a(version, license, ref error, ref serial, checkDate, true);
        }

        public static string a(int version, string license, ref int error, ref string serial, bool checkDate, bool useStored)
        {
            if (license == null && useStored)
                license = (string)AppSettings.ReadSetting("License", null);
            if (string.IsNullOrEmpty(license))
                throw new Exception("[NOT LICENSED]");

            byte[] block = LicenseValidator.StringToBytes(license + "\0");
            error = LicenseValidator.ValidateLicenseBlock(block, Encoding.ASCII.GetBytes(PROD), version);
            if (error != 0)
                throw new Exception("[INVALID LICENSE]");

            serial = LicenseValidator.BytesToString(block, 0, 40).TrimEnd('\0');
            if (char.ToUpperInvariant(serial[5]) == 'X')
                serial += " TRIAL";
            return serial;
        }
    }
}

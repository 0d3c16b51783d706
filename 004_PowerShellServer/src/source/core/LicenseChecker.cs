/*
 * Turns the result of LicenseInfoSource.a into a pass or fail check. CheckLicenseStatus returns
 * the serial text on success. On failure it returns a message with the reason and the error code,
 * and ThrowIfUnlicensed throws that message as an exception.
 */
using System;

namespace PowerShellServer.core
{
    internal class LicenseChecker
    {
        public static void ThrowIfUnlicensed()
        {
            string sno;

            if (!CheckLicense(out sno))
                throw new Exception(sno);
        }

        public static bool CheckLicense(out string sno)
        {
            int i;
            return CheckLicenseStatus(out sno, out i);
        }

        public static void Initialize()
        {
        }

        public static bool CheckLicenseStatus(out string sno, out int resVal)
        {
            resVal = 0;
            int lic = 0;
            string exc = null;
            string val = null;

            try
            {
                val = LicenseInfoSource.a(0, null, ref lic, ref val, false);
            }
            catch (Exception er)
            {
                exc = er.Message;
            }

            // Only the error code decides the outcome: an exception with a zero code still passes,
            // with a null serial.
            if (lic != 0)
            {
                string out0 = "[NOT LICENSED]";
                if (exc != null)
                    out0 = exc;

                sno = string.Format("The license check failed for the following reason: {0}, code: {1}", out0, lic);
                return false;
            }

            sno = val;
            return true;
        }
    }
}

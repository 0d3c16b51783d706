using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace PowerShellServer.core
{
    public class AboutDialog
    {
        public static void ShowAboutDialog()
        {
            int error = 0;
            string sno = null;
            string exc = null;

            try
            {
                sno = LicenseInfoSource.a(0, null, ref error, ref sno, true, true);
            }
            catch (Exception er)
            {
                exc = er.Message;
            }

            // Turns the error number into a letter: 0 gives 'A', 1 gives 'B', and so on.
            char code = (char)(65 + error);
            string lnk = "http://www.product.example/about/?prod=PSX5A" + "&code=" + code + "&bld=" + ProductInfo.BuildNumber + "&nodeid=" + LicenseValidator.GetMachineId() + "&sno=" + sno;
            string infomsg = "Serial Number: " + sno;

            bool flag = !string.IsNullOrEmpty(exc);
            bool flag2 = (string.IsNullOrEmpty(sno) ? false : sno.Contains("[FREE SINGLE CONNECTION VERSION]"));
            bool flag3 = (string.IsNullOrEmpty(sno) ? false : sno.Contains("TRIAL"));

            // The order matters: an exception or the free marker overrides the trial text, and the
            // trial text overrides the serial line.
            if (flag3) infomsg = "30 DAY TRIAL VERSION";
            if (flag || flag2) infomsg = "PERSONAL EDITION";

            MessageBox.Show(ProductInfo.ProductTitleWithBuild + "\r\n" + ProductInfo.CopyrightNotice + "\r\n\r\n" + infomsg + "\r\n\r\n[Click OK to visit the product website...]\r\n", "About PowerShell Server...", MessageBoxButtons.OK);
            // Runs after the message box closes, whatever way the user dismisses it.
            Process.Start(lnk);
        }
    }
}

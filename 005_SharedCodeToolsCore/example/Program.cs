using System;
using System.Windows.Forms;
using Melretro.Tools.Core;

namespace LicenseExample
{
    // Usage: LicenseExample.exe [--exit-after SECONDS]
    // With --exit-after, the licence dialog is answered by pressing its Exit button after that many seconds (for runs under Xvfb).
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--exit-after")
            {
                Timer timer = new Timer();
                timer.Interval = int.Parse(args[1]) * 1000;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form is Form_Welcome)
                        {
                            timer.Stop();
                            Console.WriteLine("Dialog \"" + form.Text + "\": " + form.Controls["labelMessage"].Text.Replace("\n", " "));
                            Console.WriteLine("Pressing Exit");
                            ((Button)form.Controls["buttonExit"]).PerformClick();
                            return;
                        }
                    }
                };
                timer.Start();
            }

            Console.WriteLine("Licence check of " + CoreGlobals.productName);
            bool canStart = LicenseUI.StartupLicenseCheck();
            Console.WriteLine("Days left: " + LicenseUI.DaysLeft());
            Console.WriteLine(canStart ? "Start allowed" : "Start refused");
            return canStart ? 0 : 1;
        }
    }
}

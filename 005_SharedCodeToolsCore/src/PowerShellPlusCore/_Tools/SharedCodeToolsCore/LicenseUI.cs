using System;
using System.Text;
using System.Reflection;
using DevComponents.DotNetBar;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Melretro.Licensing;

namespace Melretro.Tools.Core
{
    public class LicenseUI
    {
        static int dleft = 0;

        /// <summary>
        /// Repeats the lookup order of StartupLicenseCheck, so keep the two in step. Returns 0 when
        /// no key is found. May write the license file or generate a trial key as a side effect.
        /// </summary>
        public static int DaysLeft()
        {
            int daysToExpire = 0;

            String licenseKey = "";
            FENSAREXProductLicense fensarexProductLicense = null;

            // 1. Try to read local license file
            licenseKey = FENSAREXProductLicense.ReadProductLicense();

            // 2. Try reading license from registry - to support older versions of product
            if (licenseKey == "")
            {
                licenseKey = FENSAREXProductLicense.ReadProductLicenseFromRegistry();
                if (licenseKey != "")
                {
                    // Copies the registry key into the license file so later runs find it in step
                    // 1.
                    FENSAREXProductLicense.WriteProductLicense(licenseKey);
                }
            }

            // 3. If we find a local saved trial license, then load it.
            if (licenseKey == "")
            {
                licenseKey = FENSAREXProductLicense.ReadTrialLicense();
                if (licenseKey != "")
                {
                    // Now that we have read the trial, save it as the production/trial license info
                    FENSAREXProductLicense.WriteProductLicense(licenseKey);
                }
            }

            // 4. No production or trial license found. So generate one
            if (licenseKey == "")
            {
                if (CoreGlobals.betaCopy)
                {
                    licenseKey = FENSAREXProductLicense.GenerateBetaLicense(CoreGlobals.betaLicenseEndDate);
                }
                else
                {
                    licenseKey = FENSAREXProductLicense.GenerateTrialLicense();
                }

                // Should always have a valid key at this point. We could double check by verifing it is valid
            }

            // Still empty only if generation itself returned an empty key.
            if (licenseKey == "")
            {
                daysToExpire = 0;
            }
            else
            {
                // Create a License manager object to see if license is valid
                fensarexProductLicense = new FENSAREXProductLicense(Assembly.GetExecutingAssembly().GetName().Version, licenseKey);

                daysToExpire = fensarexProductLicense.licenseData.daysToExpire;
            }
            return daysToExpire;
        }

        public static bool StartupLicenseCheck()
        {
            bool canStart = true;
            bool betaCopy = true;
            bool trialCopy = true;
            int daysToExpire = 0;
            bool isAboutToExpire = false;

            String licenseKey = "";
            FENSAREXProductLicense fensarexProductLicense = null;

            // 1. Try to read local license file
            licenseKey = FENSAREXProductLicense.ReadProductLicense();

            // 2. Try reading license from registry - to support older versions of product
            if (licenseKey == "")
            {
                licenseKey = FENSAREXProductLicense.ReadProductLicenseFromRegistry();
                if (licenseKey != "")
                {
                    FENSAREXProductLicense.WriteProductLicense(licenseKey);
                }
            }

            // 3. If we find a local saved trial license, then load it.
            if (licenseKey == "")
            {
                licenseKey = FENSAREXProductLicense.ReadTrialLicense();
                if (licenseKey != "")
                {
                    // Now that we have read the trial, save it as the production/trial license info
                    FENSAREXProductLicense.WriteProductLicense(licenseKey);
                }
            }

            // 4. No production or trial license found. So generate one
            if (licenseKey == "")
            {
                if (CoreGlobals.betaCopy)
                {
                    licenseKey = FENSAREXProductLicense.GenerateBetaLicense(CoreGlobals.betaLicenseEndDate);
                }
                else
                {
                    licenseKey = FENSAREXProductLicense.GenerateTrialLicense();
                }

                // Should always have a valid key at this point. We could double check by verifing it is valid
            }

            if (licenseKey == "")
            {
                // With no key, the copy is treated as a trial with zero days, so the form is
                // always shown and startup fails unless a new key is entered.
                trialCopy = true;
                betaCopy = CoreGlobals.betaCopy;
                daysToExpire = 0;
                isAboutToExpire = false;
            }
            else
            {
                // Create a License manager object to see if license is valid
                fensarexProductLicense = new FENSAREXProductLicense(Assembly.GetExecutingAssembly().GetName().Version, licenseKey);

                trialCopy = fensarexProductLicense.licenseData.isTrial;
                // Beta is reported only when the license is a trial and the build is a beta build.
                betaCopy = fensarexProductLicense.licenseData.isTrial && CoreGlobals.betaCopy;
                daysToExpire = fensarexProductLicense.licenseData.daysToExpire;
                isAboutToExpire = fensarexProductLicense.licenseData.isAboutToExpire;
            }

            dleft = daysToExpire;

            // If trial/beta copy or has expired or about to  expire, show the form
            if ((daysToExpire <= 0) || isAboutToExpire || trialCopy || betaCopy)
            {
                // Show license form - send if beta and trial, so we can diplsay the correct message

                Form_Welcome sp = new Form_Welcome(betaCopy, trialCopy, daysToExpire, isAboutToExpire, AppVersion, CoreGlobals.productName);
                // Reached only for trial, beta, expired or about-to-expire licenses; a current
                // full license skips the dialog.
                DialogResult result = sp.ShowDialog();
                // Startup is refused when the dialog is aborted, or when the license is expired
                // (zero or fewer days) and no new key was entered; an expired license with a new
                // key may continue.
                if (result == DialogResult.Abort || (daysToExpire <= 0 && sp.NewLicenseKey == ""))
                {
                    canStart = false;
                    return canStart;
                }
                else
                {
                    // See if we have to add new license key
                    if (sp.NewLicenseKey != "")
                    {
                        // Create license object to get license info to save it to file
                        fensarexProductLicense = new FENSAREXProductLicense(Assembly.GetExecutingAssembly().GetName().Version, sp.NewLicenseKey);
                        FENSAREXProductLicense.WriteProductLicense(sp.NewLicenseKey);
                    }
                }
            }

            CoreGlobals.trialCopy = fensarexProductLicense.licenseData.isTrial;
            return canStart;
        }

        /// <summary>
        /// All exceptions are swallowed, so a failure while building or showing the warning never
        /// reaches the caller.
        /// </summary>
        private static void WarnForExpiringLicenses(FENSAREXProductLicense fensarexProductLicense)
        {
            try
            {
                StringBuilder message = new StringBuilder(512);

                if (fensarexProductLicense.licenseData.isAboutToExpire)
                {
                    // Same text as LicenseErrorMsgs.LicenseExpiring.
                    message.AppendFormat("The license {0} will expire in {1} days.", fensarexProductLicense.licenseData.key, fensarexProductLicense.licenseData.daysToExpireStr);
                    MessageBoxEx.Show(message.ToString(), "PowerShell Plus License", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch
            { }
        }

        public static void ManageLicense()
        {
            Form_ManageLicense flm = new Form_ManageLicense();
            flm.ShowDialog();
            // The trial flag is updated only when the form exposes a license object; otherwise it
            // keeps its previous value.
            if (flm.FENSAREXLicense != null)
            {
                CoreGlobals.trialCopy = flm.FENSAREXLicense.licenseData.isTrial;
            }
        }

        /// <summary>
        /// Passed to the welcome form; stays empty unless assigned before StartupLicenseCheck runs.
        /// </summary>
        public static string AppVersion = "";
    }

    [global::System.Serializable]
    enum EncryptionType { None, Rijndael, RC2, DES, TripleDES };

    internal static class LicenseErrorMsgs
    {
        internal const string LicenseCaption = "PowerShell Plus License";
        /// <summary>
        /// Messages with {0} or {1} are format strings and need matching arguments when formatted.
        /// </summary>
        internal const string LicenseInvalid = "The license key provided ({0}) is an invalid license key.";
        internal const string LicenseInvalidMachine = "The license key you entered is for a different computer. Contact Melretro to obtain a license for this computer: {0}.";
        internal const string LicenseInvalidProductID = "This is not a license for PowerShell Plus.  Contact Melretro to obtain a license for this product.";
        internal const string LicenseInvalidProductVersion = "This license is invalid for this version of PowerShell Plus. Contact Melretro to obtain a license for this version: {0}";
        internal const string LicenseExpired = "This license has expired.";
        internal const string LicenseExpiring = "The license {0} will expire in {1} days.";
        internal const string LicenseNoValidLicense = "PowerShell Plus is not licensed. You must have a valid license to run PowerShell Plus.\n\nPlease contact Melretro to obtain a valid license for PowerShell Plus.";
        internal const string LicenseAddTitle = "Add New License";
        internal const string LicenseAddHeading = "Add License for PowerShell Plus";
        internal const string LicenseAddSubHeading = "Enter new license key:";
        internal const string LicenseTrialExpiredText = "Your trial license has expired. PowerShell Plus requires a valid license. Please enter your production license.";
    }
}

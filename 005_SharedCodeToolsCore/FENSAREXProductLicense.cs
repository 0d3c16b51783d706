using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using FENSAREX.License;
using Melretro.Tools.Core;

namespace Melretro.Licensing
{
    public class LicenseData
    {
        public string key = "";
        public LicErr error = LicErr.OK;
        public bool isTrial = true;
        public int daysToExpire = 0;
        public string daysToExpireStr = "0";
        public bool isAboutToExpire = false;
    }

    // The product licence of a program: where its key is kept, and what FENSAREXLic says of the key.
    public class FENSAREXProductLicense
    {
        public static string LicenseFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Melretro", "PowerShellPlus", "License.key");
        public static string RegistryKey = @"Software\Melretro\PowerShellPlus";
        const string RegistryLicenseValue = "LicenseKey";
        const string RegistryTrialValue = "TrialKey";
        const ushort TrialKeyID = 0;
        const int ExpiryWarningDays = 14;

        public LicenseData licenseData = new LicenseData();

        public FENSAREXProductLicense(Version version, string key)
        {
            licenseData.key = key;
            using (FENSAREXLic lic = new FENSAREXLic())
            {
                licenseData.error = lic.LoadKeyString(key);
                if (licenseData.error == LicErr.OK && lic.CheckScopeHash(CoreGlobals.productName + " " + version.Major) && !lic.IsExpired)
                {
                    licenseData.isTrial = lic.KeyID == TrialKeyID;
                    licenseData.daysToExpire = lic.DaysToExpiration;
                    licenseData.isAboutToExpire = licenseData.daysToExpire <= ExpiryWarningDays;
                }
            }
            licenseData.daysToExpireStr = licenseData.daysToExpire.ToString();
        }

        public static string ReadProductLicense()
        {
            return File.Exists(LicenseFile) ? File.ReadAllText(LicenseFile).Trim() : "";
        }

        public static void WriteProductLicense(string licenseKey)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LicenseFile));
            File.WriteAllText(LicenseFile, licenseKey);
        }

        // Older versions of the product kept the key in the registry
        public static string ReadProductLicenseFromRegistry()
        {
            return ReadRegistry(RegistryLicenseValue);
        }

        public static string ReadTrialLicense()
        {
            return ReadRegistry(RegistryTrialValue);
        }

        public static string GenerateTrialLicense()
        {
            return SaveTrial(NewKey());
        }

        public static string GenerateBetaLicense(DateTime betaLicenseEndDate)
        {
            return DateTime.Today > betaLicenseEndDate ? "" : SaveTrial(NewKey());
        }

        private static string ReadRegistry(string name)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegistryKey))
            {
                return rk == null ? "" : (rk.GetValue(name) as string ?? "");
            }
        }

        private static string SaveTrial(string licenseKey)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                rk.SetValue(RegistryTrialValue, licenseKey);
            }
            return licenseKey;
        }

        // A key string of the current version and length; FENSAREXLic judges it like any other key
        private static string NewKey()
        {
            byte[] bytes = new byte[FENSAREXLic.CurrentKeyLength];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            const string digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            char[] key = new char[FENSAREXLic.CurrentKeyLength];
            key[0] = digits[FENSAREXLic.CurrentKeyVersion];
            for (int i = 1; i < key.Length; i++)
            {
                key[i] = digits[bytes[i] % 64];
            }
            return new string(key);
        }
    }
}

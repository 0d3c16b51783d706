using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FENSAREX.License;
using Melretro.Licensing;
using Melretro.Tools.Core;
using Microsoft.Win32;
using Xunit;

// 002/005: the licence start-up check, days left and licence dialogs through LicenseUI, behind the
// licence check (License.dll is the stand-in stubs/License, which refuses every key), and the rules they rest on.
public class LicenseTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "LicenseTests-" + Guid.NewGuid().ToString("N"));
    readonly string regKey = @"Software\Melretro-Tests-" + Guid.NewGuid().ToString("N");

    // Each test keeps its licence file and registry values in places of its own, with nothing stored
    public LicenseTests()
    {
        FENSAREXProductLicense.LicenseFile = Path.Combine(dir, "License.key");
        FENSAREXProductLicense.RegistryKey = regKey;
    }

    public void Dispose()
    {
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Registry.CurrentUser.DeleteSubKeyTree(regKey, false);
    }

    // Answers the dialog of type T when it is up, from a timer on the test thread that the modal loop runs
    static void Answer<T>(Action<T> answer) where T : Form
    {
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += delegate
        {
            T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
            if (form != null)
            {
                timer.Dispose();
                answer(form);
            }
        };
        timer.Start();
    }

    static void TypeKeyAndClick(Form form, string key, string button)
    {
        form.Controls["textBoxKey"].Text = key;
        ((Button)form.Controls[button]).PerformClick();
    }

    const string Key = "FAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA";

    [Fact]
    public void StartupLicenseCheck_NoLicenceStored_RefusesTypedKey_AndAbortRefusesStart()
    {
        string message = null;
        Answer<Form_Welcome>(form =>
        {
            TypeKeyAndClick(form, Key, "buttonUseKey");
            message = form.Controls["labelMessage"].Text;
            ((Button)form.Controls["buttonExit"]).PerformClick();
        });

        Assert.False(LicenseUI.StartupLicenseCheck());
        Assert.Equal("The license key provided (" + Key + ") is an invalid license key.", message);
        Assert.Equal("", FENSAREXProductLicense.ReadProductLicense());
    }

    // The last step of the key lookup: with nothing stored a trial key is made and kept; the check refuses it
    [Fact]
    public void DaysLeft_NoLicenceStored_MakesAndKeepsATrialKey_WithNoDaysLeft()
    {
        Assert.Equal(0, LicenseUI.DaysLeft());
        Assert.NotEqual("", FENSAREXProductLicense.ReadTrialLicense());
    }

    [Fact]
    public void ManageLicense_RefusedKey_IsNotStored()
    {
        CoreGlobals.trialCopy = false;
        string message = null;
        Answer<Form_ManageLicense>(form =>
        {
            TypeKeyAndClick(form, Key, "buttonAdd");
            message = form.Controls["labelMessage"].Text;
            ((Button)form.Controls["buttonClose"]).PerformClick();
        });

        LicenseUI.ManageLicense();

        Assert.Equal("The license key provided (" + Key + ") is an invalid license key.", message);
        Assert.Equal("", FENSAREXProductLicense.ReadProductLicense());
        Assert.False(CoreGlobals.trialCopy);
    }

    // Each native code of LoadKeyString to its LicErr; the stand-in answers by the key's shape: 1, 3, 2, 6, 4
    [Theory]
    [InlineData("not a key!", LicErr.NotBase64)]
    [InlineData("FAAA", LicErr.InvalidLength)]
    [InlineData("BAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA", LicErr.UnsupportedKeyVersion)]
    [InlineData("GAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA", LicErr.FutureKey)]
    [InlineData(Key, LicErr.ChecksumError)]
    public void LoadKeyString_MapsNativeCode(string key, LicErr expected)
    {
        using (FENSAREXLic lic = new FENSAREXLic())
        {
            Assert.Equal(expected, lic.LoadKeyString(key));
        }
    }

    class Counts : FENSAREXLic
    {
        public int Combine(int originalCnt, int newCnt, int max) { return CombineCounts(originalCnt, newCnt, max); }
    }

    [Theory]
    [InlineData(5, 0, 10, 5)]    // NoChange keeps the count
    [InlineData(5, -1, 10, -1)]  // a new Unlimited (or NotApplicable) replaces it
    [InlineData(-1, 3, 10, -1)]  // Unlimited stays
    [InlineData(5, 3, 10, 8)]    // counts add
    [InlineData(5, 7, 10, 10)]   // up to max
    [InlineData(-2, 3, 10, 3)]   // NotApplicable takes the new count
    public void CombineCounts(int originalCnt, int newCnt, int max, int expected)
    {
        using (Counts lic = new Counts())
        {
            Assert.Equal(expected, lic.Combine(originalCnt, newCnt, max));
        }
    }

    // Licence file first, then the older registry value (copied to the file), then the saved trial (copied too);
    // a new trial last (DaysLeft_NoLicenceStored_...)
    [Fact]
    public void KeyLookupOrder_File_Registry_SavedTrial()
    {
        FENSAREXProductLicense.WriteProductLicense("file-key");
        using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(regKey))
        {
            rk.SetValue("LicenseKey", "registry-key");
            rk.SetValue("TrialKey", "trial-key");
        }

        LicenseUI.DaysLeft();
        Assert.Equal("file-key", FENSAREXProductLicense.ReadProductLicense());
        Assert.Equal("trial-key", FENSAREXProductLicense.ReadTrialLicense());

        File.Delete(FENSAREXProductLicense.LicenseFile);
        LicenseUI.DaysLeft();
        Assert.Equal("registry-key", FENSAREXProductLicense.ReadProductLicense());

        File.Delete(FENSAREXProductLicense.LicenseFile);
        using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(regKey))
        {
            rk.DeleteValue("LicenseKey");
        }
        LicenseUI.DaysLeft();
        Assert.Equal("trial-key", FENSAREXProductLicense.ReadProductLicense());
    }
}

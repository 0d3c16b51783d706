using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using PowerShellServer.core;
using Xunit;

// The host key the admin window chooses (StoreSettingsHolder over KeySelectorForm and CertificateTool)
// and the stores it is read from: a PEM key file, a PFX file as OpenSSL 3 writes it, the user's certificate store
public class HostKeyTests : IDisposable
{
    // the other tests' servers take the key file that SSHStore names
    public void Dispose()
    {
        AppSettings.SaveSshStore(new Certificate(6, "", "", ""));
    }

    static string dir = Path.Combine(Path.GetTempPath(), "hostkeytests-" + Process.GetCurrentProcess().Id);

    static string Run(string file, string args)
    {
        var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (var p = Process.Start(psi))
        {
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit(60000);
            return output + err.Result;
        }
    }

    // An RSA key in PEM form (ssh-keygen -m PEM) and a PFX of it with the password "pfxpw" (legacy: the form Mono reads)
    static string Key(string name, bool legacy = false)
    {
        string key = Path.Combine(dir, name);
        if (!File.Exists(key))
        {
            Directory.CreateDirectory(dir);
            Run("ssh-keygen", "-q -t rsa -b 2048 -m PEM -N \"\" -f " + key);
            Run("openssl", "req -new -x509 -key " + key + " -subj /CN=" + name + " -days 30 -out " + key + ".crt");
            Run("openssl", "pkcs12 -export -inkey " + key + " -in " + key + ".crt -passout pass:pfxpw -out " + key + ".pfx");
            Run("openssl", "pkcs12 -export -legacy -inkey " + key + " -in " + key + ".crt -passout pass:pfxpw -out " + key + ".legacy.pfx");
        }
        return key;
    }

    static string Modulus(Certificate certificate)
    {
        return BitConverter.ToString(((IOutputSession)certificate.ap()).b0().q());
    }

    static Control Find(Form form, string name)
    {
        return form.Controls.Find(name, true)[0];
    }

    [Fact]
    public void ChosenKeyFileBecomesTheServersHostKey()
    {
        string key = Key("chosen");
        using (var holder = new StoreSettingsHolder(AppSettings.LoadSshStore()))
        {
            holder.Show();
            ((TabControl)Find(holder, "tcTabs")).SelectedTab = (TabPage)Find(holder, "tpPEMStore");
            Find(holder, "tbPEMFile").Text = key;
            ((Button)Find(holder, "bPEMOpen")).PerformClick();
            Assert.True(Find(holder, "bOK").Enabled);
            AppSettings.SaveSshStore(holder.GetStore());
            holder.Close();
        }
        AppSettings.WriteSetting("LocalHost", "127.0.0.1");
        AppSettings.WriteSetting("Port", 0);
        var server = new SshDaemonController();
        server.Start();
        try
        {
            string scan = Run("ssh-keyscan", "-t rsa -p " + server.GetPort() + " 127.0.0.1");
            Assert.Contains(File.ReadAllText(key + ".pub").Split(' ')[1], scan);
        }
        finally
        {
            server.Stop();
        }
    }

    // The admin window's settings: EnableSCP through its check box, the service's "not implemented" error
    // under Mono shown in the window, and the About box with the edition of a server without a licence
    [Fact]
    public void WindowWritesSettingsShowsServiceErrorAndAbout()
    {
        AppSettings.WriteSetting("LocalHost", "127.0.0.1");
        AppSettings.WriteSetting("Port", 0);
        using (var form = new MainForm())
        {
            form.Show();
            var scp = (CheckBox)Find(form, "chkEnableSCP");
            scp.Checked = !scp.Checked;
            Assert.Equal(scp.Checked, AppSettings.IsScpEnabled());

            ((Button)Find(form, "btnServiceStart")).PerformClick();
            Assert.Contains("could not be changed", Find(form, "lblService").Text);

            string about = null;
            var timer = new Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms)
                    if (box != form)
                    {
                        foreach (var field in box.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                            if (field.FieldType == typeof(string)) about += field.GetValue(box);
                        timer.Stop();
                        box.Close();
                        return;
                    }
            };
            timer.Start();
            ((Button)Find(form, "btnAbout")).PerformClick();
            Assert.Contains("PERSONAL EDITION", about);
            form.Close();
        }
    }

    [Fact]
    public void EachStoreTypeGivesTheSameKey()
    {
        string key = Key("stores");
        string pem = Modulus(new Certificate(6, key, "", "*"));
        Assert.Equal(pem, Modulus(new Certificate(2, key + ".pfx", "pfxpw", "CN=stores")));

        // Mono's certmgr puts the certificate into the user's store and its key beside it
        Run("certmgr", "-add -c -p pfxpw My " + key + ".legacy.pfx");
        var store = new X509Store("My", StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        try
        {
            Assert.Equal(pem, Modulus(new Certificate(0, "My", "", "CN=stores")));
        }
        finally
        {
            store.Remove(new X509Certificate2(key + ".crt"));
            store.Close();
        }
    }

    // The window opened on a saved store certificate selects it again, in whichever store it lies (the store
    // names are in lower case, as Mono's registry gives them back; certmgr keeps the keys of the certificates)
    [Fact]
    public void WindowSelectsTheSavedStoreCertificateAgain()
    {
        string[] names = { "storea", "storeb" };
        foreach (string name in names)
        {
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\SystemCertificates\\" + name).Close();
            Run("certmgr", "-add -c -p pfxpw My " + Key(name) + ".legacy.pfx");
            Store(name, store => store.Add(new X509Certificate2(Key(name) + ".crt")));
        }
        try
        {
            foreach (string name in names)
                using (var holder = new StoreSettingsHolder(new Certificate(0, name, "", "CN=" + name)))
                {
                    holder.Show();
                    Assert.Equal("CN=" + name, holder.GetStore().u());
                    holder.Close();
                }
        }
        finally
        {
            foreach (string name in names)
                foreach (string store in new[] { "My", name })
                    Store(store, s => s.Remove(new X509Certificate2(Key(name) + ".crt")));
        }
    }

    static void Store(string name, Action<X509Store> change)
    {
        var store = new X509Store(name, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        change(store);
        store.Close();
    }

    [Fact]
    public void WrongPfxPasswordIsRefused()
    {
        var e = Assert.Throws<ServerException>(() => new Certificate(2, Key("wrong") + ".pfx", "nothis", "*"));
        Assert.Contains("PFX", e.Message);
    }

    [Fact]
    public void StorePasswordIsSavedOnlyForTheTypesThatNeedIt()
    {
        string key = Key("password");
        AppSettings.WriteSetting("SSHStorePassword", "before");
        AppSettings.SaveSshStore(new Certificate(0, "My", "secret", "CN=none"));
        Assert.Equal("before", AppSettings.ReadSetting("SSHStorePassword", null));
        AppSettings.SaveSshStore(new Certificate(2, key + ".pfx", "pfxpw", "CN=password"));
        Assert.Equal("pfxpw", AppSettings.ReadSetting("SSHStorePassword", null));
        Assert.Equal(2, AppSettings.LoadSshStore().GetStoreType());
    }
}

// 001's launcher (Form1) as the program runs it: mono PowerShellPlusEditor.exe in the Editor
// folder of a fresh install folder, which holds the editor stand-in powershellplus.exe (it
// records its command line in powershellplus.log) and the configs the launcher swaps.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class LauncherTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "launcher" + Guid.NewGuid().ToString("N"));

    public LauncherTests()
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        Directory.CreateDirectory(Path.Combine(dir, "Editor"));
        Directory.CreateDirectory(Path.Combine(dir, "Internal", "Settings"));
        foreach (string f in new[] { "PowerShellPlusEditor.exe", "PowerShellPlusEditor.exe.config", "Microsoft.VisualBasic.dll", "libwin32.so" })
            File.Copy(Path.Combine(bin, f), Path.Combine(dir, "Editor", f));
        File.Copy(Path.Combine(bin, "powershellplus.exe"), Path.Combine(dir, "powershellplus.exe"));
        // names both runtimes, so that either config may be copied over it
        File.WriteAllText(Path.Combine(dir, "PowerShellPlus.exe.config"), "<supportedRuntime version=\"v4.0\"/><!--supportedRuntime version=\"v4.0\"-->");
        File.WriteAllText(Path.Combine(dir, "Internal", "Settings", "PowerShellPlusv2.exe.config"), "v2");
        File.WriteAllText(Path.Combine(dir, "Internal", "Settings", "PowerShellPlusv4.exe.config"), "v4");
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    Process Start(string args)
    {
        return Process.Start(new ProcessStartInfo("mono", Path.Combine(dir, "Editor", "PowerShellPlusEditor.exe") + " " + args) { UseShellExecute = false, WorkingDirectory = dir });
    }

    // the command line the editor stand-in was started with
    string Run(string args)
    {
        Assert.True(Start(args).WaitForExit(30000));
        string log = Path.Combine(dir, "powershellplus.log");
        for (int i = 0; i < 50 && !(File.Exists(log) && new FileInfo(log).Length > 0); i++)
            Thread.Sleep(100);
        return File.ReadAllText(log).Trim();
    }

    [Fact]
    public void OpensTheExistingFilesInTheEditor()
    {
        File.WriteAllText(Path.Combine(dir, "a.ps1"), "");
        File.WriteAllText(Path.Combine(dir, "b.ps1"), "");
        Assert.EndsWith("powershellplus.exe -editor a.ps1 b.ps1", Run("a.ps1 missing.ps1 b.ps1"));
    }

    [Theory]
    [InlineData("-version 2", "v2")]
    [InlineData("-version 3", "v4")]
    [InlineData("", null)]
    public void CopiesTheConfigOfTheVersion(string args, string config)
    {
        Run(args);
        // neither: v4 from Windows 8 (6.2) on, else v2
        Version os = Environment.OSVersion.Version;
        Assert.Equal(config ?? (os.Major == 6 && os.Minor > 1 ? "v4" : "v2"), File.ReadAllText(Path.Combine(dir, "PowerShellPlus.exe.config")));
    }

    [Fact]
    public void UnknownVersionStopsWithTheVersionError()
    {
        Process launcher = Start("-version 7");
        // waits for the box "Incorrect Version Error" (title "Version Error") and presses OK
        Process box = Process.Start("xdotool", "search --sync --onlyvisible --name \"Version Error\" windowfocus --sync key Return");
        Assert.True(box.WaitForExit(30000) && box.ExitCode == 0);
        Assert.True(launcher.WaitForExit(10000));
        Assert.False(File.Exists(Path.Combine(dir, "powershellplus.log")));
    }
}

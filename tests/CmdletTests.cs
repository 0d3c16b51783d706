using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PowerShellServer.core;
using Xunit;

// The cmdlet module (003) in PowerShell 7 (pwsh) against PowerShell Server's SSH server, started through its
// controller on 127.0.0.1; the users file of the LogonUser stand-in holds alice:secret
public class CmdletTests : IDisposable
{
    static string dir = Path.Combine(Path.GetTempPath(), "cmdlettests-" + Process.GetCurrentProcess().Id);
    static string module = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../003_App/bin/Debug/PeldeLix.PowerShellServer.Commands.dll"));
    SshDaemonController server;

    public CmdletTests()
    {
        Directory.CreateDirectory(dir);
        string key = Path.Combine(dir, "hostkey");
        if (!File.Exists(key))
            Process.Start("ssh-keygen", "-q -t rsa -b 2048 -m PEM -N \"\" -f " + key).WaitForExit();
        File.WriteAllText(Path.Combine(dir, "users"), "alice:secret\n");
        Environment.SetEnvironmentVariable("POWERSHELLSERVER_USERS", Path.Combine(dir, "users"));
        AppSettings.WriteSetting("SSHStore", key);
        AppSettings.WriteSetting("LocalHost", "127.0.0.1");
        AppSettings.WriteSetting("Port", 0);
        server = new SshDaemonController();
        server.Start();
    }

    public void Dispose()
    {
        server.Stop();
    }

    // Runs the script in pwsh with the module imported; $login holds the connection parameters
    string Pwsh(string script)
    {
        string login = "@{ Server = '127.0.0.1'; Port = " + server.GetPort() + "; User = 'alice'; Password = 'secret'; Force = $true }";
        string file = Path.Combine(dir, "script.ps1");
        File.WriteAllText(file, "Import-Module '" + module + "'\n$login = " + login + "\n" + script);
        string pwsh = File.Exists(Environment.GetEnvironmentVariable("HOME") + "/.dotnet/tools/pwsh") ? Environment.GetEnvironmentVariable("HOME") + "/.dotnet/tools/pwsh" : "pwsh";
        var psi = new ProcessStartInfo(pwsh, "-NoProfile -NonInteractive -File " + file) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        using (var p = Process.Start(psi))
        {
            p.StandardInput.Close();
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit(120000);
            return output + err.Result;
        }
    }

    static string Bytes(int count, int seed)
    {
        byte[] data = new byte[count];
        new Random(seed).NextBytes(data);
        string file = Path.Combine(dir, "data-" + seed);
        File.WriteAllBytes(file, data);
        return file;
    }

    // Send does not wait for the server's answer to its close: the server may still be writing when it returns
    static void Closed(string path)
    {
        for (int i = 0; i < 100; i++)
        {
            try { using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) return; }
            catch (IOException) { System.Threading.Thread.Sleep(100); }
        }
    }

    [Fact]
    public void InvokeReturnsObjectsWithTheirTypeAndPropertiesAndScalars()
    {
        string output = Pwsh("$r = Invoke-PowerShellServer @login -Command 'Get-Item /etc/hostname, /etc/passwd; 1,2; \"<a&b>\"'\n"
            + "$r[0..1] | % { $_.pstypenames[-1] + ' ' + $_.Name + ' ' + $_.Length }; $r[2..4] | % { $_.GetType().Name + ' ' + $_ }");
        Assert.Contains("System.IO.FileInfo hostname " + new FileInfo("/etc/hostname").Length + "\n", output);
        Assert.Contains("System.IO.FileInfo passwd " + new FileInfo("/etc/passwd").Length + "\n", output);
        Assert.Contains("Int32 1\nInt32 2\nString <a&b>\n", output);
    }

    [Fact]
    public void ServerErrorComesBackAsErrorRecordAndTheOutputStays()
    {
        string output = Pwsh("$o = Invoke-PowerShellServer @login -Command 'Get-Item /nonexistent; 7' -ErrorVariable e 2>$null\n"
            + "'out ' + $o; 'errors ' + $e.Count; $e[-1].GetType().Name + ' ' + $e[-1]");
        Assert.Contains("out 7", output);
        Assert.Contains("ErrorRecord PathNotFound,Microsoft.PowerShell.Commands.GetItemCommand: Cannot find path '/nonexistent'", output);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        string output = Pwsh("$o = Invoke-PowerShellServer -Server 127.0.0.1 -Port " + server.GetPort() + " -User alice -Password guess -Force -Command '1' -ErrorVariable e 2>$null\n"
            + "'out ' + $o; $e[0]");
        Assert.Contains("out \n", output.Replace("\r", ""));
        Assert.Contains("Password authentication failed.", output);
    }

    // The free edition takes one connection: the Invoke after Disconnect gets it only if Disconnect closed it
    [Fact]
    public void ConnectionCarriesTwoInvokesUntilDisconnect()
    {
        string output = Pwsh("$c = Connect-PowerShellServer @login\n"
            + "Invoke-PowerShellServer -Connection $c -Command 'Set-Location /tmp' | Out-Null\n"
            + "'location ' + (Invoke-PowerShellServer -Connection $c -Command '(Get-Location).Path')\n"
            + "Disconnect-PowerShellServer -Connection $c\nStart-Sleep -Milliseconds 500\n"
            + "'after ' + (Invoke-PowerShellServer @login -Command '6*7')");
        Assert.Contains("location /tmp", output);
        Assert.Contains("after 42", output);
    }

    [Fact]
    public void SendAndGetCopyTheFileThereAndBack()
    {
        string local = Bytes(100 * 1024, 1), remote = local + ".remote", back = local + ".back";
        Pwsh("Send-PowerShellServerFile @login -LocalFile " + local + " -RemoteFile " + remote);
        Closed(remote);
        Pwsh("Get-PowerShellServerFile @login -RemoteFile " + remote + " -LocalFile " + back);
        Assert.True(File.ReadAllBytes(local).SequenceEqual(File.ReadAllBytes(remote)));
        Assert.True(File.ReadAllBytes(local).SequenceEqual(File.ReadAllBytes(back)));
    }

    // Send -Offset writes the rest of the file from there; Get -Offset appends the rest to the local file
    [Fact]
    public void SendAndGetResumeAtTheOffset()
    {
        string local = Bytes(10000, 2), remote = local + ".remote", back = local + ".back";
        byte[] data = File.ReadAllBytes(local);
        File.WriteAllBytes(remote, data.Take(4000).ToArray());
        File.WriteAllBytes(back, data.Take(3000).ToArray());
        Pwsh("Send-PowerShellServerFile @login -LocalFile " + local + " -RemoteFile " + remote + " -Offset 4000");
        Closed(remote);
        Pwsh("Get-PowerShellServerFile @login -RemoteFile " + remote + " -LocalFile " + back + " -Offset 3000");
        Assert.True(data.SequenceEqual(File.ReadAllBytes(remote)));
        Assert.True(data.SequenceEqual(File.ReadAllBytes(back)));
    }

    // -FirewallType tunnel: the connection goes through an HTTP CONNECT proxy; one that refuses gives its answer
    [Theory]
    [InlineData("HTTP/1.0 200 Connection established", "out 12")]
    [InlineData("HTTP/1.0 403 Forbidden", "Proxy error: HTTP/1.0 403 Forbidden.")]
    public void InvokeGoesThroughTheHttpFirewall(string answer, string expected)
    {
        var seen = new System.Text.StringBuilder();
        int port = TunnelTests.Firewall("http", answer, seen);
        string output = Pwsh("'out ' + (Invoke-PowerShellServer @login -FirewallType tunnel -FirewallHost 127.0.0.1 -FirewallPort " + port + " -Command '3*4')");
        Assert.Contains(expected, output);
        Assert.StartsWith("CONNECT 127.0.0.1:" + server.GetPort() + " HTTP/1.1\r\n", seen.ToString());
    }

    [Fact]
    public void GetOfAMissingFileIsAnError()
    {
        string output = Pwsh("Get-PowerShellServerFile @login -RemoteFile /nonexistent -LocalFile " + Path.Combine(dir, "missing") + " -ErrorVariable e 2>$null\n$e[0]");
        Assert.Contains("Download failed: Could not find file", output);
    }
}

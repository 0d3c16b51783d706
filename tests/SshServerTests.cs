using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using PowerShellServer.core;
using Xunit;

// PowerShell Server's SSH server (SshDaemonController over SshServerSession) on 127.0.0.1
// against Debian's OpenSSH client; the users file of the LogonUser stand-in holds alice:secret
public class SshServerTests
{
    static string dir = Path.Combine(Path.GetTempPath(), "sshservertests-" + Process.GetCurrentProcess().Id);

    static string Run(string file, string args, Dictionary<string, string> env, out string stderr)
    {
        var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        if (env != null) foreach (var e in env) psi.EnvironmentVariables[e.Key] = e.Value;
        using (var p = Process.Start(psi))
        {
            p.StandardInput.Close();
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit(60000);
            stderr = err.Result;
            return output;
        }
    }

    static string HostKey()
    {
        string key = Path.Combine(dir, "hostkey");
        if (!File.Exists(key))
        {
            Directory.CreateDirectory(dir);
            string err;
            Run("ssh-keygen", "-q -t rsa -b 2048 -m PEM -N \"\" -f " + key, null, out err);
        }
        return key;
    }

    // Runs "ssh alice@127.0.0.1 2+3" against the program's server; returns its output and ssh's -v log
    static string Ssh(string password, string kex, out string log)
    {
        AppSettings.WriteSetting("SSHStore", HostKey());
        File.WriteAllText(Path.Combine(dir, "users"), "alice:secret\n");
        Environment.SetEnvironmentVariable("POWERSHELLSERVER_USERS", Path.Combine(dir, "users"));
        AppSettings.WriteSetting("LocalHost", "127.0.0.1");
        AppSettings.WriteSetting("Port", 0);
        var server = new SshDaemonController();
        server.Start();
        try
        {
            string askpass = Path.Combine(dir, "askpass-" + password);
            File.WriteAllText(askpass, "#!/bin/sh\necho " + password + "\n");
            Run("chmod", "+x " + askpass, null, out log);
            var env = new Dictionary<string, string> { { "SSH_ASKPASS", askpass }, { "SSH_ASKPASS_REQUIRE", "force" }, { "DISPLAY", ":0" } };
            return Run("ssh", "-v -p " + server.GetPort() + " -o StrictHostKeyChecking=no -o UserKnownHostsFile=/dev/null"
                + " -o HostKeyAlgorithms=+ssh-rsa -o KexAlgorithms=" + kex + " -o Ciphers=aes128-cbc -o MACs=hmac-sha1"
                + " -o PreferredAuthentications=password -o NumberOfPasswordPrompts=1 alice@127.0.0.1 2+3", env, out log);
        }
        finally
        {
            server.Stop();
        }
    }

    [Theory]
    [InlineData("diffie-hellman-group14-sha1")]
    [InlineData("diffie-hellman-group1-sha1")]
    [InlineData("diffie-hellman-group-exchange-sha1")]
    public void ClientLogsInAndRunsACommand(string kex)
    {
        string log;
        string output = Ssh("secret", kex, out log);
        Assert.True(output == "5\r\n", log);
        Assert.Contains("kex: algorithm: " + kex, log);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        string log;
        string output = Ssh("guess", "diffie-hellman-group14-sha1", out log);
        Assert.Equal("", output);
        Assert.Contains("Permission denied", log);
    }

    // An SSH_MSG_IGNORE packet, aes128-cbc and hmac-sha1 as a client sends it; true: the MAC's first byte flipped
    static ServerException Receive(bool wrongMac)
    {
        byte[] key = new byte[16], iv = new byte[16], macKey = new byte[20];
        new Random(1).NextBytes(key); new Random(2).NextBytes(iv); new Random(3).NextBytes(macKey);
        byte[] packet = { 0, 0, 0, 12, 6, 2, 0, 0, 0, 0, 1, 2, 3, 4, 5, 6 };
        byte[] mac = new HMACSHA1(macKey).ComputeHash(new byte[] { 0, 0, 0, 0, 0, 0, 0, 12, 6, 2, 0, 0, 0, 0, 1, 2, 3, 4, 5, 6 });
        if (wrongMac) mac[0] ^= 1;
        var aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.None;
        byte[] data = new byte[packet.Length + mac.Length];
        aes.CreateEncryptor(key, iv).TransformBlock(packet, 0, packet.Length, data, 0);
        mac.CopyTo(data, packet.Length);

        var connection = new SshServerConnection(new SshServerSession(null, new object()), null, "1");
        connection.SetupDecryption("aes128-cbc", iv, key, "hmac-sha1", macKey, "none");
        lock (connection.GetSyncRoot()) connection.FireData(data, false);
        return connection.GetError();
    }

    [Fact]
    public void PacketWithWrongMacIsRefused()
    {
        Assert.Null(Receive(false));
        Assert.Equal(1015, Receive(true).ErrorCode());
    }
}

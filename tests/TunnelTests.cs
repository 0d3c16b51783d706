using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PowerShellServer.core;
using Xunit;

// Port forwarding, GSSAPI and SCP through PowerShell Server's controller (SshDaemonController) on
// 127.0.0.1 against Debian's OpenSSH; the users file of the LogonUser stand-in holds alice:secret
public class TunnelTests
{
    static string dir = Path.Combine(Path.GetTempPath(), "tunneltests-" + Process.GetCurrentProcess().Id);

    // Starts the server, runs ssh or scp (PORT in args is the server's port) as alice with her
    // password, with input on its stdin; returns its output and its -v log
    static string Client(string file, string args, string input, out string log)
    {
        Directory.CreateDirectory(dir);
        string key = Path.Combine(dir, "hostkey"), askpass = Path.Combine(dir, "askpass");
        if (!File.Exists(key))
            Process.Start("ssh-keygen", "-q -t rsa -b 2048 -m PEM -N \"\" -f " + key).WaitForExit();
        File.WriteAllText(Path.Combine(dir, "users"), "alice:secret\n");
        File.WriteAllText(askpass, "#!/bin/sh\necho secret\n");
        Process.Start("chmod", "+x " + askpass).WaitForExit();
        Environment.SetEnvironmentVariable("POWERSHELLSERVER_USERS", Path.Combine(dir, "users"));
        AppSettings.WriteSetting("SSHStore", key);
        AppSettings.WriteSetting("LocalHost", "127.0.0.1");
        AppSettings.WriteSetting("Port", 0);
        var server = new SshDaemonController();
        server.Start();
        try
        {
            var psi = new ProcessStartInfo(file, "-v -o StrictHostKeyChecking=no -o UserKnownHostsFile=/dev/null -o HostKeyAlgorithms=+ssh-rsa"
                + " -o KexAlgorithms=diffie-hellman-group14-sha1 -o Ciphers=aes128-cbc -o MACs=hmac-sha1 -o PreferredAuthentications=password "
                + args.Replace("PORT", "" + server.GetPort()))
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            psi.EnvironmentVariables["SSH_ASKPASS"] = askpass;
            psi.EnvironmentVariables["SSH_ASKPASS_REQUIRE"] = "force";
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(60000);
                log = err.Result;
                return output;
            }
        }
        finally
        {
            server.Stop();
        }
    }

    // ssh -W opens a direct-tcpip channel to a listener on 127.0.0.1 that answers what it reads
    [Theory]
    [InlineData(true, "pong ping\n")]
    [InlineData(false, "")]
    public void ForwardingFollowsEnableSshTunnel(bool enabled, string expected)
    {
        AppSettings.WriteBoolSetting("EnableSSHTunnel", enabled);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(client.GetStream());
                    byte[] answer = Encoding.ASCII.GetBytes("pong " + reader.ReadLine() + "\n");
                    client.GetStream().Write(answer, 0, answer.Length);
                }
            }
            catch (SocketException) { }
        }) { IsBackground = true }.Start();
        try
        {
            string log;
            string output = Client("ssh", "-p PORT -W 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + " alice@127.0.0.1", "ping\n", out log);
            Assert.True(output == expected, log);
            if (!enabled)
                Assert.Contains("open failed", log);
        }
        finally
        {
            listener.Stop();
        }
    }

    // The free edition (no licence here) does not offer gssapi-with-mic and refuses it
    [Fact]
    public void GssapiIsRefusedInTheFreeEdition()
    {
        var server = new SshDaemonController();
        string[] methods = { "password,publickey" };
        bool[] accept = new bool[1];
        server.PtyRequest("1", "alice", "ssh-connection", "none", "", accept, methods);
        Assert.Equal("password,publickey", methods[0]);
        server.PtyRequest("1", "alice", "ssh-connection", "gssapi-with-mic", "1", accept, methods);
        Assert.False(accept[0]);
    }

    // scp -t takes a file up, scp -f sends the same bytes down
    [Fact]
    public void ScpCopiesAFileUpAndDown()
    {
        AppSettings.WriteBoolSetting("EnableSCP", true);
        Directory.CreateDirectory(dir);
        string up = Path.Combine(dir, "up.bin"), remote = Path.Combine(dir, "remote.bin"), down = Path.Combine(dir, "down.bin");
        byte[] data = new byte[70000];
        new Random(5).NextBytes(data);
        File.WriteAllBytes(up, data);
        string log;
        Client("scp", "-O -P PORT " + up + " alice@127.0.0.1:" + remote, "", out log);
        Assert.True(File.Exists(remote), log);
        Client("scp", "-O -P PORT alice@127.0.0.1:" + remote + " " + down, "", out log);
        Assert.Equal(data, File.ReadAllBytes(down));
    }
}

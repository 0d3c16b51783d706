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

    // A listener on 127.0.0.1 that answers "pong " and the line it reads
    static TcpListener Pong()
    {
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
        return listener;
    }

    // ssh -W opens a direct-tcpip channel to a listener on 127.0.0.1 that answers what it reads
    [Theory]
    [InlineData(true, "pong ping\n")]
    [InlineData(false, "")]
    public void ForwardingFollowsEnableSshTunnel(bool enabled, string expected)
    {
        AppSettings.WriteBoolSetting("EnableSSHTunnel", enabled);
        var listener = Pong();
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

    // A firewall on 127.0.0.1 that the tests run: "http" answers a CONNECT with the status given ("HTTP/1.0 200 ..."),
    // "socks5" takes a user/password login and answers the reply code given; a granted connection is relayed to the
    // host and port asked for. Returns its port; what the client sent before the relay goes to seen.
    internal static int Firewall(string kind, string answer, StringBuilder seen)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            using (var client = listener.AcceptTcpClient())
            {
                listener.Stop();
                var stream = client.GetStream();
                Func<int, byte[]> read = count => { byte[] data = new byte[count]; for (int n = 0; n < count; ) n += stream.Read(data, n, count - n); return data; };
                string target;
                if (kind == "http")
                {
                    string request = "";
                    while (!request.EndsWith("\r\n\r\n"))
                        request += (char)read(1)[0];
                    seen.Append(request);
                    target = request.Split(' ')[1];
                    byte[] reply = Encoding.ASCII.GetBytes(answer + "\r\n\r\n");
                    stream.Write(reply, 0, reply.Length);
                }
                else
                {
                    read(read(2)[1]);
                    stream.Write(new byte[] { 5, 2 }, 0, 2);
                    seen.Append(Encoding.UTF8.GetString(read(read(2)[1]))).Append(':').Append(Encoding.UTF8.GetString(read(read(1)[0])));
                    stream.Write(new byte[] { 1, 0 }, 0, 2);
                    byte[] head = read(4);
                    target = head[3] == 1 ? new IPAddress(read(4)).ToString() : Encoding.UTF8.GetString(read(read(1)[0]));
                    byte[] port = read(2);
                    target += ":" + (port[0] << 8 | port[1]);
                    stream.Write(new byte[] { 5, byte.Parse(answer), 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 10);
                }
                if (answer != "0" && !answer.StartsWith("HTTP/1.0 200"))
                    return;
                using (var server = new TcpClient(target.Split(':')[0], int.Parse(target.Split(':')[1])))
                {
                    var up = server.GetStream().CopyToAsync(stream);
                    try { stream.CopyTo(server.GetStream()); } catch (IOException) { }
                    up.Wait(5000);
                }
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    // ssh -W through the SOCKS5 firewall of the Firewall* settings: a granted connection reaches the listener,
    // a refused one fails its channel with the firewall's answer in the server's log
    [Theory]
    [InlineData("0", "pong ping\n", null)]
    [InlineData("5", "", "Forwarding to 127.0.0.1:{0} failed: SOCKS5 proxy error 5: Connection refused.")]
    public void ForwardingGoesThroughTheSocks5Firewall(string answer, string expected, string logged)
    {
        AppSettings.WriteBoolSetting("EnableSSHTunnel", true);
        var seen = new StringBuilder();
        AppSettings.WriteSetting("FirewallType", 3);
        AppSettings.WriteSetting("FirewallHost", "127.0.0.1");
        AppSettings.WriteSetting("FirewallPort", Firewall("socks5", answer, seen));
        AppSettings.WriteSetting("FirewallUser", "u");
        AppSettings.WriteSetting("FirewallPassword", "p");
        var trace = new StringWriter();
        var listener = Pong();
        var tracer = new System.Diagnostics.TextWriterTraceListener(trace);
        Trace.Listeners.Add(tracer);
        try
        {
            string log;
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string output = Client("ssh", "-p PORT -W 127.0.0.1:" + port + " alice@127.0.0.1", "ping\n", out log);
            Assert.True(output == expected, log);
            Assert.Equal("u:p", seen.ToString());
            if (logged != null)
                Assert.Contains(string.Format(logged, port), trace.ToString());
        }
        finally
        {
            Trace.Listeners.Remove(tracer);
            AppSettings.WriteSetting("FirewallType", 0);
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

using System.Text;
using System.Threading;
using PowerShellServer.core;
using Xunit;

public class ShellTests
{
    // The controller as a channel sees it: keeps what goes to the client
    class Client : IFileTransfer
    {
        public readonly StringBuilder Output = new StringBuilder(), Errors = new StringBuilder();
        public int? ExitStatus;
        public readonly ManualResetEvent Closed = new ManualResetEvent(false);
        public void SendData(string channelId, byte[] data) { lock (Output) Output.Append(Encoding.UTF8.GetString(data)); }
        public void SendError(string channelId, byte[] data) { lock (Errors) Errors.Append(Encoding.UTF8.GetString(data)); }
        public void SendExitStatus(string channelId, int status) { ExitStatus = status; }
        public void Close(string channelId) { Closed.Set(); }
        public void Cancel(string channelId) { Closed.Set(); }
    }

    // Sends the channel requests as the controller passes them on, then the keys typed, and waits for the end
    static Client Run(string request, ByteWriter data, string keys = null, string term = "xterm")
    {
        var client = new Client();
        var channel = new SshChannel2(client, "1.0", new ChannelContext());
        if (keys != null)
        {
            var pty = new ByteWriter();
            pty.b(term); pty.h(80); pty.h(24); pty.h(0); pty.h(0); pty.b("");
            Assert.True(channel.HandleRequest("pty-req", new ByteWriter(pty.e())));
        }
        Assert.True(channel.HandleRequest(request, new ByteWriter(data.e())));
        channel.StartHandler();
        if (keys != null)
            channel.SendData(Encoding.UTF8.GetBytes(keys));
        Assert.True(client.Closed.WaitOne(120000));
        return client;
    }

    static Client Exec(string command)
    {
        var data = new ByteWriter();
        data.b(command);
        return Run("exec", data);
    }

    [Fact]
    public void ExecRunsTheCommandAndSendsItsOutputAndExitStatus()
    {
        Client client = Exec("2+3");
        Assert.Equal("5\r\n", client.Output.ToString());
        Assert.Equal(0, client.ExitStatus);
    }

    [Fact]
    public void FailingCommandComesBackOnTheErrorPath()
    {
        Client client = Exec("Get-Item /nonexistent; 'after'");
        Assert.Equal("after\r\n", client.Output.ToString());
        Assert.Contains("Cannot find path '/nonexistent'", client.Errors.ToString());
    }

    [Fact]
    public void ShellRunsTheLineAsEditedUntilExit()
    {
        // "2+3", two lefts, "0" -> "20+3"; End, backspace, "5" -> "20+5"; then the history's line again
        string keys = "2+3\x1b[D\x1b[D0\x1b[F\u007f5\r\x1b[A\rexit\r";
        Client client = Run("shell", new ByteWriter(), keys);
        string output = client.Output.ToString();
        Assert.StartsWith(nsoftware.core.Properties.Resources.DefaultBanner + "\r\nPS> ", output);
        Assert.Equal(2, output.Split(new[] { "\r\n25\r\n" }, System.StringSplitOptions.None).Length - 1);
        Assert.Equal(0, client.ExitStatus);
    }

    [Fact]
    public void CmdletClientGetsEachLineAnsweredAsXml()
    {
        Client client = Run("shell", new ByteWriter(), "Get-Item /etc/hostname; 1,2\nGet-Item /nonexistent\nexit\n", CmdletReply.TERMINAL_TYPE);
        string[] replies = client.Output.ToString().Split(new[] { "</PSResult>" }, System.StringSplitOptions.None);
        Assert.Equal(4, replies.Length);
        Assert.StartsWith("<PSResult>\n<Object Type=\"System.IO.FileInfo\">", replies[0]);
        Assert.Contains("<Property Name=\"Name\" Type=\"System.String\" IsNull=\"false\" Value=\"hostname\"/>", replies[0]);
        Assert.Contains("<Property Name=\"Length\" Type=\"System.Int64\" IsNull=\"false\" Value=\"" + new System.IO.FileInfo("/etc/hostname").Length + "\"/>", replies[0]);
        Assert.EndsWith("</Object>\n<Scalar Type=\"System.Int32\" Value=\"1\"/>\n<Scalar Type=\"System.Int32\" Value=\"2\"/>\n", replies[0]);
        Assert.Equal("<PSResult>\n<Error Code=\"PathNotFound,Microsoft.PowerShell.Commands.GetItemCommand\" Message=\"Cannot find path '/nonexistent' because it does not exist.\"/>\n", replies[1]);
        Assert.Equal("<PSResult>\n", replies[2]);
        Assert.Equal("", replies[3]);
    }
}

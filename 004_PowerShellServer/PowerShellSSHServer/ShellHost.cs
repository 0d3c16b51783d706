#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;

#endregion

namespace nsoftware.core.Properties
{
    /// <summary>
    /// The program's resources
    /// </summary>
    internal static class Resources
    {
        /// <summary>The banner a shell starts with, unless the Banner setting gives another</summary>
        internal const string DefaultBanner = PowerShellServer.core.ProductInfo.ProductTitleWithBuild + "\r\n" + PowerShellServer.core.ProductInfo.CopyrightNotice;
    }
}

namespace PowerShellServer.core
{
    /// <summary>
    /// Tab completion: the lines that completing the last word of a line gives
    /// </summary>
    public interface ServerOptions
    {
        string[] Complete(string line);
    }

    /// <summary>
    /// A PowerShell session as its channel drives it
    /// </summary>
    public interface IServerSession : IDisposable
    {
        /// <summary>Attaches the session's terminal</summary>
        void Send(InputStream io);

        /// <summary>Writes the banner</summary>
        void Connect();

        /// <summary>Runs the prompt loop until exit or the end of input</summary>
        void Reset();

        /// <summary>Ends the prompt loop</summary>
        void Start();

        int GetExitCode();
    }

    /// <summary>
    /// Runs commands in a PowerShell session
    /// </summary>
    public interface IShellHost
    {
        void ExecuteCommand(string command);

        void SetWindowSize(int width, int height);
    }

    /// <summary>
    /// The PowerShell host of an SSH session: owns the runspace, has SshHostUserInterface on the session's
    /// terminal as its UI, runs each command line with its output and errors written to the UI (for the
    /// cmdlet client: sent as one XML reply, CmdletReply), and runs the prompt loop of a shell
    /// </summary>
    internal class ShellHost : PSHost, ServerOptions, IDisposable
    {
        private const string PROMPT = "PS> ";
        private readonly InputStream _io;
        private readonly SshHostUserInterface _ui;
        private readonly Runspace _runspace;
        private readonly Guid _instanceId = Guid.NewGuid();
        private PowerShell _current = null;
        private bool _shouldExit = false;

        public ShellHost(InputStream io)
        {
            _io = io;
            _ui = new SshHostUserInterface(this, io);
            // Without a terminal, errors go to the error path (SSH stderr)
            _ui.SetErrorsToOutput(!io.IsTerminal);
            io.Interrupt = StopCommand;
            _runspace = RunspaceFactory.CreateRunspace(this);
            _runspace.Open();
        }

        public override PSHostUserInterface UI { get { return _ui; } }
        public override string Name { get { return ProductInfo.ProductName; } }
        public override Version Version { get { return new Version(ProductInfo.VersionNumber); } }
        public override Guid InstanceId { get { return _instanceId; } }
        public override CultureInfo CurrentCulture { get { return CultureInfo.CurrentCulture; } }
        public override CultureInfo CurrentUICulture { get { return CultureInfo.CurrentUICulture; } }

        public override void SetShouldExit(int exitCode)
        {
            _shouldExit = true;
        }

        /// <summary>
        /// The prompt loop: reads a line, runs it, until exit or the end of input
        /// </summary>
        public override void EnterNestedPrompt()
        {
            while (!_shouldExit)
            {
                string line = _ui.ReadLineWithPrompt(PROMPT);
                if (line == null)
                    break;
                eg(line);
            }
        }

        public override void ExitNestedPrompt()
        {
            _shouldExit = true;
        }

        public override void NotifyBeginApplication()
        {
        }

        public override void NotifyEndApplication()
        {
        }

        /// <summary>
        /// Makes ready for a new prompt loop
        /// </summary>
        public void l()
        {
            _shouldExit = false;
        }

        /// <summary>
        /// Runs a command line: its output to the UI, then its errors; for the cmdlet client its output
        /// objects and errors as the line's reply
        /// </summary>
        public void eg(string command)
        {
            if (command.Trim().Length == 0)
            {
                if (_io.IsCmdlet)
                    _io.Reply(CmdletReply.Write(new PSObject[0], new ErrorRecord[0], null));
                return;
            }
            PowerShell ps = PowerShell.Create();
            ps.Runspace = _runspace;
            _current = ps;
            try
            {
                if (_io.IsCmdlet)
                {
                    _io.Reply(CmdletReply.Write(ps.AddScript(command).Invoke(), ps.Streams.Error, null));
                    return;
                }
                ps.AddScript(command).AddCommand("Out-Default").Invoke();
                foreach (ErrorRecord error in ps.Streams.Error)
                    _ui.WriteErrorLine(error.ToString());
            }
            catch (Exception ex)
            {
                if (_io.IsCmdlet)
                    _io.Reply(CmdletReply.Write(new PSObject[0], ps.Streams.Error, ex));
                else
                    _ui.WriteErrorLine(ex.Message);
            }
            finally
            {
                _current = null;
                ps.Dispose();
            }
        }

        /// <summary>
        /// Writes text to the error path
        /// </summary>
        public void b(string text)
        {
            _io.WriteError(text);
        }

        /// <summary>
        /// The terminal's size changed
        /// </summary>
        public void dc(int width, int height)
        {
            _ui.RawUI.WindowSize = new Size(width, height);
        }

        public string[] Complete(string line)
        {
            List<string> lines = new List<string>();
            using (PowerShell ps = PowerShell.Create())
            {
                ps.Runspace = _runspace;
                string script = "$l = '" + line.Replace("'", "''") + "'; $r = TabExpansion2 $l $l.Length; " +
                    "foreach ($m in $r.CompletionMatches) { $l.Substring(0, $r.ReplacementIndex) + $m.CompletionText }";
                foreach (PSObject match in ps.AddScript(script).Invoke())
                    lines.Add(match.ToString());
            }
            return lines.ToArray();
        }

        // Ctrl+C while a command runs
        private void StopCommand()
        {
            PowerShell ps = _current;
            if (ps != null)
                ps.Stop();
        }

        public void Dispose()
        {
            _runspace.Dispose();
        }
    }
}

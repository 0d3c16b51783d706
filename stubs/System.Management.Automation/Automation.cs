// Stand-in for the PowerShell engine (System.Management.Automation), which has no build for Mono:
// the types and members that PowerShell Server's host (ShellHost, SshHostUserInterface, ConsoleOutput)
// uses. It takes the place of the PowerShellStandard reference assembly in the server's output folder.
// Each pipeline's script runs in a pwsh process (PowerShell 7.6.10): piped to Out-Default, what it
// prints goes to the host's UI and its errors' text to the Error stream; else its output objects come
// back as the results and its error records as the Error stream, both through CliXml (CliXml.cs), each
// object with its type names and properties; what it writes to the host (Write-Host) goes to the UI.
// `exit` in a script calls the host's SetShouldExit; the location carries over to the next pipeline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;

[assembly: AssemblyVersion("3.0.0.0")]

namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly Collection<string> typeNames = new Collection<string>();
        private readonly PSMemberInfoCollection<PSPropertyInfo> properties = new PSMemberInfoCollection<PSPropertyInfo>();
        private readonly string text;
        public PSObject(object obj) { BaseObject = obj; }
        internal PSObject(object obj, IEnumerable<string> typeNames, string text) : this(obj)
        {
            foreach (string name in typeNames)
                this.typeNames.Add(name);
            this.text = text;
        }
        public object BaseObject { get; private set; }
        public Collection<string> TypeNames { get { return typeNames; } }
        public PSMemberInfoCollection<PSPropertyInfo> Properties { get { return properties; } }
        public static PSObject AsPSObject(object obj) { return obj as PSObject ?? new PSObject(obj); }
        public override string ToString() { return text ?? Convert.ToString(BaseObject, CultureInfo.CurrentCulture); }
    }

    /// <summary>The base object of an object that is only its properties</summary>
    public class PSCustomObject { }

    public abstract class PSMemberInfo
    {
        public string Name { get; protected set; }
        public abstract object Value { get; set; }
    }

    public abstract class PSPropertyInfo : PSMemberInfo { }

    public class PSNoteProperty : PSPropertyInfo
    {
        public PSNoteProperty(string name, object value) { Name = name; Value = value; }
        public override object Value { get; set; }
    }

    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSMemberInfo
    {
        private readonly List<T> members = new List<T>();
        internal void Add(T member) { members.Add(member); }
        public IEnumerator<T> GetEnumerator() { return members.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return members.GetEnumerator(); }
    }

    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password) { UserName = userName; Password = password; }
        public string UserName { get; private set; }
        public SecureString Password { get; private set; }
    }

    public enum PSCredentialTypes { Generic = 1, Domain = 2, Default = 3 }
    public enum PSCredentialUIOptions { None = 0, ValidateUserNameSyntax = 1, AlwaysPrompt = 2, ReadOnlyUserName = 3, Default = 1 }
    public class ProgressRecord { }
    public class PipelineStoppedException : Exception { }

    public class ErrorRecord
    {
        private readonly string text;
        internal ErrorRecord(string text, string id) { this.text = text; FullyQualifiedErrorId = id; }
        public string FullyQualifiedErrorId { get; private set; }
        public override string ToString() { return text; }
    }

    public static class LanguagePrimitives
    {
        public static bool TryConvertTo(object valueToConvert, Type resultType, out object result)
        {
            result = null;
            object value = valueToConvert is PSObject ? ((PSObject)valueToConvert).BaseObject : valueToConvert;
            try
            {
                if (value == null || resultType.IsInstanceOfType(value))
                    result = value;
                else if (resultType.IsArray && value is IList)
                {
                    IList list = (IList)value;
                    Array array = Array.CreateInstance(resultType.GetElementType(), list.Count);
                    for (int i = 0; i < list.Count; i++)
                    {
                        object element;
                        if (!TryConvertTo(list[i], resultType.GetElementType(), out element))
                            return false;
                        array.SetValue(element, i);
                    }
                    result = array;
                }
                else if (resultType.IsEnum)
                    result = Enum.Parse(resultType, value.ToString(), true);
                else
                    result = Convert.ChangeType(value, resultType, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class PSDataCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        internal void Add(T item) { lock (items) items.Add(item); }
        public int Count { get { return items.Count; } }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public sealed class PSDataStreams
    {
        private readonly PSDataCollection<ErrorRecord> error = new PSDataCollection<ErrorRecord>();
        public PSDataCollection<ErrorRecord> Error { get { return error; } }
    }

    /// <summary>A pipeline: its script runs in pwsh when invoked</summary>
    public sealed class PowerShell : IDisposable
    {
        // Runs the script (command.ps1) dot-sourced, so that `exit` ends only it: a script that parsed
        // and did not reach its end without ending pwsh (as a thrown error would) called exit.
        private const string DriverStart =
            "$PSStyle.OutputRendering = 'PlainText'\n" +
            "$errors = $null; $null = [Management.Automation.Language.Parser]::ParseFile(\"$PSScriptRoot/command.ps1\", [ref]$null, [ref]$errors)\n";
        // Out-Default: the output is formatted to the host's width, the errors go to stderr as their text
        private const string ToHost =
            ". \"$PSScriptRoot/command.ps1\" 2>&1 | ForEach-Object { if ($_ -is [Management.Automation.ErrorRecord]) { [Console]::Error.WriteLine($_.ToString()) } else { $_ } } | Out-String -Stream -Width $args[0]\n";
        // Results: the output objects to output.xml, the error records (a thrown one too) to errors.xml
        private const string ToResults =
            "$failed = [Collections.Generic.List[object]]::new()\n" +
            "& { try { . \"$PSScriptRoot/command.ps1\" 2>&1 } catch { $_ } } | ForEach-Object { if ($_ -is [Management.Automation.ErrorRecord]) { $failed.Add($_) } else { $_ } } | Export-Clixml -Depth 1 \"$PSScriptRoot/output.xml\"\n" +
            "$failed | Export-Clixml -Depth 1 \"$PSScriptRoot/errors.xml\"\n";
        private const string DriverEnd =
            "if (-not $errors -and -not $global:__finished) { [IO.File]::WriteAllText(\"$PSScriptRoot/exit\", \"$LASTEXITCODE\") }\n" +
            "[IO.File]::WriteAllText(\"$PSScriptRoot/location\", (Get-Location -PSProvider FileSystem).ProviderPath)\n";
        private string script = "";
        private bool outDefault;
        private Process process;
        private readonly PSDataStreams streams = new PSDataStreams();

        public static PowerShell Create() { return new PowerShell(); }
        public Runspace Runspace { get; set; }
        public PSDataStreams Streams { get { return streams; } }

        public PowerShell AddScript(string script)
        {
            this.script = script;
            return this;
        }

        public PowerShell AddCommand(string cmdlet)
        {
            if (!string.Equals(cmdlet, "Out-Default", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The stand-in engine pipes a script only to Out-Default.");
            outDefault = true;
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> results = new Collection<PSObject>();
            string dir = Path.Combine(Path.GetTempPath(), "pwsh-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "command.ps1"), script + "\n$global:__finished = 1\n");
                File.WriteAllText(Path.Combine(dir, "run.ps1"), DriverStart + (outDefault ? ToHost : ToResults) + DriverEnd);
                ProcessStartInfo info = new ProcessStartInfo(FindPwsh(), "-NoProfile -NonInteractive -NoLogo -File \"" + Path.Combine(dir, "run.ps1") + "\" " + Runspace.host.UI.RawUI.WindowSize.Width);
                info.UseShellExecute = false;
                info.WorkingDirectory = Runspace.location;
                info.RedirectStandardInput = info.RedirectStandardOutput = info.RedirectStandardError = true;
                info.StandardOutputEncoding = info.StandardErrorEncoding = new UTF8Encoding(false);
                using (Process p = new Process())
                {
                    p.StartInfo = info;
                    p.OutputDataReceived += delegate(object s, DataReceivedEventArgs e)
                    {
                        if (e.Data == null) return;
                        lock (results)
                            Runspace.host.UI.WriteLine(e.Data);
                    };
                    p.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e)
                    {
                        if (e.Data != null) streams.Error.Add(new ErrorRecord(e.Data, null));
                    };
                    p.Start();
                    process = p;
                    p.StandardInput.Close();
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    p.WaitForExit();
                    process = null;
                }
                if (File.Exists(Path.Combine(dir, "output.xml")))
                    foreach (PSObject result in CliXml.Read(Path.Combine(dir, "output.xml")))
                        results.Add(result);
                if (File.Exists(Path.Combine(dir, "errors.xml")))
                    foreach (PSObject error in CliXml.Read(Path.Combine(dir, "errors.xml")))
                        streams.Error.Add(new ErrorRecord(error.ToString(), CliXml.Property(error, "FullyQualifiedErrorId")));
                if (File.Exists(Path.Combine(dir, "location")))
                    Runspace.location = File.ReadAllText(Path.Combine(dir, "location"));
                if (File.Exists(Path.Combine(dir, "exit")))
                {
                    int code;
                    int.TryParse(File.ReadAllText(Path.Combine(dir, "exit")), out code);
                    Runspace.host.SetShouldExit(code);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
            return results;
        }

        /// <summary>Stops the running pipeline</summary>
        public void Stop()
        {
            Process p = process;
            if (p == null)
                return;
            try
            {
                // pwsh, the dotnet tool, runs PowerShell in a child process: that one ends too
                string children = "/proc/" + p.Id + "/task/" + p.Id + "/children";
                if (File.Exists(children))
                    foreach (string id in File.ReadAllText(children).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        Process.GetProcessById(int.Parse(id)).Kill();
                p.Kill();
            }
            catch (Exception)
            {
                // it ended meanwhile
            }
        }

        public void Dispose() { Stop(); }

        private static string FindPwsh()
        {
            foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
                if (dir.Length > 0 && File.Exists(Path.Combine(dir, "pwsh")))
                    return Path.Combine(dir, "pwsh");
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet/tools/pwsh");
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(PSHost host) { return new Runspace(host); }
    }

    /// <summary>The host and the current location that the pipelines share</summary>
    public class Runspace : IDisposable
    {
        internal readonly PSHost host;
        internal string location;
        internal Runspace(PSHost host) { this.host = host; }
        public void Open() { location = Environment.CurrentDirectory; }
        public void Dispose() { }
    }
}

namespace System.Management.Automation.Host
{
    public abstract class PSHost
    {
        public abstract PSHostUserInterface UI { get; }
        public abstract void EnterNestedPrompt();
        public abstract void SetShouldExit(int exitCode);
    }

    public abstract class PSHostUserInterface
    {
        public abstract PSHostRawUserInterface RawUI { get; }
        public abstract void Write(string value);
        public abstract void WriteLine(string value);
        public virtual void WriteLine() { WriteLine(""); }
        public abstract void WriteErrorLine(string value);
    }

    public abstract class PSHostRawUserInterface
    {
        public abstract Size WindowSize { get; set; }
    }

    public struct Size
    {
        public Size(int width, int height) : this() { Width = width; Height = height; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    // Types in the signatures of the host's members
    public struct Coordinates { }
    public struct Rectangle { }
    public struct BufferCell { }
    public struct KeyInfo { }
    [Flags] public enum ReadKeyOptions { AllowCtrlC = 1, NoEcho = 2, IncludeKeyDown = 4, IncludeKeyUp = 8 }

    public class FieldDescription
    {
        public FieldDescription(string name) { Name = name; }
        public string Name { get; private set; }
        public string ParameterAssemblyFullName { get; set; }
    }

    public sealed class ChoiceDescription
    {
        public ChoiceDescription(string label, string helpMessage) { Label = label; HelpMessage = helpMessage; }
        public string Label { get; private set; }
        public string HelpMessage { get; set; }
    }
}

/*
 * Implements the PowerShell host user interface over the SSH console object _psHost. Output goes
 * through the raw UI or straight to the console, with colours set before each write and reset
 * afterwards. All input goes through ReadInputLine, which loops over console input events:
 * completed lines are returned, completion requests go to _lineHandler, and arrow keys go to the
 * _history transcript. Prompt, PromptForChoice, PromptForCredential and ReadLineAsSecureString are
 * each built on that loop. Error lines can be redirected into the ShellHost context instead of
 * being shown in red.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Collections.ObjectModel;
using System.Security;
using System.Management.Automation.Runspaces;
using System.Collections;
namespace PowerShellServer.core
{
    using nsoftware.core;
    internal class SshHostUserInterface : PSHostUserInterface
    {
        private string _caption = "";
        private ResponseStore _lineHandler = new ResponseStore();
        private const char PASSWORD_MASK_CHAR = '*';
        private ConsoleOutput _rawUI = null;
        private IRawConsole _psHost = null;
        private TranscriptWriter _history = null;
        private string _lastInput = "";
        private ShellHost _context = null;
        /// <summary>
        /// When true, error lines go to the context instead of the console.
        /// </summary>
        private bool _muteErrors = false;
        public override PSHostRawUserInterface RawUI { get { return _rawUI; } }
        public SshHostUserInterface(ShellHost context, IRawConsole psHost)
        {
            _context = context;
            _psHost = psHost;
            // Registers Clear with the console, so an external clear also resets the completion
            // state in _lineHandler.
            psHost.dn(new EventHandler(Clear));
            _rawUI = new ConsoleOutput(psHost);
            _history = new TranscriptWriter();
        }
        public void SetErrorsToOutput(bool value_)
        {
            _muteErrors = value_;
        }
        /// <summary>
        /// Caption and message are written even when empty. Each field is read with a prompt built
        /// from its name, and IList types go through the array reader. A repeated field name makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public override Dictionary<string, PSObject> Prompt(
            string caption,
            string message,
            Collection<FieldDescription> descriptions)
        {
            WriteLine(caption);
            WriteLine(message);
            Dictionary<string, PSObject> dic = new Dictionary<string, PSObject>();
            foreach (FieldDescription fd in descriptions)
            {
                Type fieldType = Type.GetType(fd.ParameterAssemblyFullName);
                if (typeof(IList).IsAssignableFrom(fieldType))
                {
                    dic.Add(fd.Name, GetArrayInput(fd.Name, fieldType));
                }
                else
                {
                    dic.Add(fd.Name, GetInput(fd.Name, fieldType));
                }
            }
            return dic;
        }
        public override string ReadLine()
        {
            return ReadLineWithPrompt("");
        }
        public string ReadLineWithPrompt(string prompt)
        {
            return ReadInputLine(prompt, true, null, null);
        }
        /// <summary>
        /// mask is null for echoed input and PASSWORD_MASK_CHAR for hidden input. The prompt is
        /// sent only when non-empty. Returns null when an Underline event arrives, and callers
        /// treat that as cancellation.
        /// </summary>
        public string ReadInputLine(string prompt, bool addToHistory, char? mask, InputOptions autoCompleteCallback)
        {
            _psHost.du(mask);
            InputResult input;
            TextInput cmdInput;
            string lineVal;
            if (!String.IsNullOrEmpty(prompt))
            {
                _caption = prompt;
                _psHost.eb(prompt);
            }
            while (true)
            {
                try
                {
                    input = _psHost.d8();
                    switch (input.cs())
                    {
                        case CharacterFlags.Bold:
                            cmdInput = (TextInput)input;
                            lineVal = cmdInput.b();
                            // A text event whose mode is not Single is a completion request. The
                            // line is replaced, and reading continues without returning.
                            if (cmdInput.a() != ConnectionMode.Single)
                            {
                                ProcessInput(lineVal, cmdInput.a());
                                continue;
                            }
                            // Blank or whitespace-only lines never enter history, and neither does
                            // any input read with addToHistory false (credentials).
                            if (addToHistory && lineVal.Trim().Length > 0)
                            {
                                _history.a(lineVal);
                                _lastInput = lineVal;
                            }
                            WriteLine();
                            return lineVal;
                        case CharacterFlags.Italic:
                            // The completion state is reset before every key event. Key handling
                            // runs only for history-enabled reads, so password reads ignore these
                            // keys.
                            _lineHandler.a();
                            if (addToHistory)
                                ProcessInput((InputRequest)input);
                            continue;
                        case CharacterFlags.Wide:
                            continue;
                        case CharacterFlags.Underline:
                            return null;
                        default:
                            continue;
                    }
                }
                catch (PipelineStoppedException)
                {
                    // Moves to a fresh line before rethrowing, so output after a stopped pipeline
                    // does not follow the half-typed input.
                    WriteLine();
                    throw;
                }
            }
        }
        private void ProcessInput(string lineVal, ConnectionMode command)
        {
            string replaceString = null;
            if (command == ConnectionMode.Multiple)
            {
                // Multiple mode uses c and every other mode uses b. Either result is passed to d6.
                replaceString = _lineHandler.c((ServerOptions)_context, lineVal);
            }
            else
            {
                replaceString = _lineHandler.b((ServerOptions)_context, lineVal);
            }
            _psHost.d6(replaceString);
        }
        private void ProcessInput(InputRequest key)
        {
            string replaceString;
            // Up and down arrows step through the transcript. A newline key goes to d2 and any
            // other key goes to d3.
            if (key.b() == fw.down || key.b() == fw.up)
            {
                replaceString = _history.a(key.b(), key.a());
                _psHost.d6(replaceString);
            }
            else if (key.b() == fw.newline)
                _psHost.d2(key.a());
            else
                _psHost.d3(key.a());
        }
        public override void Write(
            ConsoleColor foregroundColor,
            ConsoleColor backgroundColor,
            string value)
        {
            _psHost.d7(backgroundColor, foregroundColor);
            Write(value);
            // Resetting both colours to null after each write keeps later plain output in default
            // colours.
            _psHost.d7(null, null);
        }
        public override void Write(string value)
        {
            // Only a value that is exactly "\n" becomes "\r\n"; newlines inside longer strings are
            // left as they are.
            if (value == "\n") value = "\r\n";
            _rawUI.b(value);
        }
        public override void WriteDebugLine(string message)
        {
            Write(null, ConsoleColor.Yellow, message);
        }
        public override void WriteErrorLine(string value)
        {
            // Muted errors get a trailing "\n" and are handed to the context rather than printed.
            if (_muteErrors)
            {
                _context.b(value + "\n");
            }
            else
            {
                Write(null, ConsoleColor.Red, value);
            }
        }
        public override void WriteLine(string value)
        {
            _rawUI.a(value);
        }
        /// <summary>
        /// Progress records are dropped, so no progress bar is ever drawn.
        /// </summary>
        public override void WriteProgress(
            long sourceId,
            ProgressRecord record
        )
        { }
        public override void WriteVerboseLine(string message)
        {
            Write(null, ConsoleColor.Yellow, message);
        }
        public override void WriteWarningLine(string message)
        {
            Write(null, ConsoleColor.Yellow, message);
        }
        private void Write(ConsoleColor? backgroundColor, ConsoleColor? foregroundColor, string value)
        {
            _psHost.d7(backgroundColor, foregroundColor);
            _psHost.ea(value);
            _psHost.d7(null, null);
        }
        /// <summary>
        /// The credential type and UI options are ignored; this forwards to the four-argument
        /// overload.
        /// </summary>
        public override PSCredential PromptForCredential(
            string caption,
            string message,
            string userName,
            string targetName,
            PSCredentialTypes allowedCredentialTypes,
            PSCredentialUIOptions options
        )
        {
            return PromptForCredential(caption, message, userName, targetName);
        }
        public override PSCredential PromptForCredential(
            string caption,
            string message,
            string userName,
            string targetName
        )
        {
            // The user name is asked for only when the caller gave none. Cancelling either read
            // returns null instead of a partial credential.
            if (String.IsNullOrEmpty(userName))
            {
                userName = ReadInputLine("User: ", false, null, null);
                if (userName == null)
                    return null;
            }
            string password = ReadInputLine("Password: ", false, PASSWORD_MASK_CHAR, null);
            if (password == null)
                return null;
            SecureString securePassword = new SecureString();
            foreach (char ch in password)
            {
                securePassword.AppendChar(ch);
            }
            return new PSCredential(userName, securePassword);
        }
        public override SecureString ReadLineAsSecureString()
        {
            string password = ReadInputLine("", false, PASSWORD_MASK_CHAR, null);
            if (password == null)
                return null;
            SecureString securePassword = new SecureString();
            foreach (char ch in password)
            {
                securePassword.AppendChar(ch);
            }
            return securePassword;
        }
        /// <summary>
        /// With labels "&amp;Yes" and "&amp;No" and default 0, the prompt reads "[Y] Yes  [N] No
        /// [?] Help (default is "Y"): ". An empty or cancelled read returns the default, and "?"
        /// prints help and asks again. Input that matches no choice also asks again.
        /// </summary>
        public override int PromptForChoice(
            string caption,
            string message,
            Collection<ChoiceDescription> choices,
            int defaultChoice
        )
        {
            Write(null, ConsoleColor.White, caption);
            WriteLine(message);
            StringBuilder defaultResponse = new StringBuilder();
            foreach (ChoiceDescription cd in choices)
            {
                defaultResponse.AppendFormat("[{0}] {1}  ",
                    GetHotkeroAndLabel(cd.Label),
                    cd.Label.Replace("&", ""));
            }
            defaultResponse.AppendFormat("[?] Help (default is \"{0}\"): ",
                GetHotkeroAndLabel(choices[defaultChoice].Label));
            while (true)
            {
                string temp = ReadLineWithPrompt(defaultResponse.ToString());
                if (!String.IsNullOrEmpty(temp))
                {
                    if (temp == "?")
                    {
                        WriteChoiceHelp(choices);
                        continue;
                    }
                    for (int i = 0; i < choices.Count; i++)
                    {
                        string s = GetHotkeyFromLabel(choices[i].Label);
                        // A choice is matched when the text after its '&' begins with the input,
                        // ignoring case. For "&Yes", both "y" and "ye" pick index 0, and the first
                        // match in list order wins.
                        if (s.StartsWith(temp, StringComparison.CurrentCultureIgnoreCase))
                            return i;
                    }
                }
                else
                {
                    break;
                }
            }
            return defaultChoice;
        }
        private void WriteChoiceHelp(Collection<ChoiceDescription> choices)
        {
            foreach (ChoiceDescription cd in choices)
            {
                WriteLine(String.Format("{0} - {1}",
                    GetHotkeroAndLabel(cd.Label), cd.HelpMessage));
            }
        }
        private string GetHotkeyFromLabel(string label)
        {
            int ampIndx = label.IndexOf('&');
            if (ampIndx >= 0)
                return label.Substring(ampIndx + 1);
            return label;
        }
        /// <summary>
        /// Returns the character after the first '&amp;', or the first character when there is
        /// none, upper-cased. For example, "Save &amp;As" gives 'A'.
        /// </summary>
        private char GetHotkeroAndLabel(string label)
        {
            char hotkey = label[0];
            int ampIndx = label.IndexOf('&');
            if (ampIndx >= 0)
                hotkey = label[ampIndx + 1];
            return Char.ToUpper(hotkey);
        }
        /// <summary>
        /// Only single-dimension arrays are supported; other list types throw. Elements are read
        /// with prompts "name[0]: ", "name[1]: " and so on until an empty line. Each element is
        /// converted to the element type, and then the whole list is converted to the array type.
        /// </summary>
        private PSObject GetArrayInput(string arrayName, Type arrayType)
        {
            if (!arrayType.IsArray)
                throw new NotImplementedException("Can't prompt for non-array list types");
            if (arrayType.GetArrayRank() != 1)
                throw new NotImplementedException("Can't prompt for arrays with rank > 1");
            Type elementType = arrayType.GetElementType();
            int index = 0;
            List<object> inputObjects = new List<object>();
            while (true)
            {
                string d = String.Format("{0}[{1}]: ", arrayName, index++);
                string input = ReadLineWithPrompt(d);
                if (String.IsNullOrEmpty(input))
                    break;
                else
                    inputObjects.Add(PSObject.AsPSObject(GetIndivdualInput(input, elementType)));
            }
            return GetIndivdualInput(inputObjects, arrayType);
        }
        private PSObject GetIndivdualInput(Object input, Type pst)
        {
            Object outputObject;

            // When conversion fails, the raw input is kept. For example, "abc" asked for as int
            // stays a string inside the PSObject.
            if (!LanguagePrimitives.TryConvertTo(input, pst, out outputObject))
                outputObject = input;
            return PSObject.AsPSObject(outputObject);
        }
        private PSObject GetInput(string prompt, Type pst)
        {
            string inp = ReadLineWithPrompt(prompt + ": ");
            return GetIndivdualInput(inp, pst);
        }
        private void Clear(object sender, EventArgs eargs)
        {
            _lineHandler.a();
        }
    }
}

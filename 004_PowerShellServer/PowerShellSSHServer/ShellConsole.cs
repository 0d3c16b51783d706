#region Using Directives

using System;
using System.Collections.Generic;
using System.Management.Automation.Host;
using System.Text;

#endregion

namespace PowerShellServer.core
{
    /// <summary>What IRawConsole.d8 read: Bold a line (TextInput), Italic a key (InputRequest), Wide nothing to act on, Underline the end of input</summary>
    public enum CharacterFlags { Bold, Italic, Wide, Underline }

    /// <summary>How a line ended: Single Enter, Multiple Tab (next completion), Reverse Shift+Tab (previous completion)</summary>
    public enum ConnectionMode { Single, Multiple, Reverse }

    /// <summary>Keys for the history (up, down) and Ctrl+C (newline: the line is dropped)</summary>
    public enum fw { up, down, newline }

    public delegate string InputOptions(string line);

    public class InputResult
    {
        private readonly CharacterFlags _kind;

        public InputResult(CharacterFlags kind)
        {
            _kind = kind;
        }

        public CharacterFlags cs()
        {
            return _kind;
        }
    }

    public class TextInput : InputResult
    {
        private readonly ConnectionMode _mode;
        private readonly string _line;

        public TextInput(ConnectionMode mode, string line) : base(CharacterFlags.Bold)
        {
            _mode = mode;
            _line = line;
        }

        public ConnectionMode a()
        {
            return _mode;
        }

        public string b()
        {
            return _line;
        }
    }

    public class InputRequest : InputResult
    {
        private readonly fw _key;
        private readonly string _line;

        public InputRequest(fw key, string line) : base(CharacterFlags.Italic)
        {
            _key = key;
            _line = line;
        }

        /// <summary>The line being edited</summary>
        public string a()
        {
            return _line;
        }

        public fw b()
        {
            return _key;
        }
    }

    /// <summary>
    /// The terminal of a session as its UI uses it
    /// </summary>
    public interface IRawConsole
    {
        /// <summary>Drops the line being edited (Ctrl+C) and prompts again on a new line</summary>
        void d2(string line);

        /// <summary>Clears the line being edited</summary>
        void d3(string line);

        /// <summary>Replaces the line being edited</summary>
        void d6(string line);

        /// <summary>Colours of what is written next; both null: the terminal's own</summary>
        void d7(ConsoleColor? background, ConsoleColor? foreground);

        /// <summary>Reads the next line or key</summary>
        InputResult d8();

        /// <summary>Adds a handler called when the user edits the line</summary>
        void dn(EventHandler handler);

        /// <summary>Echoes typed characters as the mask (null: as typed)</summary>
        void du(char? mask);

        /// <summary>Writes a line</summary>
        void ea(string text);

        /// <summary>Writes the prompt</summary>
        void eb(string prompt);

        void Write(string text);
    }

    /// <summary>
    /// The terminal of an SSH session channel: the client's keys come in as channel data and are edited
    /// into lines (echoed, with the cursor keys, Home, End, Backspace and Delete, when the client asked
    /// for a terminal); what is written goes out as channel data. For the cmdlet client the lines come
    /// as they are sent, and only the replies go out
    /// </summary>
    public class InputStream : IRawConsole
    {
        private readonly IFileTransfer _connection;
        private readonly string _channelId;
        private readonly bool _terminal;
        private readonly bool _cmdlet;
        private readonly ChannelReader _input = new ChannelReader();
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder _line = new StringBuilder();
        private int _cursor = 0;
        private string _prompt = "";
        private char? _mask = null;
        private bool _reading = false;
        private bool _lastCr = false;
        private EventHandler _edited = null;
        internal Action Interrupt = null;

        internal InputStream(IFileTransfer connection, string channelId, bool terminal, bool cmdlet)
        {
            _connection = connection;
            _channelId = channelId;
            _terminal = terminal;
            _cmdlet = cmdlet;
        }

        public bool IsTerminal { get { return _terminal; } }

        /// <summary>The client is the cmdlet client (Invoke-PowerShellServer): it reads XML replies</summary>
        public bool IsCmdlet { get { return _cmdlet; } }

        /// <summary>
        /// Data from the client; Ctrl+C while no line is read stops the running command
        /// </summary>
        internal void Feed(byte[] data)
        {
            Action interrupt = null;
            lock (_input)
            {
                if (!_reading && Array.IndexOf(data, (byte)3) >= 0)
                {
                    interrupt = Interrupt;
                    data = Array.FindAll(data, b => b != 3);
                }
                _input.Write(data);
            }
            if (interrupt != null)
                interrupt();
        }

        /// <summary>
        /// The end of input: the client sent EOF or the channel closed
        /// </summary>
        internal void End()
        {
            _input.End();
        }

        internal void WriteError(string text)
        {
            _connection.SendError(_channelId, Encoding.UTF8.GetBytes(text));
        }

        public void Write(string text)
        {
            if (!_cmdlet)
                _connection.SendData(_channelId, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>Sends the reply to a command line of the cmdlet client</summary>
        internal void Reply(string xml)
        {
            _connection.SendData(_channelId, Encoding.UTF8.GetBytes(xml));
        }

        public void ea(string text)
        {
            Write(text + "\r\n");
        }

        public void eb(string prompt)
        {
            _prompt = prompt;
            Echo(prompt);
        }

        public void du(char? mask)
        {
            _mask = mask;
        }

        public void dn(EventHandler handler)
        {
            _edited += handler;
        }

        public void d7(ConsoleColor? background, ConsoleColor? foreground)
        {
            if (!_terminal)
                return;
            if (background == null && foreground == null)
                Write("\x1b[0m");
            if (foreground != null)
                Write("\x1b[" + AnsiColor(foreground.Value, 30) + "m");
            if (background != null)
                Write("\x1b[" + AnsiColor(background.Value, 40) + "m");
        }

        private static int AnsiColor(ConsoleColor color, int basis)
        {
            // ConsoleColor's order (blue, green, red bits) to ANSI's (red, green, blue bits); bright from 8 up
            int[] ansi = { 0, 4, 2, 6, 1, 5, 3, 7 };
            return basis + ansi[(int)color & 7] + ((int)color >= 8 ? 60 : 0);
        }

        public void d2(string line)
        {
            _line.Length = 0;
            _cursor = 0;
            Echo("^C\r\n" + _prompt);
        }

        public void d3(string line)
        {
            Home();
            Echo(new string(' ', _line.Length) + new string('\b', _line.Length));
            _line.Length = 0;
        }

        public void d6(string line)
        {
            int old = _line.Length;
            Home();
            _line.Length = 0;
            _line.Append(line);
            _cursor = _line.Length;
            int pad = Math.Max(0, old - _line.Length);
            Echo(Shown(0, _line.Length) + new string(' ', pad) + new string('\b', pad));
        }

        public InputResult d8()
        {
            lock (_input)
                _reading = true;
            try
            {
                return ReadKeys();
            }
            finally
            {
                lock (_input)
                    _reading = false;
            }
        }

        private InputResult ReadKeys()
        {
            while (true)
            {
                int ch = Next();
                bool lf = ch == '\n' && _lastCr;
                _lastCr = ch == '\r';
                if (lf)
                    continue;
                if (_cmdlet && ch > 0 && ch != '\r' && ch != '\n')
                {
                    Insert((char)ch);
                    continue;
                }
                switch (ch)
                {
                    case -1:
                        return new InputResult(CharacterFlags.Underline);
                    case '\r':
                    case '\n':
                        string line = _line.ToString();
                        _line.Length = 0;
                        _cursor = 0;
                        return new TextInput(ConnectionMode.Single, line);
                    case '\t':
                        return new TextInput(ConnectionMode.Multiple, _line.ToString());
                    case 3:
                        return new InputRequest(fw.newline, _line.ToString());
                    case 4:
                        if (_line.Length == 0)
                            return new InputResult(CharacterFlags.Underline);
                        break;
                    case 8:
                    case 127:
                        if (_cursor > 0)
                        {
                            _cursor--;
                            Echo("\b");
                            Delete();
                        }
                        break;
                    case 27:
                        InputResult key = EscapeSequence();
                        if (key != null)
                            return key;
                        break;
                    default:
                        if (ch >= ' ')
                            Insert((char)ch);
                        break;
                }
            }
        }

        // ESC [ or ESC O, digits, a final character (VT100/xterm keys)
        private InputResult EscapeSequence()
        {
            int ch = Next();
            if (ch != '[' && ch != 'O')
                return null;
            int code = 0;
            while ((ch = Next()) >= '0' && ch <= '9')
                code = code * 10 + ch - '0';
            switch (ch)
            {
                case 'A':
                    return new InputRequest(fw.up, _line.ToString());
                case 'B':
                    return new InputRequest(fw.down, _line.ToString());
                case 'Z':
                    return new TextInput(ConnectionMode.Reverse, _line.ToString());
                case 'C':
                    if (_cursor < _line.Length)
                        Echo(Shown(_cursor++, 1));
                    break;
                case 'D':
                    if (_cursor > 0)
                    {
                        _cursor--;
                        Echo("\b");
                    }
                    break;
                case 'H':
                    Home();
                    break;
                case 'F':
                    EndOfLine();
                    break;
                case '~':
                    if (code == 1 || code == 7)
                        Home();
                    else if (code == 4 || code == 8)
                        EndOfLine();
                    else if (code == 3 && _cursor < _line.Length)
                        Delete();
                    break;
            }
            return null;
        }

        // The next character typed; -1 at the end of input
        private int Next()
        {
            char[] chars = new char[2];
            while (true)
            {
                int b = _input.ReadByte();
                if (b < 0)
                    return -1;
                if (_decoder.GetChars(new byte[] { (byte)b }, 0, 1, chars, 0) > 0)
                    return chars[0];
            }
        }

        private string Shown(int from, int count)
        {
            return _mask != null ? new string(_mask.Value, count) : _line.ToString(from, count);
        }

        private void Insert(char ch)
        {
            _line.Insert(_cursor, ch);
            Echo(Shown(_cursor, _line.Length - _cursor) + new string('\b', _line.Length - _cursor - 1));
            _cursor++;
            Edited();
        }

        // Deletes the character at the cursor
        private void Delete()
        {
            _line.Remove(_cursor, 1);
            Echo(Shown(_cursor, _line.Length - _cursor) + " " + new string('\b', _line.Length - _cursor + 1));
            Edited();
        }

        private void Home()
        {
            Echo(new string('\b', _cursor));
            _cursor = 0;
        }

        private void EndOfLine()
        {
            Echo(Shown(_cursor, _line.Length - _cursor));
            _cursor = _line.Length;
        }

        private void Edited()
        {
            if (_edited != null)
                _edited(this, EventArgs.Empty);
        }

        private void Echo(string text)
        {
            if (_terminal && text.Length > 0)
                Write(text);
        }
    }

    /// <summary>
    /// The raw UI of a session's terminal: its size and colours; a remote terminal has no screen buffer
    /// to read or write, nor single keys to read apart from its lines
    /// </summary>
    internal class ConsoleOutput : PSHostRawUserInterface
    {
        private const string NO_BUFFER = "The SSH terminal has no screen buffer.";
        private readonly IRawConsole _console;
        private Size _size = new Size(120, 24);
        private ConsoleColor _foreground = ConsoleColor.Gray;
        private ConsoleColor _background = ConsoleColor.Black;

        public ConsoleOutput(IRawConsole console)
        {
            _console = console;
        }

        /// <summary>Writes a line</summary>
        public void a(string value)
        {
            _console.ea(value);
        }

        /// <summary>Writes text</summary>
        public void b(string value)
        {
            _console.Write(value);
        }

        public override ConsoleColor ForegroundColor
        {
            get { return _foreground; }
            set { _foreground = value; _console.d7(_background, _foreground); }
        }

        public override ConsoleColor BackgroundColor
        {
            get { return _background; }
            set { _background = value; _console.d7(_background, _foreground); }
        }

        public override Size BufferSize { get { return _size; } set { _size = value; } }
        public override Size WindowSize { get { return _size; } set { _size = value; } }
        public override Size MaxWindowSize { get { return _size; } }
        public override Size MaxPhysicalWindowSize { get { return _size; } }
        public override int CursorSize { get; set; }
        public override string WindowTitle { get; set; }
        public override Coordinates CursorPosition { get { throw new NotSupportedException(NO_BUFFER); } set { throw new NotSupportedException(NO_BUFFER); } }
        public override Coordinates WindowPosition { get { throw new NotSupportedException(NO_BUFFER); } set { throw new NotSupportedException(NO_BUFFER); } }
        public override bool KeyAvailable { get { throw new NotSupportedException(NO_BUFFER); } }

        public override KeyInfo ReadKey(ReadKeyOptions options)
        {
            throw new NotSupportedException(NO_BUFFER);
        }

        public override void FlushInputBuffer()
        {
        }

        public override BufferCell[,] GetBufferContents(Rectangle rectangle)
        {
            throw new NotSupportedException(NO_BUFFER);
        }

        public override void ScrollBufferContents(Rectangle source, Coordinates destination, Rectangle clip, BufferCell fill)
        {
            throw new NotSupportedException(NO_BUFFER);
        }

        public override void SetBufferContents(Coordinates origin, BufferCell[,] contents)
        {
            throw new NotSupportedException(NO_BUFFER);
        }

        public override void SetBufferContents(Rectangle rectangle, BufferCell fill)
        {
            throw new NotSupportedException(NO_BUFFER);
        }
    }

    /// <summary>
    /// The history of the lines entered
    /// </summary>
    internal class TranscriptWriter
    {
        private readonly List<string> _lines = new List<string>();
        private int _position = 0;

        public void a(string line)
        {
            _lines.Add(line);
            _position = _lines.Count;
        }

        /// <summary>The line before (up) or after (down) the one shown last</summary>
        public string a(fw key, string current)
        {
            if (key == fw.up && _position > 0)
                _position--;
            else if (key == fw.down && _position < _lines.Count)
                _position++;
            return _position < _lines.Count ? _lines[_position] : "";
        }
    }

    /// <summary>
    /// The completions of the line on which Tab was pressed, stepped through by each further Tab
    /// </summary>
    internal class ResponseStore
    {
        private string[] _lines = null;
        private int _index = 0;

        /// <summary>The line was edited: the next Tab completes anew</summary>
        public void a()
        {
            _lines = null;
        }

        /// <summary>The previous completion</summary>
        public string b(ServerOptions completer, string line)
        {
            return Step(completer, line, -1);
        }

        /// <summary>The next completion</summary>
        public string c(ServerOptions completer, string line)
        {
            return Step(completer, line, 1);
        }

        private string Step(ServerOptions completer, string line, int step)
        {
            if (_lines == null)
            {
                _lines = completer.Complete(line);
                _index = step > 0 ? -1 : 0;
            }
            if (_lines.Length == 0)
                return line;
            _index = (_index + step + _lines.Length) % _lines.Length;
            return _lines[_index];
        }
    }
}

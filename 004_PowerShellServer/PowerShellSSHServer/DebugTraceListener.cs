#region Using Directives

using System;
using System.Diagnostics;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// Trace listener that hands the trace output on to the main window
    /// </summary>
    internal class DebugTraceListener : TraceListener
    {
        public static event Action<string> MessageWritten;

        public override void Write(string message)
        {
            MessageWritten?.Invoke(message);
        }

        public override void WriteLine(string message)
        {
            Write(message + Environment.NewLine);
        }
    }
}

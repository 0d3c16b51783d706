#region Using Directives

using System;
using System.Diagnostics;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// Logs an exception that happens before the main window exists, whatever the trace level
    /// </summary>
    internal class ExceptionLogger
    {
        public void LogException(string source, Exception ex)
        {
            Trace.WriteLine(string.Format("{0}: {1}", source, ex));
        }
    }
}

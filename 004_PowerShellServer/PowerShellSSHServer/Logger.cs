#region Using Directives

using System;
using System.Diagnostics;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// Writes the application log to the trace listeners (the main window, the log file
    /// and the event log), filtered by the PSTraceLevel setting
    /// </summary>
    internal static class Logger
    {
        private static TraceSwitch level = new TraceSwitch("PowerShellServer", "PowerShell Server trace level", "Info");

        public static void SetLevel(TraceLevel traceLevel)
        {
            level.Level = traceLevel;
        }

        /// <summary>
        /// Logs an error
        /// </summary>
        public static void a(string format, params object[] args)
        {
            Write(TraceLevel.Error, format, args);
        }

        /// <summary>
        /// Logs an information message
        /// </summary>
        public static void b(string format, params object[] args)
        {
            Write(TraceLevel.Info, format, args);
        }

        /// <summary>
        /// Logs a verbose message
        /// </summary>
        public static void c(string format, params object[] args)
        {
            Write(TraceLevel.Verbose, format, args);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(TraceLevel.Info, format, args);
        }

        public static void LogException(string source, Exception ex)
        {
            Write(TraceLevel.Error, "{0}: {1}", new object[] { source, ex });
        }

        private static void Write(TraceLevel messageLevel, string format, object[] args)
        {
            if (messageLevel <= level.Level)
            {
                Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", DateTime.Now, messageLevel, string.Format(format, args)));
            }
        }
    }
}

/*
 * Starts the program in one of three modes: a command-line action on the Windows service, an
 * interactive single-instance window, or the service process itself. Main first lets CheckCommand
 * handle any recognized switch and exit. Otherwise it reads the trace level and picks the
 * interactive or service path from the process environment. The interactive path takes a named
 * mutex so only one window runs, and a second launch instead broadcasts a registered message
 * asking the first to show its window. Each path adds its own trace listeners before running its
 * message loop or the service, then flushes trace output at exit.
 */
#region Using Directives

using System;
using System.Security.Principal;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Text;

#endregion

namespace PowerShellServer.core
{
    static class Program
    {
        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);
        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();
        [DllImport("kernel32.dll")]
        public static extern bool FreeConsole();
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();
        [DllImport("user32.dll")]
        public static extern void ShowWindow(IntPtr hWnd, int nCmdShow);
        private const string UniqueMutexName = "Global\\PowerShellSSHMutexf8d12c6f-8916-4afd-92ef-684ca5ecd004";
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so the
        /// running instance and a second launch agree on this message.
        /// </summary>
        public static readonly int RestoreWindowMessage = RegisterWindowMessage(string.Format("PSS_RESTOREWINDOW|{0}", "8d12c6f-8916-4afd-92ef-684ca5ecd004"));
        private const int SW_HIDE = 0;
        /// <summary>
        /// Set as soon as the interactive path owns the mutex, so HandleException can log even
        /// before the main form exists.
        /// </summary>
        private static bool appIsRunning = false;
        /// <summary>
        /// Non-null only in the interactive path once the form is created; from then on exceptions
        /// go through Logger.
        /// </summary>
        private static MainForm frmServer = null;
        /// <summary>
        /// Held for the whole run and closed at the end of Main.
        /// </summary>
        private static Mutex appSingleInstance = null;

        /// <summary>
        /// ShortForm of the RegisterWindowMessage API call
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static int RegisterFormattedMessage(string format, params object[] args)
        {
            return RegisterWindowMessage(string.Format(format, args));
        }

        /// <summary>
        /// Restore the PowerShell Server main window if it is already running
        /// </summary>
        private static void RestoreRunningWindow()
        {
            // 0xffff is the Win32 broadcast handle, so every top-level window receives the
            // message, including the running instance's window.
            PostMessage((IntPtr)0xffff, RestoreWindowMessage, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Event handler that is executed when a thread catches an exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Application_ThreadException(
            object sender, ThreadExceptionEventArgs e)
        {
            HandleException(e.Exception);
            Trace.Flush();
        }

        /// <summary>
        /// Event handler that is executed when a thread running in the domain cach an unhandled
        /// exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ApplicationDomain_UnhandledException(
            object sender, UnhandledExceptionEventArgs e)
        {
            HandleException((Exception)e.ExceptionObject);
            Trace.Flush();
        }

        /// <summary>
        /// Handles an application exception that ocurred
        /// unintentionally
        /// </summary>
        /// <param name="ex"></param>
        private static void HandleException(Exception ex)
        {
            string source = "Exception";

            // Only the interactive path sets these fields and registers the handlers: Logger is
            // used once the form exists, and a standalone ExceptionLogger covers the short span
            // before.
            if (null != frmServer)
            {
                Logger.LogException(source, ex);
            }
            else if (appIsRunning)
            {
                var exceptionLogger = new ExceptionLogger();
                exceptionLogger.LogException(source, ex);
            }
        }

        /// <summary>
        /// Program entry-point. Starts the WinForm
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // A recognized switch is handled and the process exits without touching the mutex,
            // trace settings or UI.
            if (CheckCommand(args))
            {
                return;
            }

            // Set the the trace level value get it from the registry
            TraceLevel traceLevel = (TraceLevel)(int)AppSettings.ReadSetting("PSTraceLevel", 3);
            // The stored PSTraceLevel must be an integer for the unbox to succeed; the default 3
            // maps to TraceLevel.Info.
            Logger.SetLevel(traceLevel);

            // Mono reports no interactive user; there a plain start (not mono-service) is interactive
            if (Environment.UserInteractive || (Type.GetType("Mono.Runtime") != null && AppDomain.CurrentDomain.IsDefaultAppDomain()))
            {
                // The first instance gets true and keeps the mutex; a later launch, or a failure
                // to create the mutex, takes the restore branch.
                if (IsSingletonApp())
                {
                    appIsRunning = true;
                    StartProgramNormally();
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // Both handlers are in place before the form is built, so a failure in its
                    // constructor is still logged, through ExceptionLogger because frmServer is
                    // not yet set.
                    Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ApplicationDomain_UnhandledException);
                    frmServer = new MainForm();
                    StartInteractive();
                    Application.Run(frmServer);
                    EndProgramNormally();
                }
                else
                {
                    // Another instance holds the mutex, so this one only asks it to show its
                    // window and then falls through to exit.
                    RestoreRunningWindow();
                }
            }
            else
            {
                StartProgramNormally();
                StartAsService();

                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { new PowerShellService() };

                // ServiceBase.Run blocks for the life of the service and returns once the SCM
                // stops it.
                ServiceBase.Run(ServicesToRun);

                EndProgramNormally();
            }

            Trace.Flush();

            // Close the mutex when the app exits
            if (null != appSingleInstance)
            {
                // In the second-instance branch the mutex object exists but is not owned; closing
                // it only releases this process's handle.
                appSingleInstance.Close();
            }
        }

        /// <summary>
        /// Avoid multiple instances of the PowerShell Server application
        /// </summary>
        /// <returns></returns>
        private static bool IsSingletonApp()
        {
            try
            {
                bool mutexResult = false;
                // The out flag is true only when this call created the named mutex, which also
                // gives this thread initial ownership; the Global prefix makes it visible across
                // user sessions.
                appSingleInstance = new Mutex(true, UniqueMutexName, out mutexResult);
                return mutexResult;
            }
            catch
            {
                // Any failure is treated as another instance already running.
                return false;
            }
        }

        private static bool CheckCommand(string[] args)
        {
            bool silent = false;

            // Look for the silent flag
            foreach (var param in args)
            {
                // The /silent switch is found in a first pass so it applies wherever it appears;
                // for example "/RegisterService /silent" re-registers without a message box.
                if (param.ToLower() == "/silent")
                {
                    silent = true;
                    break;
                }
            }

            // Matching ignores case and the first recognized command wins; each returns true so
            // Main exits, while unrecognized arguments fall through to a normal start.
            foreach (var param in args)
            {
                if (param.ToLower() == "/servicestart")
                {
                    StartStopService(true);
                    return true;
                }
                else if (param.ToLower() == "/servicestop")
                {
                    StartStopService(false);
                    return true;
                }
                else if (param.ToLower() == "/registerservice")
                {
                    try
                    {
                        // Uninstalling first makes this a re-registration; UninstallService only
                        // logs its own errors, so a service that was never installed does not
                        // block the install.
                        ServiceManager.UninstallService();

                        ServiceManager.EnsureInstalled();

                        if (!silent)
                        {
                            ShowMessageBox("Service registered successfully");
                        }
                    }
                    catch (Exception e)
                    {
                        if (!silent)
                        {
                            ShowMessageBox("The service could not be registered with the SCM:\r\n" + e.Message);
                        }
                    }
                    return true;
                }
                else if (param.ToLower() == "/unregisterservice")
                {
                    // Unregistering shows no message whether or not /silent is given.
                    ServiceManager.UninstallService();
                    return true;
                }
                else if (param.ToLower() == "/?")
                {
                    var sb = new StringBuilder();
                    sb.
                        AppendLine(@"PowerShellSSHServer.exe [command]").
                        AppendLine(@"If a command is not specified, the interactive console is started.").
                        AppendLine(@"Command can be one of the following:").
                        AppendLine(@"   /ServiceStart: start the PowerShell Server Win32 service").
                        AppendLine(@"   /ServiceStop: stop the PowerShell Server Win32 service (if currently running)").
                        AppendLine(@"   /RegisterService: register the PowerShell Server Win32 service with the SCM again").
                        AppendLine(@"   /UnregisterService: remove the PowerShell Server Win32 service from the SCM");
                    ShowMessageBox(sb.ToString());
                    return true;
                }
            }

            return false;
        }

        private static void ShowMessageBox(string message)
        {
            MessageBox.Show(message, "PowerShell Server V5 ", MessageBoxButtons.OK);
        }

        private static void StartStopService(bool startService)
        {
            try
            {
                if (startService)
                {
                    // The flag is stored before starting; SetupFileLogging reads it to keep an
                    // interactive instance from also writing the log file, and stopping does not
                    // clear it.
                    AppSettings.WriteBoolSetting("RunAsAService", true);
                    ServiceManager.StartService();
                }
                else
                {
                    ServiceManager.StopService();
                }
            }
            catch (Exception e)
            {
                // Errors are shown even with /silent, since the flag is not passed here.
                MessageBox.Show("An error ocurred when changing the service status: " + e.Message, "PowerShell Server V5 ",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void StartProgramNormally()
        {
            // Detaching from any console happens both at the start and at the end of each run
            // path.
            EndProgramNormally();
        }

        private static void EndProgramNormally()
        {
            FreeConsole();
        }

        public static void SetupFileLogging(bool regularOutput)
        {
            // Any earlier file listener is closed first, so calling this again swaps the log file
            // instead of adding a second writer.
            RemoveTraceTextWriter();
            bool addFileOutput = true;

            // With regularOutput true (interactive) and RunAsAService set, the window leaves the
            // log file to the service; the service passes false and logs whenever LogToFile holds
            // a path.
            if (regularOutput && AppSettings.IsRunAsService())
                addFileOutput = false;

            string logFile = (string)AppSettings.ReadSetting("LogToFile", "");
            if (!string.IsNullOrEmpty(logFile) && addFileOutput)
            {
                TextWriterTraceListener fileTracer
                    = new TextWriterTraceListener(logFile);
                // AutoFlush sends each trace line to the file without waiting for Trace.Flush.
                Trace.AutoFlush = true;
                Trace.Listeners.Add(fileTracer);
            }
        }

        /// <summary>
        /// Removes the file tracer so that it can be closed
        /// </summary>
        private static void RemoveTraceTextWriter()
        {
            // Remove the text writer so that it can be flushed
            for (int i = 0; i < Trace.Listeners.Count; i++)
            {
                // Only the first TextWriterTraceListener is closed and removed; returning right
                // after RemoveAt avoids walking indexes that just shifted.
                if (Trace.Listeners[i] is TextWriterTraceListener)
                {
                    Trace.Listeners[i].Close();
                    Trace.Listeners.RemoveAt(i);
                    return;
                }
            }
        }

        private static void StartInteractive()
        {
            SetupFileLogging(true);

            TraceListener textBoxTracer = new DebugTraceListener();
            Trace.Listeners.Add(textBoxTracer);
        }

        private static void StartAsService()
        {
            SetupFileLogging(false);

            // Service output also goes to the Windows event log under the "PowerShell Server"
            // source, alongside the optional file.
            TraceListener eventLogTracer = new EventLogTraceListener("PowerShell Server");
            Trace.Listeners.Add(eventLogTracer);
        }
    }
}

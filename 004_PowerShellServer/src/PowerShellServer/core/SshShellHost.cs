/*
 * Adapts a ShellHost context to the server session interfaces, forwarding banner output, reset,
 * exit, commands and window size to it. Send creates the context, so it must be called before any
 * method that uses it.
 */
using System;
using System.Management.Automation.Host;
namespace PowerShellServer.core
{
    using nsoftware.core;
    public class SshShellHost : IServerSession, IShellHost
    {
        private ShellHost _context = null;
        public bool IsConnected()
        {
            // The connection state and exit code are both fixed here and do not depend on the
            // context.
            return true;
        }
        public void Send(InputStream io)
        {
            if (io == null)
                throw new ArgumentNullException("io");
            _context = new ShellHost(io);
        }
        public void Connect()
        {
            string banner = (string)AppSettings.ReadSetting("Banner", nsoftware.core.Properties.Resources.DefaultBanner);
            _context.UI.WriteLine(banner);
        }
        public void SendText(string setPrompt)
        {
        }
        public void Reset()
        {
            _context.l();
            _context.EnterNestedPrompt();
        }
        public void Start()
        {
            _context.SetShouldExit(0);
        }
        /// <summary>
        /// Dispose clears _context, so a later call to a method that uses the context throws a
        /// NullReferenceException until Send is called again.
        /// </summary>
        public void Dispose()
        {
            if (_context != null)
            {
                _context.Dispose();
                _context = null;
            }
        }
        public int GetExitCode()
        {
            return 0;
        }
        public void ExecuteCommand(string command)
        {
            _context.eg(command);
        }
        public void SetWindowSize(int width, int height)
        {
            _context.dc(width, height);
        }
    }
}

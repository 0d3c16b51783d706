#region Using Directives

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// The user the key-selection window lists the user certificate stores of: a(user, password) logs the
    /// Windows account on and impersonates it, a() goes back to the program's own user
    /// </summary>
    internal class UserContext
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        private WindowsImpersonationContext impersonation = null;

        public void a(string userName, string password)
        {
            a();
            string domain = ".";
            string user = userName;
            int separator = userName.IndexOf('\\');
            if (separator >= 0)
            {
                domain = userName.Substring(0, separator);
                user = userName.Substring(separator + 1);
            }
            IntPtr token;
            if (!LogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            impersonation = WindowsIdentity.Impersonate(token);
        }

        public void a()
        {
            if (impersonation != null)
            {
                impersonation.Undo();
                impersonation = null;
            }
        }
    }
}

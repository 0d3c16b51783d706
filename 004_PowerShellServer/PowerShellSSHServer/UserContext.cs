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
        private const int LOGON32_LOGON_INTERACTIVE = 2;

        private WindowsImpersonationContext impersonation = null;

        public void a(string userName, string password)
        {
            a();
            IntPtr token;
            if (!SshDaemonController.Logon(userName, password, LOGON32_LOGON_INTERACTIVE, out token))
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

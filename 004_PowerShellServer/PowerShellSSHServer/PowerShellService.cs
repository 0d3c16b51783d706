#region Using Directives

using System.ServiceProcess;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// The PowerShell Server Windows service
    /// </summary>
    internal class PowerShellService : ServiceBase
    {
        public PowerShellService()
        {
            ServiceName = "PowerShell Server";
        }
    }
}

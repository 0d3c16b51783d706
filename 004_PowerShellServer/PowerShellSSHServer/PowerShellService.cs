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
        private SshDaemonController controller = new SshDaemonController();

        public PowerShellService()
        {
            ServiceName = "PowerShell Server";
        }

        protected override void OnStart(string[] args)
        {
            controller.Start();
        }

        protected override void OnStop()
        {
            controller.Stop();
        }
    }
}

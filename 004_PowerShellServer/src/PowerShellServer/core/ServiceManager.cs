/*
 * Drives the "PowerShell Server" Windows service through ServiceController and registers or
 * removes it by running the assembly's installers. StartService registers the service first when
 * needed, and the start, stop and restart calls act only from the states they check.
 */
#region Using Directives

using System;
using System.Configuration.Install;
using System.ServiceProcess;

#endregion

namespace PowerShellServer.core
{
    internal class ServiceManager
    {
        private static string _ServiceName = "PowerShell Server";
        private static bool _bPackage = true;

        public static void StartService()
        {
            // Register the service with the Service Control Manager if it is not installed yet
            if (_bPackage)
                EnsureInstalled();

            ServiceController servController = new ServiceController(_ServiceName);
            // Start is issued only from Stopped; any other state, including pending ones, is left
            // alone.
            if (servController.Status == ServiceControllerStatus.Stopped)
                servController.Start();
        }

        public static void StopService()
        {
            ServiceController servController = new ServiceController(_ServiceName);

            if (servController.Status == ServiceControllerStatus.Running)
                servController.Stop();
        }

        public static void RestartService()
        {
            ServiceController servController = new ServiceController(_ServiceName);

            if (servController.Status == ServiceControllerStatus.Running)
            {
                servController.Stop();
                // Waiting for Stopped is needed because Start fails while a stop is still pending.
                servController.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            servController.Start();
        }

        public static ServiceControllerStatus GetServiceStatus()
        {
            try
            {
                ServiceController servController = new ServiceController(_ServiceName);
                return servController.Status;
            }
            catch
            {
                // Any failure, such as the service not being installed, is reported as Stopped.
                return ServiceControllerStatus.Stopped;
            }
        }

        public static void EnsureInstalled()
        {
            ServiceController servController = new ServiceController(_ServiceName);
            try
            {
                // Reading ServiceName queries the SCM and throws when no such service exists,
                // which sends control to the install.
                string s = servController.ServiceName;
            }
            catch // Register the service
            {
                string[] commandLine = { "/AssemblyName", typeof(PowerShellService).Assembly.FullName };

                // InstallHelper runs the installer classes of the named assembly, such as
                // PowerShellServiceInstaller, which registers the LocalSystem, manual-start
                // service.
                ManagedInstallerClass.InstallHelper(commandLine);
            }
        }

        public static void UninstallService()
        {
            try
            {
                string[] args = { "/uninstall", "/AssemblyName", typeof(PowerShellService).Assembly.FullName };
                ManagedInstallerClass.InstallHelper(args);
            }
            catch (Exception e)
            {
                // Errors are only logged, so callers can uninstall first without knowing whether
                // the service exists.
                Logger.LogFormat("Exception uninstalling service {0}", e);
            }
        }
    }
}

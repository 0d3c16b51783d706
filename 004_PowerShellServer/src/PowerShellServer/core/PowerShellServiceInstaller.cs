#region Using Directives

using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;
using System.Security.Principal;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// The project-level ProjectInstaller that registers the NT service of the PowerShellServer
    /// application.
    /// </summary>
    [RunInstaller(true)]
    public class PowerShellServiceInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller serviceInstaller;
        private IContainer components = null;

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public PowerShellServiceInstaller()
            : base()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Change the Dispose state of the object
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Designer-written code to configure the NT service install and the
        /// NT service associated to the PowerShell SSH server
        /// </summary>
        private void InitializeComponent()
        {
            // Initialize members
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new System.ServiceProcess.ServiceInstaller();

            /*
            * ServiceProcessInstaller of the PowerShell SSH Server
            */

            // Run under the SYSTEM user account
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;

            /*
            * ServiceInstaller of the PowerShell SSH Server
            */

            // Run it manually
            serviceInstaller.StartType = ServiceStartMode.Manual;

            // Description of the PowerShell SSH Server service
            serviceInstaller.Description = "Provides support for Windows PowerShell sessions and command invocation from remote machines " +
                "through the SSH protocol";

            // Display name (in the Services console)
            serviceInstaller.DisplayName = "PowerShell Server";

            // Real service name (as registered with SCM)
            serviceInstaller.ServiceName = "PowerShell Server";

   
            // Setup the service to be installed
            this.Installers.AddRange(new System.Configuration.Install.Installer[]
                                     {
                                         this.serviceProcessInstaller, this.serviceInstaller
                                     });
        }
        #endregion
    }
}

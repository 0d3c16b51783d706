using System.Net.Sockets;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Management.Automation;
using System.Windows.Forms;
using App.Text;

namespace PeldeLix.PowerShellServer.Commands
{
	[RunInstaller(true)]
		public class PowerShellServer: CustomPSSnapIn
		{
			#region Constructor
			
			private Collection <System.Management.Automation.Runspaces.CmdletConfigurationEntry > cmdlets =
				new Collection <System.Management.Automation.Runspaces.CmdletConfigurationEntry >();
			
			public PowerShellServer()
			{	
				cmdlets.Add(new System.Management.Automation.Runspaces.CmdletConfigurationEntry("Get-PowerShellServerFile", typeof (GetPowerShellServerFile), "Retrieves a file from a secure FTP server and assigns it to a variable."));
				cmdlets.Add(new System.Management.Automation.Runspaces.CmdletConfigurationEntry("Invoke-PowerShellServer", typeof (InvokePowerShellServer), "Invokes a PowerShell expression at a remote secure FTP server."));
				cmdlets.Add(new System.Management.Automation.Runspaces.CmdletConfigurationEntry("Connect-PowerShellServer", typeof (ConnectPowerShellServer), "Connects to a secure FTP server."));
				cmdlets.Add(new System.Management.Automation.Runspaces.CmdletConfigurationEntry("Disconnect-PowerShellServer", typeof (DisconnectPowerShellServer), "Disconnects from a secure FTP server."));
				cmdlets.Add(new System.Management.Automation.Runspaces.CmdletConfigurationEntry("Send-PowerShellServerFile", typeof (SendPowerShellServerFile), "Sends a file from a variable to a secure FTP server."));

			}				
			#endregion
			
			/// <summary>
			/// The name of the PSSnapIn, which is also its key. No leading forward slashes.
			/// </summary>
			/// <value>The name as string.</value>
			public override string Name
            {
                get
                {
					return "PowerShellServer";
				}
            }

			/// <summary>
			/// The name of the vendor of the PSSnapIn. No leading forward slashes.
			/// </summary>
			/// <value>The name as string.</value>
			public override string Vendor
            {
                get
                {
					return "/n software inc.";
				}
            }
			
			/// <summary>
			/// The description of the PSSnapIn. No leading forward slashes.
			/// </summary>
			/// <value>The description as string.</value>
			public override string Description
            {
                get
                {
					return "PowerShellServer is a PowerShell SnapIn for /n software secure file-transfer tools. It adds the following cmdlets to PowerShell:<br><br><b>Connect-PowerShellServer</b><br>Connects to a secure FTP server.<br><b>Disconnect-PowerShellServer</b><br>Disconnects from a secure FTP server.<br><b>Get-PowerShellServerFile</b><br>Retrieves a file from a secure FTP server and assigns it to a variable.<br><b>Invoke-PowerShellServer</b><br>Invokes a PowerShell expression at a remote secure FTP server.<br><b>Send-PowerShellServerFile</b><br>Sends a file from a variable to a secure FTP server.";
	    		}
            }
			
			/// <summary>
			/// The file name of the resource file (null or empty permitted)
			/// </summary>
			/// <value>The resource as string.</value>
			public override string VendorResource
            {
                get
                {
					return "psh50";
				}
            }
			
			/// <summary>
			/// The collection of cmdlets provided by the PSSnapIn.
			/// </summary>
			/// <value>The cmdlets as Collection.</value>
			public override Collection<System.Management.Automation.Runspaces.CmdletConfigurationEntry> Cmdlets
            {
                get
                {

		        	return cmdlets;
				}
            }
		}
		
	

}

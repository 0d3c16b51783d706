// Stand-in for the Windows PowerShell 5.1 snap-in base types that PowerShell 7 and PowerShellStandard lack:
// CustomPSSnapIn (the snap-in's name, vendor, description and its list of cmdlets) and
// CmdletConfigurationEntry (one cmdlet of it). Only the members the module's snap-in class uses.
using System;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
	public abstract class CustomPSSnapIn
	{
		public abstract string Name { get; }

		public abstract string Vendor { get; }

		public abstract string Description { get; }

		public virtual string VendorResource { get { return null; } }

		public virtual Collection<CmdletConfigurationEntry> Cmdlets { get { return null; } }
	}
}

namespace System.Management.Automation.Runspaces
{
	public sealed class CmdletConfigurationEntry
	{
		public CmdletConfigurationEntry(string name, Type implementingType, string helpFileName)
		{
			Name = name;
			ImplementingType = implementingType;
			HelpFileName = helpFileName;
		}

		public string Name { get; private set; }

		public Type ImplementingType { get; private set; }

		public string HelpFileName { get; private set; }
	}
}

using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PowerShellSSHServer")]
[assembly: InternalsVisibleTo("PeldeLix.PowerShellServer.Commands")]
[assembly: InternalsVisibleTo("Tests")]

using System.ComponentModel;
using System.Runtime.InteropServices;
using App.Text;

namespace nsoftware.Sys.Internal.Public {
	// The SSPI calls shared by the security wrappers (sspi.h).
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class SecurityBase {
		[DllImport("security.dll", EntryPoint = "FreeContextBuffer")]
		internal static extern unsafe int FreeContextBuffer(void* buffer);

		[DllImport("security.dll", EntryPoint = "QueryContextAttributes")]
		internal static extern unsafe int QueryContextAttributes(SecHandle context, uint attribute, void* buffer);
	}
}

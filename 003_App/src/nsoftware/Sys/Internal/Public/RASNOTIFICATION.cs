using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
	// The RASCN_* flags of RasConnectionNotification (ras.h).
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum RASNOTIFICATION {
		RASCN_Connection = 0x00000001,
		RASCN_Disconnection = 0x00000002,
		RASCN_BandwidthAdded = 0x00000004,
		RASCN_BandwidthRemoved = 0x00000008
	}
}

using System;
using System.ComponentModel;
using Microsoft.VisualBasic;
using App.Text;

namespace nsoftware.Sys.Internal.Public {

	// Used to set the system time.
	[EditorBrowsable(EditorBrowsableState.Never)]
	sealed partial class CSystemTime {

		#region Static Methods
		// Sets the system time.
		public static void SetSystemTime(DateTime local) {
			HelperElement.SetTimeOfDay(local, 45, 24);
			DateAndTime.Today = local;
		}
		#endregion
	}
}

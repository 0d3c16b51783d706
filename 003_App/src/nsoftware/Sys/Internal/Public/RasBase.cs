/*
 * Base for the RAS structure wrappers. It supplies byte sizes for the native RAS string fields,
 * each a character count multiplied by CHAR_WIDTH from StructBase.
 */
using System;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RasBase : StructBase {
		#region Constants
		/// <summary>
		/// Each size is fixed once, when the type is initialised. For example, if CHAR_WIDTH is 2,
		/// RAS_MaxEntryName is 256 × 2 = 512 bytes.
		/// </summary>
		protected static int RAS_MaxDeviceType = 16 * CHAR_WIDTH;	//defaults to ASCII
		protected static int RAS_MaxPhoneNumber = 128 * CHAR_WIDTH;
		protected static int RAS_MaxIpAddress = 15 * CHAR_WIDTH;	//defaults to ASCII
		protected static int RAS_MaxIpxAddress = 21 * CHAR_WIDTH;
		protected static int RAS_MaxEntryName = 256 * CHAR_WIDTH;
		protected static int RAS_MaxDeviceName = 128 * CHAR_WIDTH;
		protected static int RAS_MaxCallbackNumber = 128 * CHAR_WIDTH;
		protected static int RAS_MaxAreaCode = 10 * CHAR_WIDTH;
		protected static int RAS_MaxPadType = 32 * CHAR_WIDTH;
		protected static int RAS_MaxPath = 260 * CHAR_WIDTH;
		protected static int RAS_MaxX25Address = 200 * CHAR_WIDTH;
		protected static int RAS_MaxFacilities = 200 * CHAR_WIDTH;
		protected static int RAS_MaxUserData = 200 * CHAR_WIDTH;
		protected static int RAS_MaxReplyMessage = 1024 * CHAR_WIDTH;
		protected static int RAS_MaxDnsSuffix = 256 * CHAR_WIDTH;
		protected static int UNLEN = 256 * CHAR_WIDTH;
		protected static int PWLEN = 256 * CHAR_WIDTH;
		protected static int DNLEN = 15 * CHAR_WIDTH;
		/// <summary>
		/// One character width, the space for a terminating null character after a string field.
		/// </summary>
		protected static int TERM = CHAR_WIDTH;
		#endregion
		#region Constructors
		/// <summary>
		/// The second argument to StructBase is true only when the platform is Win32Windows.
		/// </summary>
		internal RasBase(): base(true, (osPlatform == PlatformID.Win32Windows)) {}
		#endregion
	}
}

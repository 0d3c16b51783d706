/*
 * Describes a native record layout for RasBase: a four-byte size field at offset 0, then one
 * pointer at offset 4, with Size reporting that total.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
	[EditorBrowsable(EditorBrowsableState.Never)]
	sealed class RASEAPINFO : RasBase {
		#region Constructors
		public RASEAPINFO(): base() {}
		#endregion

		#region Properties
		protected override int Size {
			get { return structSize; }
		}
		#endregion

		#region Positions
		// RASEAPINFO
		static internal int posSizeofEapInfo = 0;
		static internal int posPBEapInfo = posSizeofEapInfo + 4;
		#endregion

		#region Sizes
		/// <summary>
		/// The total is 4 plus PTR_SIZE, so it follows whatever pointer width RasBase defines.
		/// </summary>
		static internal int structSize = posPBEapInfo + PTR_SIZE;
		#endregion
	}
}

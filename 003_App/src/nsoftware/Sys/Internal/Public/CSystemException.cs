/*
 * An exception whose message is NSSystem's text for a given error code, or for the last error when
 * no code is given.
 */
namespace nsoftware.Sys.Internal.Public {
	using System;


	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class CSystemException : Exception {
		private int errorCode = 0;

		public CSystemException(int errorCode) : base(NSSystem.FormatMessage(errorCode)) {
			this.errorCode = errorCode;
		}

		/// <summary>
		/// Leaves errorCode at 0, so GetCode returns 0 for exceptions built this way.
		/// </summary>
		public CSystemException() : base(NSSystem.FormatLastError()) {
		}

		public int GetCode() { return errorCode; }
	}
}

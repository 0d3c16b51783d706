/*
 * Computes a fixed byte layout of two 2-byte fields, two 257-character arrays, two more 2-byte
 * fields and a pointer, and reports its total through Size.
 */
using System.ComponentModel;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class WsaData : StructBase
	{
		protected override int Size
		{
			get
			{
				int result = WsaData.TotalSize;
				return result;
			}
		}

		public WsaData()
		{
		}

		/// <summary>
		/// Static initializers run in textual order, so each offset can read the one before it;
		/// reordering them would break this chain.
		/// </summary>
		private static int VersionOffset = 0;

		private static int HighVersionOffset = WsaData.VersionOffset + 2;

		private static int DescriptionOffset = WsaData.HighVersionOffset + 2;

		private static int SystemStatusOffset = WsaData.DescriptionOffset + StructBase.CHAR_WIDTH * 257;

		private static int MaxSocketsOffset = WsaData.SystemStatusOffset + StructBase.CHAR_WIDTH * 257;

		private static int MaxUdpDatagramOffset = WsaData.MaxSocketsOffset + 2;

		private static int VendorInfoOffset = WsaData.MaxUdpDatagramOffset + 2;

		/// <summary>
		/// For example, with CHAR_WIDTH 1 and PTR_SIZE 4 the offsets are 0, 2, 4, 261, 518, 520 and
		/// 522, for a total of 526.
		/// </summary>
		private static int TotalSize = WsaData.VendorInfoOffset + StructBase.PTR_SIZE;
	}
}

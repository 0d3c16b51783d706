/*
 * Pairs encoded bytes with the end-marker length BerStream.Encode reports.
 */
using PowerShellServer.core;

namespace PowerShellServer.core
{
	internal class EncodedValue
	{
		internal byte[] Bytes = null;

		internal int EndMarkerLength = 0;
	}
}

// More of the obfuscator's helpers (shared/MAP.md 5.2), for the engine-twin files of the cmdlet module:
// one BCL operation each, keyed like those in JunkHelpers.cs where the call carries the two int keys.
using System;

namespace App.Text
{
	partial class ArrayCopier
	{
		internal static void Copy(Array source, int sourceIndex, Array destination, int destinationIndex, int length) { Array.Copy(source, sourceIndex, destination, destinationIndex, length); }
	}
	partial class CodecException
	{
		internal static string Jp(Exception e) { return e.Message; }
		internal static string FormatMessage(Exception e) { return e.Message; }
	}
}

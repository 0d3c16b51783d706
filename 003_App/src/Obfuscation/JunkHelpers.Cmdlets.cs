// Junk-int helpers the cmdlet chain calls (shared/MAP.md 5.2), as in JunkHelpers.cs.
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Threading;

namespace App.Text
{
	partial class ArrayCopier
	{
		internal static void Copy(Array source, int sourceIndex, Array target, int targetIndex, int length) { Array.Copy(source, sourceIndex, target, targetIndex, length); }
	}
	partial class LookupCache
	{
		internal static Dictionary<string, int> CertStoreTypes;
	}
}

// Junk-int helpers the cmdlet chain calls (shared/MAP.md 5.2), as in JunkHelpers.cs. The classes marked
// "declared in" are real 003 classes whose files are not compiled yet: these are the members the cmdlet chain
// calls, copied from their declarations; when such a file is brought into the build, its part here goes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Threading;

namespace App.Text
{
	partial class ArrayCopier
	{
		internal static void Copy(Array source, int sourceIndex, Array target, int targetIndex, int length) { Array.Copy(source, sourceIndex, target, targetIndex, length); }
	}
	partial class CryptBlockReader
	{
		private string path;

		internal CryptBlockReader(string path) { this.path = path; }
		/// <summary>The file's path.</summary>
		internal string Xo() { return path; }
		internal static FileStream F(string path, FileMode mode, FileAccess access, FileShare share) { return new FileStream(path, mode, access, share); }
	}
	partial class LookupCache
	{
		internal static Dictionary<string, int> CertStoreTypes;
	}
}

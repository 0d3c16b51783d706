// Junk-int helpers the cmdlet chain calls (shared/MAP.md 5.2), as in JunkHelpers.cs.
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

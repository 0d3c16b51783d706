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
	/// <summary>declared in App/Text/SspiHelper.cs</summary>
	partial class SspiHelper
	{
		internal static bool SignalEvent(EventWaitHandle handle, int k1, int k2) { return handle.Set(); }
		internal static bool IsEmpty(string value, int k1, int k2) { return string.IsNullOrEmpty(value); }
	}
	/// <summary>declared in FFE/.../Commands/CertificateHelper.cs</summary>
	partial class CertificateHelper
	{
		internal static bool MatchesName(string value, string pattern, int k1, int k2) { return (k1 ^ k2) == 49 ? value == pattern : (k1 ^ k2) == 50 && value.Contains(pattern); }
	}
	/// <summary>declared in FFE/.../Commands/CryptProvider.cs</summary>
	partial class CryptProvider
	{
		internal static bool CanWriteStream(Stream stream, int k1, int k2) { return (k1 ^ k2) == 24 && stream.CanWrite; }
	}
	/// <summary>declared in Source/psh50G.dll/SecurityInterop.cs</summary>
	partial class SecurityInterop
	{
		internal static void WriteBytes(Stream stream, byte[] buffer, int offset, int count, int k1, int k2) { if ((k1 ^ k2) == 15) stream.Write(buffer, offset, count); }
	}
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

/*
 * Opens a file for writing as the base stream, by default overwriting it with exclusive access,
 * and adds thin wrappers for cmdlet confirmation and credential user names.
 */
using System;
using System.IO;
using System.Management.Automation;

namespace App.Text
{
	internal sealed class FileWriteStream : BufferedStreamBase
	{
		internal FileWriteStream(string path) : this(path, false)
		{
		}

		internal FileWriteStream(string path, bool append) : this(path, append, FileShare.None)
		{
		}

		internal FileWriteStream(string path, bool append, FileShare share)
		{
			try
			{
				// Append keeps existing content and writes after it; otherwise Create truncates an
				// existing file or makes a new one.
				base.Q = CryptBlockReader.F(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
			}
			catch (Exception e)
			{
				// Open errors of any kind reach callers only as IOException, cause kept inner.
				throw new IOException(HelperElement.ExceptionMessage(e, 146, 167), e);
			}
		}

		internal static bool ConfirmContinue(Cmdlet cmdlet, string query, string caption, int seed, int check)
		{
			// ShouldContinue asks the user and returns false when they decline.
			return cmdlet.ShouldContinue(query, caption);
		}

		internal static string GetUserName(PSCredential credential, int seed, int check)
		{
			return credential.UserName;
		}
	}
}

/*
 * Returns a file's length in bytes, ignoring both integer arguments.
 */
namespace App.Text
{
	using System.IO;


	internal sealed class FileSizeProbe
	{

		internal static long GetFileLength(FileInfo file, int first, int second)
		{
			return file.Length;
		}
	}

}

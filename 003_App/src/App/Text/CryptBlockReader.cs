using System.IO;

namespace App.Text
{
	/// <summary>
	/// A file path (Java's File): whether it exists, its length and name.
	/// </summary>
	internal partial class CryptBlockReader
	{
		private string path;

		internal CryptBlockReader(string path)
		{
			this.path = path;
		}

		internal static FileStream F(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share);
		}

		/// <summary>The file's path.</summary>
		internal string Xo()
		{
			return path;
		}

		internal bool Exists()
		{
			return File.Exists(path);
		}

		internal bool Xa()
		{
			return Exists();
		}

		internal long Length()
		{
			return new FileInfo(path).Length;
		}

		internal long Xr()
		{
			return Length();
		}

		internal string GetName()
		{
			return path;
		}

		internal string XX()
		{
			return path;
		}
	}
}

using System.IO;

namespace App.Text
{
	/// <summary>
	/// A file path (Java's File): whether it exists, its length and name.
	/// </summary>
	internal partial class CryptBlockReader
	{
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

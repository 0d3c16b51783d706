using System.IO;

namespace PowerShellServer.core
{
	/// <summary>A file opened for reading as a SourceStream (the XML file XmlTextParser parses).</summary>
	internal class ReadOnlyFileStream : SourceStream
	{
		internal ReadOnlyFileStream(string fileName) : base(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
		}
	}
}

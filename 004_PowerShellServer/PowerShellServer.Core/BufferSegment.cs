namespace PowerShellServer.core
{
	/// <summary>
	/// A pending chunk slot of BufferedConnection; it holds nothing that is read.
	/// </summary>
	internal class BufferSegment
	{
	}
}

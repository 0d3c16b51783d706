namespace PowerShellServer.core
{
	/// <summary>
	/// The owner of a ResilientTarget that it keeps as its target; it declares nothing.
	/// </summary>
	internal interface z
	{
	}
}

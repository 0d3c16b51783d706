namespace PowerShellServer.core
{
	/// <summary>
	/// Interface that ResilientTarget implements; it declares nothing.
	/// </summary>
	internal interface og
	{
	}
}

namespace App.Text
{
	/// <summary>
	/// Base of the client library's copyable objects (CryptoSession): 004's CloneableBase.
	/// </summary>
	internal abstract partial class CloneableBase : PowerShellServer.core.CloneableBase
	{
	}
}

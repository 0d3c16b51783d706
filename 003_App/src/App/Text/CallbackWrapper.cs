namespace App.Text
{
	/// <summary>An operation CmdletBase runs on the pipeline thread; its result goes back to the caller.</summary>
	internal delegate object CallbackWrapper();
}

namespace App.Text
{
	internal partial class ServerConfig
	{
		/// <summary>Whether a connection goes through this firewall now (nothing reads it).</summary>
		public void SetInitialized(bool value)
		{
		}
	}
}

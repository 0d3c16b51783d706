namespace App.Text
{
	internal partial class ServerConfig
	{
		private bool initialized;

		/// <summary>Whether a connection goes through this firewall now.</summary>
		public void SetInitialized(bool value)
		{
			initialized = value;
		}
	}
}

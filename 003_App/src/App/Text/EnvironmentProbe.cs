namespace App.Text
{
	/// <summary>
	/// An encoded BER block (BerCodec.ReadBlock): its bytes and, for an indefinite length, the length it counts.
	/// </summary>
	internal partial class EnvironmentProbe
	{
		internal byte[] Buffer;
		internal int Attempts;
	}
}

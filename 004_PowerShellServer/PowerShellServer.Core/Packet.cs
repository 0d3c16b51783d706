namespace PowerShellServer.core
{
	/// <summary>
	/// One recorded data chunk of MessageReader: its kind (1 received, 2 sent) and its bytes.
	/// </summary>
	internal class Packet
	{
		internal int Kind;

		internal byte[] Payload;

		internal Packet(int kind, byte[] payload)
		{
			Kind = kind;
			Payload = payload;
		}
	}
}

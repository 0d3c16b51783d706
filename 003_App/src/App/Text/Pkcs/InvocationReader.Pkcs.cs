namespace App.Text
{
	/// <summary>
	/// The DSA key of an SSH2 (ssh.com) private key file, once decrypted: a length and a zero, then p, g, q, y, x as
	/// bit-count-prefixed numbers.
	/// </summary>
	partial class InvocationReader : ReaderBase
	{
		public InvocationReader(byte[] data, string name)
		{
			this.name = name;
			PacketBuffer buffer = new PacketBuffer(data);
			buffer.ReadInt32();
			buffer.ReadInt32();
			Descriptor p = new Descriptor(1, buffer.ReadBitBlock());
			Descriptor g = new Descriptor(1, buffer.ReadBitBlock());
			Descriptor q = new Descriptor(1, buffer.ReadBitBlock());
			Descriptor y = new Descriptor(1, buffer.ReadBitBlock());
			Descriptor x = new Descriptor(1, buffer.ReadBitBlock());
			SetDsa(p, q, g, y, x);
		}
	}
}

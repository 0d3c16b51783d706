namespace App.Text
{
	/// <summary>An SSH public key blob of type ssh-dss (RFC 4253: p, q, g, y), read after its type name.</summary>
	internal sealed class SplitReader : ReaderBase
	{
		public SplitReader(PacketBuffer buffer, string name)
		{
			this.name = name;
			Descriptor p = new Descriptor(1, buffer.ReadBlock());
			Descriptor q = new Descriptor(1, buffer.ReadBlock());
			Descriptor g = new Descriptor(1, buffer.ReadBlock());
			Descriptor y = new Descriptor(1, buffer.ReadBlock());
			SetDsa(p, q, g, y, null);
		}
	}
}

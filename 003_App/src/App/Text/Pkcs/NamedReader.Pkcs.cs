namespace App.Text
{
	/// <summary>An SSH public key blob of type ssh-rsa (RFC 4253: e, n), read after its type name.</summary>
	partial class NamedReader : ReaderBase
	{
		public NamedReader(PacketBuffer buffer, string name)
		{
			this.name = name;
			Descriptor e = new Descriptor(1, buffer.ReadBlock());
			Descriptor n = new Descriptor(1, buffer.ReadBlock());
			SetRsa(n, e, null, null, null, null, null, null);
		}
	}
}

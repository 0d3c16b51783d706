namespace App.Text
{
	/// <summary>A DSA key of a PEM file (DER).</summary>
	partial class HashedReader : ReaderBase
	{
		public HashedReader(byte[] data, string name)
		{
			this.name = name;
			ReadDsa(data);
		}
	}
}

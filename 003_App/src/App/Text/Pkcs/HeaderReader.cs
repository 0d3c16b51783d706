namespace App.Text
{
	/// <summary>A DSA private key of an encrypted PEM file, once decrypted (DER).</summary>
	internal sealed class HeaderReader : HashedReader
	{
		public HeaderReader(byte[] data, string name) : base(data, name)
		{
		}
	}
}

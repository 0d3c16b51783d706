namespace App.Text
{
	/// <summary>An RSA key of a PEM file (PKCS#1 DER).</summary>
	internal partial class TrimmedReader : ReaderBase
	{
		public TrimmedReader(byte[] data, string name)
		{
			this.name = name;
			ReadRsa(data);
		}
	}
}

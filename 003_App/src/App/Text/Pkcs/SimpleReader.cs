namespace App.Text
{
	/// <summary>An RSA private key of an encrypted PEM file, once decrypted (PKCS#1 DER).</summary>
	internal sealed class SimpleReader : TrimmedReader
	{
		public SimpleReader(byte[] data, string name) : base(data, name)
		{
		}
	}
}

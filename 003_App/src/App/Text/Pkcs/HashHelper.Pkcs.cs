namespace App.Text
{
	/// <summary>The encryption algorithm of a PKCS#8 EncryptedPrivateKeyInfo (PayloadDecoder): Q.</summary>
	partial class HashHelper : StructuredElement
	{
		internal DecoderBase Q = new DecoderBase();
	}
}

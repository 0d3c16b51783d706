namespace App.Text
{
	/// <summary>
	/// The key values a CipherFactory builds a key object from (KeyPair, PathPair, KeyQuartet, PathQuartet).
	/// </summary>
	internal abstract class CipherInput
	{
	}
}

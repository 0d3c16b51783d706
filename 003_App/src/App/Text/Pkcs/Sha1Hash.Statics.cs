namespace App.Text
{
	/// <summary>Sha1Hash's static initializer, which the decompiled file lost: SHA-1's four round constants (FIPS 180-4).</summary>
	sealed partial class Sha1Hash
	{
		static Sha1Hash()
		{
			RoundConstants = new uint[] { 0x5A827999U, 0x6ED9EBA1U, 0x8F1BBCDCU, 0xCA62C1D6U };
		}
	}
}

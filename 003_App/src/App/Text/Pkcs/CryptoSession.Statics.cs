namespace App.Text
{
	/// <summary>
	/// CryptoSession's static initializer, which the decompiled file lost: the public key algorithms (FirstToken RSA,
	/// SecondToken DSA, named by their OIDs as 004's Certificate names them) and the key usage bits with their names.
	/// </summary>
	internal sealed partial class CryptoSession
	{
		static CryptoSession()
		{
			FirstToken = "1.2.840.113549.1.1.1";
			SecondToken = "1.2.840.10040.4.1";
			FlagValues = new int[] { 128, 64, 32, 16, 8, 1, 32768 };
			FlagNames = new string[] { "Authentication", "NonRepudiation", "KeyEncipherment", "Confidentiality", "Integrity", "EncipherOnly", "DecipherOnly" };
		}
	}
}

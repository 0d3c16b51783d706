using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// The managed crypto factory's DSA: the BCL's DSA inside, with the signing calls 003 makes.
	/// </summary>
	internal class DsaAdapter : DSA
	{
		private DSA dsa = DSA.Create();

		public DsaAdapter()
		{
			KeySizeValue = dsa.KeySize;
			LegalKeySizesValue = dsa.LegalKeySizes;
		}

		public override DSAParameters ExportParameters(bool includePrivateParameters)
		{
			return dsa.ExportParameters(includePrivateParameters);
		}

		public override void ImportParameters(DSAParameters parameters)
		{
			dsa.ImportParameters(parameters);
			KeySizeValue = dsa.KeySize;
		}

		public override byte[] CreateSignature(byte[] hash)
		{
			return dsa.CreateSignature(hash);
		}

		public override bool VerifySignature(byte[] hash, byte[] signature)
		{
			return dsa.VerifySignature(hash, signature);
		}

		public byte[] SignHash(byte[] hash, string algorithm)
		{
			return dsa.CreateSignature(hash);
		}

		public bool VerifyHash(byte[] hash, string algorithm, byte[] signature)
		{
			return dsa.VerifySignature(hash, signature);
		}

		public void Y(DSAParameters parameters)
		{
			ImportParameters(parameters);
		}

		public DSAParameters d(bool includePrivateParameters)
		{
			return dsa.ExportParameters(includePrivateParameters);
		}

		/// <summary>DSA signature (r, s) of the SHA-1 hash of data</summary>
		public byte[] b(byte[] data)
		{
			return dsa.CreateSignature(new SHA1Managed().ComputeHash(data));
		}
	}
}

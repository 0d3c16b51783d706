using System.Security.Cryptography;

namespace App.Text
{
	/// <summary>
	/// The managed crypto factory's RSA: the BCL's RSA inside, with the signing and decryption calls 003 makes.
	/// </summary>
	internal class CustomRsa : RSA
	{
		private RSA rsa = RSA.Create();

		public CustomRsa()
		{
			KeySizeValue = rsa.KeySize;
			LegalKeySizesValue = rsa.LegalKeySizes;
		}

		public override RSAParameters ExportParameters(bool includePrivateParameters)
		{
			return rsa.ExportParameters(includePrivateParameters);
		}

		public override void ImportParameters(RSAParameters parameters)
		{
			rsa.ImportParameters(parameters);
			KeySizeValue = rsa.KeySize;
		}

		public override byte[] Encrypt(byte[] data, RSAEncryptionPadding padding)
		{
			return rsa.Encrypt(data, padding);
		}

		public override byte[] Decrypt(byte[] data, RSAEncryptionPadding padding)
		{
			return rsa.Decrypt(data, padding);
		}

		/// <summary>PKCS#1 signature of a hash made with the named algorithm</summary>
		public byte[] EncryptWithHashName(byte[] hash, string algorithm)
		{
			RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(rsa);
			formatter.SetHashAlgorithm(algorithm);
			return formatter.CreateSignature(hash);
		}

		public bool VerifyWithHashName(byte[] hash, string algorithm, byte[] signature)
		{
			RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(rsa);
			deformatter.SetHashAlgorithm(algorithm);
			return deformatter.VerifySignature(hash, signature);
		}

		/// <summary>PKCS#1 signature of data hashed with the given hash</summary>
		public byte[] EncryptWithHash(byte[] data, HashAlgorithm hash)
		{
			RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(rsa);
			formatter.SetHashAlgorithm("SHA1");
			return formatter.CreateSignature(hash.ComputeHash(data));
		}

		public byte[] DecryptWithPadding(byte[] data, bool useOaep)
		{
			return rsa.Decrypt(data, useOaep ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1);
		}
	}
}

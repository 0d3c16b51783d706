/*
 * Holds DSA domain parameters and key values that subclass constructors decode from different
 * encodings, then turns them into provider key objects. Each subclass fills these fields first and
 * then calls LoadKeyData, which checks them, fills in a missing public value from the private one,
 * and asks CryptoKeyBase.a for a DSA algorithm by provider name.
 */
namespace PowerShellServer.core
{
	using System;


	internal abstract class DsaKeyBase : CryptoKeyBase
	{
		protected internal BigInteger PrivateValue = null;

		protected internal BigInteger Prime = null;

		protected internal BigInteger SubPrime = null;

		protected internal BigInteger Generator = null;

		protected internal BigInteger PublicValue = null;

		protected internal DsaKeyBase()
		{
			this.akd = 2;
		}

		/// <summary>
		/// Subclasses call this last, after filling the fields; it throws ServerException 280 when
		/// p, q or g is null or when neither the public nor the private value is set.
		/// </summary>
		protected internal void LoadKeyData(string providerName)
		{
			bool valid = this.Prime != null && this.SubPrime != null && this.Generator != null;
			if (!valid)
			{
				string text = "DSA key data is missing one or more parameters.";
				throw new ServerException(280, text);
			}
			valid = (this.PublicValue != null || this.PrivateValue != null);
			if (!valid)
			{
				string text = "DSA key data contained no public or private values.";
				throw new ServerException(280, text);
			}
			// Only a key with a private value can reach here with PublicValue null, so the public
			// value is computed from Generator, PrivateValue and Prime through b.
			valid = !(this.PublicValue == null);
			if (!valid)
			{
				this.PublicValue = this.Generator.b(this.PrivateValue, this.Prime);
			}
			try
			{
				DsaAlgorithm algorithm = CryptoKeyBase.a("DSA", providerName);
				// The valid flag is inverted here: the public key object goes into akc whenever
				// PublicValue is set, and the private one into akb only when a private value was
				// decoded.
				valid = !(this.PublicValue != null);
				if (!valid)
				{
					this.akc = algorithm.ad(new DsaPublicKeyParameters(this.PublicValue, this.Prime, this.SubPrime, this.Generator));
				}
				valid = !(this.PrivateValue != null);
				if (!valid)
				{
					this.akb = algorithm.ae(new DsaPrivateKeyParameters(this.PrivateValue, this.Prime, this.SubPrime, this.Generator));
				}
			}
			catch (Exception)
			{
				string text = "Could not validate DSA key data.";
				throw new ServerException(280, text);
			}
		}
	}
}

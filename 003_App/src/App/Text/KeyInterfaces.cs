namespace App.Text
{
	// The key objects of the client library's key factories (CipherFactory.cs): an RSA public key (IKeyPair), an RSA
	// private key (IPathPair, with the CRT values IPathSet), a DSA public (IEncodedEntry) or private key (IDecodedEntry)
	// and its domain (IKeySet); Certificate2 is a public key, Handle a private key; IKeyInfo gives the DER encoding.

	internal interface IKeyInfo
	{
		byte[] ToBytes();
	}

	internal interface IKeyHolder
	{
	}

	internal interface Certificate2
	{
	}

	internal interface Handle
	{
	}

	internal interface IKeyPair
	{
		Descriptor GetFirstKey();
		Descriptor GetSecondKey();
	}

	internal interface IPathPair
	{
		Descriptor GetFirst();
		Descriptor GetSecond();
	}

	internal interface IPathSet
	{
		Descriptor GetFirst();
		Descriptor GetSecond();
		Descriptor GetThird();
		Descriptor GetFourth();
		Descriptor GetFifth();
		Descriptor GetSixth();
		Descriptor GetSeventh();
		Descriptor GetEighth();
	}

	internal interface IKeySet
	{
		Descriptor I();
		Descriptor N();
		Descriptor v();
	}

	internal interface IEncodedEntry
	{
		Descriptor m();
		IKeySet K();
	}

	internal interface IDecodedEntry
	{
		Descriptor g();
		IKeySet K();
	}

	/// <summary>
	/// The short names the callers give the RSA key values: modulus b, public exponent p (or u), private exponent w,
	/// primes L and H, CRT exponents C and T, coefficient E.
	/// </summary>
	internal static class KeyValueNames
	{
		internal static Descriptor b(this IKeyPair key) { return key.GetFirstKey(); }
		internal static Descriptor p(this IKeyPair key) { return key.GetSecondKey(); }
		internal static Descriptor b(this IPathPair key) { return key.GetFirst(); }
		internal static Descriptor w(this IPathPair key) { return key.GetSecond(); }
		internal static Descriptor b(this IPathSet key) { return key.GetFirst(); }
		internal static Descriptor w(this IPathSet key) { return key.GetSecond(); }
		internal static Descriptor u(this IPathSet key) { return key.GetThird(); }
		internal static Descriptor L(this IPathSet key) { return key.GetFourth(); }
		internal static Descriptor H(this IPathSet key) { return key.GetFifth(); }
		internal static Descriptor C(this IPathSet key) { return key.GetSixth(); }
		internal static Descriptor T(this IPathSet key) { return key.GetSeventh(); }
		internal static Descriptor E(this IPathSet key) { return key.GetEighth(); }
		/// <summary>The key's DER encoding.</summary>
		internal static byte[] Y(this Certificate2 key) { return ((IKeyInfo)key).ToBytes(); }
		internal static byte[] Y(this Handle key) { return ((IKeyInfo)key).ToBytes(); }
	}
}

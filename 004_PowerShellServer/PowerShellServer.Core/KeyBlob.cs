namespace PowerShellServer.core
{
	/// <summary>
	/// A public key as Certificate.ap() gives it (the base of the key parameter objects):
	/// two keys are equal when their public numbers are (RSA modulus and exponent, DSA y, p, q, g).
	/// Only what SshClient's host-key comparison uses.
	/// </summary>
	internal abstract class KeyBlob
	{
		private BigInteger[] PublicNumbers()
		{
			if (this is IOutputSession)
			{
				IOutputSession rsa = (IOutputSession)this;
				return new BigInteger[] { rsa.b0(), rsa.GetOutputSession() };
			}
			if (this is IConsoleSession)
			{
				IConsoleSession dsa = (IConsoleSession)this;
				DsaParameters domain = dsa.cc();
				return new BigInteger[] { dsa.GetSession(), domain.at(), domain.au(), domain.av() };
			}
			return null;
		}

		public override bool Equals(object other)
		{
			KeyBlob key = other as KeyBlob;
			if (key == null)
				return false;
			BigInteger[] mine = PublicNumbers();
			BigInteger[] theirs = key.PublicNumbers();
			if (mine == null || theirs == null || mine.Length != theirs.Length)
				return object.ReferenceEquals(this, other);
			for (int i = 0; i < mine.Length; i++)
			{
				if (!ByteUtilities.BytesEqual(mine[i].q(), theirs[i].q()))
					return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			BigInteger[] mine = PublicNumbers();
			return mine == null ? base.GetHashCode() : ByteUtilities.BytesToString(mine[0].q()).GetHashCode();
		}
	}
}

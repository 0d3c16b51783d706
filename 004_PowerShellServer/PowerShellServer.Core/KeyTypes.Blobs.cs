namespace PowerShellServer.core
{
    // The key objects as the certificate stores hand them out (KeyBlob, PrivateKeyBlob) and the algorithm by name

    internal partial class DsaAlgorithm
    {
        internal static DsaAlgorithm a(string name)
        {
            return new DsaAlgorithm(name);
        }
    }

    internal partial class RsaPublicKeyParameters : KeyBlob
    {
        /// <summary>PKCS#1 RSAPublicKey</summary>
        public byte[] cd()
        {
            RsaPublicKeySequence sequence = new RsaPublicKeySequence();
            sequence.ModulusValue.Content = b0().q();
            sequence.ExponentValue.Content = GetOutputSession().q();
            return sequence.GetBytes();
        }
    }

    internal partial class DsaPublicKeyParameters : KeyBlob
    {
        /// <summary>the public value y as an INTEGER</summary>
        public byte[] cd()
        {
            Asn1RawInteger y = new Asn1RawInteger();
            y.Content = GetSession().q();
            return y.GetBytes();
        }
    }

    internal partial class RsaCrtPrivateKey : PrivateKeyBlob
    {
        /// <summary>the private exponent</summary>
        public BigInteger by()
        {
            return GetRemoteSession();
        }

        /// <summary>PKCS#1 RSAPrivateKey</summary>
        public byte[] cd()
        {
            RsaPrivateKeyStructure key = new RsaPrivateKeyStructure();
            key.Modulus.Content = b0().q();
            key.PublicExponent.Content = bs().q();
            key.PrivateExponent.Content = GetRemoteSession().q();
            key.Prime1.Content = bt().q();
            key.Prime2.Content = bu().q();
            key.Exponent1.Content = bv().q();
            key.Exponent2.Content = bw().q();
            key.Coefficient.Content = bx().q();
            key.OtherPrimeInfos.Complete = false;
            return key.GetBytes();
        }
    }

    internal partial class DsaPrivateKey : PrivateKeyBlob
    {
        /// <summary>the private value x as an INTEGER</summary>
        public byte[] cd()
        {
            Asn1RawInteger x = new Asn1RawInteger();
            x.Content = b7().q();
            return x.GetBytes();
        }
    }
}

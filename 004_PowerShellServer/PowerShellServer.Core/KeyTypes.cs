using System;
using System.Security.Cryptography;

namespace PowerShellServer.core
{
    /// <summary>
    /// A decoded key: private key object (akb), public key object (akc), key type (akd: 1 RSA, 2 DSA)
    /// </summary>
    internal abstract class CryptoKeyBase
    {
        protected internal object akb = null;

        protected internal object akc = null;

        protected internal int akd = 0;

        /// <summary>the public key object</summary>
        internal KeyBlob a()
        {
            return (KeyBlob)akc;
        }

        protected internal static DsaAlgorithm a(string algorithm, string providerName)
        {
            return new DsaAlgorithm(algorithm);
        }
    }

    internal abstract class RsaKeyBase : CryptoKeyBase
    {
        // modulus, public exponent, private exponent, p, q, dp, dq, qInv
        protected internal BigInteger ake = null;
        protected internal BigInteger b = null;
        protected internal BigInteger c = null;
        protected internal BigInteger d = null;
        protected internal BigInteger e = null;
        protected internal BigInteger f = null;
        protected internal BigInteger g = null;
        protected internal BigInteger h = null;

        protected internal RsaKeyBase()
        {
            this.akd = 1;
        }

        protected internal void a(string providerName)
        {
            if (this.ake == null || this.b == null)
            {
                throw new ServerException(280, "RSA key data is missing one or more parameters.");
            }
            try
            {
                DsaAlgorithm algorithm = CryptoKeyBase.a("RSA", providerName);
                this.akc = algorithm.ad(new RsaPublicKeyParameters(this.ake, this.b));
                if (this.c != null)
                {
                    this.akb = algorithm.ae(new RsaCrtPrivateKey(this.ake, this.b, this.c, this.d, this.e, this.f, this.g, this.h));
                }
            }
            catch (Exception)
            {
                throw new ServerException(280, "Could not validate RSA key data.");
            }
        }
    }

    /// <summary>
    /// Makes the key objects of one algorithm ("RSA" or "DSA") from their parameters
    /// </summary>
    internal partial class DsaAlgorithm
    {
        private string name;

        internal DsaAlgorithm(string name)
        {
            this.name = name;
        }

        /// <summary>public key</summary>
        internal KeyBlob ad(KeyParameters parameters)
        {
            return (KeyBlob)Check(parameters, parameters is RsaPublicKeyParameters, parameters is DsaPublicKeyParameters);
        }

        /// <summary>private key</summary>
        internal PrivateKeyBlob ae(KeyParameters parameters)
        {
            return (PrivateKeyBlob)Check(parameters, parameters is RsaCrtPrivateKey, parameters is DsaPrivateKey);
        }

        private object Check(KeyParameters parameters, bool isRsa, bool isDsa)
        {
            if (!(name == "RSA" ? isRsa : name == "DSA" && isDsa))
            {
                throw new CryptographicException("Key parameters do not fit algorithm " + name + ".");
            }
            return parameters;
        }
    }

    internal abstract class KeyParameters
    {
        /// <summary>Two public keys are equal when their encodings are (SshClient's host-key comparison)</summary>
        public override bool Equals(object other)
        {
            KeyBlob mine = this as KeyBlob;
            KeyBlob theirs = other as KeyBlob;
            if (mine == null || theirs == null || other.GetType() != GetType())
                return object.ReferenceEquals(this, other);
            return ByteUtilities.BytesEqual(mine.cd(), theirs.cd());
        }

        public override int GetHashCode()
        {
            KeyBlob mine = this as KeyBlob;
            return mine == null ? base.GetHashCode() : ByteUtilities.BytesToString(mine.cd()).GetHashCode();
        }
    }

    /// <summary>RSA public key</summary>
    internal interface IOutputSession
    {
        BigInteger b0();
        BigInteger GetOutputSession();
    }

    /// <summary>RSA private key</summary>
    internal interface IRemoteSession
    {
        BigInteger b0();
        BigInteger GetRemoteSession();
    }

    /// <summary>DSA public key</summary>
    internal interface IConsoleSession
    {
        BigInteger GetSession();
        DsaParameters cc();
    }

    internal partial class RsaPublicKeyParameters : KeyParameters, IOutputSession
    {
        private BigInteger modulus, exponent;

        internal RsaPublicKeyParameters(BigInteger modulus, BigInteger exponent)
        {
            this.modulus = modulus;
            this.exponent = exponent;
        }

        public BigInteger b0() { return modulus; }
        public BigInteger GetOutputSession() { return exponent; }
    }

    internal partial class RsaCrtPrivateKey : KeyParameters, IRemoteSession
    {
        private BigInteger n, e, d, p, q, dp, dq, qInv;

        internal RsaCrtPrivateKey(BigInteger n, BigInteger e, BigInteger d, BigInteger p, BigInteger q, BigInteger dp, BigInteger dq, BigInteger qInv)
        {
            this.n = n; this.e = e; this.d = d; this.p = p; this.q = q; this.dp = dp; this.dq = dq; this.qInv = qInv;
        }

        public BigInteger b0() { return n; }
        public BigInteger GetRemoteSession() { return d; }
        public BigInteger bs() { return e; }
        public BigInteger bt() { return p; }
        public BigInteger bu() { return q; }
        public BigInteger bv() { return dp; }
        public BigInteger bw() { return dq; }
        public BigInteger bx() { return qInv; }
    }

    /// <summary>DSA domain: p, q, g</summary>
    internal class DsaParameters : KeyParameters
    {
        private BigInteger p, q, g;

        internal DsaParameters(BigInteger p, BigInteger q, BigInteger g)
        {
            this.p = p; this.q = q; this.g = g;
        }

        public BigInteger at() { return p; }
        public BigInteger au() { return q; }
        public BigInteger av() { return g; }
        public DsaParameters cc() { return this; }
    }

    internal partial class DsaPublicKeyParameters : DsaParameters, IConsoleSession
    {
        private BigInteger y;

        internal DsaPublicKeyParameters(BigInteger y, BigInteger p, BigInteger q, BigInteger g) : base(p, q, g)
        {
            this.y = y;
        }

        public BigInteger GetSession() { return y; }
    }

    internal partial class DsaPrivateKey : DsaParameters
    {
        private BigInteger x;

        internal DsaPrivateKey(BigInteger x, BigInteger p, BigInteger q, BigInteger g) : base(p, q, g)
        {
            this.x = x;
        }

        public BigInteger b7() { return x; }
    }

    internal class DsaPrivateKeyParameters : DsaPrivateKey
    {
        internal DsaPrivateKeyParameters(BigInteger x, BigInteger p, BigInteger q, BigInteger g) : base(x, p, q, g)
        {
        }
    }
}

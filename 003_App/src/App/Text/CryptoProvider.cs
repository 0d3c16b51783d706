/*
 * Defines the abstract factory that hands out named hash, keyed-hash, symmetric, asymmetric and
 * random algorithms, plus one static current instance that CryptoUtil and other callers reach
 * through GetProvider. That instance starts as a ManagedCryptoFactory and is replaced by
 * SetProvider or SetProviderByFlag, so later lookups use whichever provider was installed last.
 * Subclasses also supply lists of names, which the Has methods search case-insensitively.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace App.Text
{
    internal abstract class CryptoProvider
    {
        public abstract string ProviderName();

        public abstract IList GetKeyContainerNames();

        public abstract IList GetCertificateNames();

        public abstract IList GetCspNames();

        public abstract IList GetStoreNames();

        public abstract IList GetAlgorithmNames();

        public abstract AsymmetricAlgorithm CreateAsymmetric(string name);

        public abstract HashAlgorithm CreateHash(string name);

        public abstract KeyedHashAlgorithm CreateKeyedHash(string name);

        public abstract RandomNumberGenerator CreateRandom(string name);

        public abstract SymmetricAlgorithm CreateSymmetric(string name);

        public static object CreateInstance(Type type)
        {
            object c = ServerConfig.CreateInstance(type, 676, 687);
            return c;
        }

        public static void SetProviderByFlag(bool useNative) => CryptoProvider.SetProvider(CryptoProvider.CreateProvider(useNative));

        /// <summary>
        /// Takes an object. A CryptoProvider is installed as is, and anything that is neither that
        /// nor a string, including null, is ignored without error. A string that the length helper
        /// reports as zero, or that equals ManagedCryptoFactory.ProviderName2, selects the managed
        /// factory. One equal to a looked-up name selects the native factory. Any other string goes
        /// to ReflectionCryptoFactory, and a failure there is rethrown as a CodecException carrying
        /// the original exception and its message.
        /// </summary>
        public static void SetProvider(object provider)
        {
            if (provider is CryptoProvider)
            {
                current = (CryptoProvider)provider;
                return;
            }
            if (!(provider is string))
            {
                return;
            }
            string name = (string)provider;
            if (StringLengthHelper.GetLength(name, 900, 897) == 0 || BinaryCodec.TextEquals(name, ManagedCryptoFactory.ProviderName2))
            {
                current = new ManagedCryptoFactory();
            }
            else if (BinaryCodec.TextEquals(name, StringDecryptor.DecodeString3(1452862047)))
            {
                current = new NativeCryptoFactory();
            }
            else
            {
                try
                {
                    current = new ReflectionCryptoFactory(name);
                }
                catch (Exception e)
                {
                    throw new CodecException(e, 202, FramedStage.Concat(StringDecryptor.DecryptString2(2062723219), CodecException.GetMessage(e), 523, 526));
                }
            }
        }

        public static CryptoProvider GetProvider() => CryptoProvider.current;

        public static CryptoProvider CreateProvider(bool useNative)
        {
            if (useNative)
            {
                return new NativeCryptoFactory();
            }
            return new ManagedCryptoFactory();
        }

        /// <summary>
        /// Linear scan using CryptoUtil.EqualsIgnoreCase; each element is cast to string, so a
        /// non-string entry throws InvalidCastException.
        /// </summary>
        private bool ContainsName(IList names, string name)
        {
            for (int i = 0; i < names.Count; i++)
            {
                if (CryptoUtil.EqualsIgnoreCase(name, (string)names[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any exception, whether from listing the names or from comparing them, is reported as
        /// false, so a provider that cannot enumerate looks the same as one without the name;
        /// HasCertificate and HasAlgorithm work the same way.
        /// </summary>
        public bool HasKeyContainer(string name)
        {
            bool e;
            try
            {
                e = this.ContainsName(this.GetKeyContainerNames(), name);
            }
            catch (Exception)
            {
                e = false;
            }
            return e;
        }

        public bool HasCertificate(string name)
        {
            bool e;
            try
            {
                e = this.ContainsName(this.GetCertificateNames(), name);
            }
            catch (Exception)
            {
                e = false;
            }
            return e;
        }

        public bool HasAlgorithm(string name)
        {
            bool e;
            try
            {
                e = this.ContainsName(this.GetAlgorithmNames(), name);
            }
            catch (Exception)
            {
                e = false;
            }
            return e;
        }

        protected CryptoProvider()
        {
        }

        /// <summary>
        /// Shared by all callers for the life of the process and replaced by plain assignment.
        /// </summary>
        private static CryptoProvider current = new ManagedCryptoFactory();
    }
}

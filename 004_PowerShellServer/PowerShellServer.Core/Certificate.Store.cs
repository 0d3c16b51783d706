using System;

namespace PowerShellServer.core
{
    /// <summary>
    /// The certificate a store holds under the subject: what the store tells of it (CertificateInfo) and its key
    /// </summary>
    public partial class Certificate
    {
        internal static string RsaAlgorithmName = "1.2.840.113549.1.1.1";

        internal static string DsaAlgorithmName = "1.2.840.10040.4.1";

        internal static string ajh = RsaAlgorithmName;

        internal static string aji = DsaAlgorithmName;

        private CertificateInfo info = new CertificateInfo();

        public Certificate()
        {
        }

        /// <summary>a certificate file (store type 8)</summary>
        public Certificate(string fileName)
            : this(8, fileName, "", "*")
        {
            subject = info.GetSubject();
        }

        /// <summary>an encoded certificate (store type 9)</summary>
        public Certificate(byte[] encoded)
            : this(9, encoded, "", "*")
        {
            subject = info.GetSubject();
        }

        /// <summary>a certificate as a store describes it (store type 9, its encoded form)</summary>
        internal Certificate(CertificateInfo info)
        {
            this.info = info;
            storeType = 9;
            storeData = info.GetEncoded();
            subject = info.GetSubject();
        }

        /// <summary>a key from the store: the key objects the store hands out</summary>
        private class StoredKey : CryptoKeyBase
        {
            internal StoredKey(PrivateKeyBlob privateKey, KeyBlob publicKey)
            {
                akb = privateKey;
                akc = publicKey;
                akd = privateKey is IRemoteSession ? 1 : 2;
            }
        }

        /// <summary>reads the certificate and, where the store has it, the private key (store types other than key files)</summary>
        private void LoadFromStore()
        {
            IServerApi store = af();
            try
            {
                info = store.GetCertificateInfo(subject, null);
                if (store.HasPrivateKeyFor(subject))
                {
                    key = new StoredKey(store.GetPrivateKeyObject(subject, storePassword), store.GetPublicKeyObject(subject, null));
                }
            }
            finally
            {
                store.CloseStore();
            }
        }

        /// <summary>the store of the certificate, opened: the Windows stores, else the managed ones (system stores, PFX and certificate files, key files)</summary>
        internal IServerApi af()
        {
            IServerApi store;
            if (ConnectionBase.UsePlatformSecurity)
            {
                store = new WindowsCertStore();
            }
            else if (storeType == 2 || storeType == 3 || storeType == 8 || storeType == 9)
            {
                store = new ServiceStore();
            }
            else if (storeType >= 6)
            {
                store = new CertificateStoreBase();
            }
            else
            {
                store = new CertificateStore();
            }
            store.OpenStore(storeType, storeData, storePassword);
            return store;
        }

        internal int al()
        {
            return storeType;
        }

        internal byte[] ai()
        {
            return storeData;
        }

        internal string an()
        {
            return storePassword;
        }

        internal CertificateInfo z()
        {
            return info;
        }

        /// <summary>subject</summary>
        internal string u()
        {
            return info.GetSubject().Length > 0 ? info.GetSubject() : subject;
        }

        /// <summary>issuer</summary>
        internal string e()
        {
            return info.GetIssuer();
        }

        internal string GetIssuer()
        {
            return e();
        }

        /// <summary>serial number</summary>
        internal string ae()
        {
            return info.GetSerialNumber();
        }

        internal string GetSerialNumber()
        {
            return ae();
        }

        /// <summary>expiration date (dd-MMM-yyyy HH:mm:ss)</summary>
        internal string am()
        {
            return info.GetValidTo();
        }

        internal string ah()
        {
            return info.GetFriendlyName();
        }

        internal ObjectList x()
        {
            return info.GetExtensions();
        }

        /// <summary>the certificate in PEM form, empty for a bare key</summary>
        internal byte[] c()
        {
            byte[] encoded = info.GetEncoded();
            return encoded.Length > 0 ? ByteUtilities.ToPem(encoded, "CERTIFICATE") : ConnectionBase.EmptyBytes;
        }

        /// <summary>the public key in PEM form, empty when no key was read</summary>
        internal string b()
        {
            KeyBlob publicKey = ap();
            if (publicKey == null)
            {
                return "";
            }
            return ByteUtilities.ToText(ByteUtilities.ToPem(publicKey.cd(), publicKey is IOutputSession ? "RSA PUBLIC KEY" : "DSA PUBLIC KEY"));
        }

        /// <summary>deletes the certificate from its store</summary>
        internal void h()
        {
            IServerApi store = af();
            try
            {
                store.RemoveCertificates(subject);
            }
            finally
            {
                store.CloseStore();
            }
        }

        /// <summary>the native certificate context (Windows stores)</summary>
        internal IntPtr l()
        {
            IServerApi store = af();
            try
            {
                return store.GetHandle();
            }
            finally
            {
                store.CloseStore();
            }
        }

        internal IntPtr GetContextHandle()
        {
            return l();
        }

        /// <summary>the certificate and its issuers</summary>
        internal Certificate[] n()
        {
            IServerApi store = af();
            try
            {
                return store.FindCertificateChain(subject);
            }
            finally
            {
                store.CloseStore();
            }
        }
    }
}

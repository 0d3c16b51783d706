namespace PowerShellServer.core
{
    /// <summary>
    /// A certificate or key and the store it comes from: store type (0/1 system stores,
    /// 2 PFX file, 6 PEM key file, ...), the store itself, its password and the subject
    /// </summary>
    public partial class Certificate
    {
        private int storeType;
        private byte[] storeData;
        private string storePassword;
        private string subject;
        private CryptoKeyBase key;

        public Certificate(int storeType, string store, string storePassword, string subject)
            : this(storeType, ByteUtilities.StringToBytes(store), storePassword, subject)
        {
        }

        public Certificate(int storeType, byte[] store, string storePassword, string subject)
        {
            this.storeType = storeType;
            this.storeData = store;
            this.storePassword = storePassword;
            this.subject = subject;
            if ((storeType == 6 || storeType == 10) && store != null && store.Length > 0)
            {
                CertificateStoreBase keyStore = new CertificateStoreBase();
                keyStore.OpenStore(storeType, store, storePassword);
                this.key = keyStore.ReadKey();
            }
            else if (store != null && store.Length > 0)
            {
                LoadFromStore();
            }
        }

        /// <summary>key type: 1 RSA, 2 DSA, 0 none</summary>
        public int ab()
        {
            return key == null ? 0 : key.akd;
        }

        public int GetKeyType()
        {
            return ab();
        }

        /// <summary>whether a key was loaded</summary>
        public bool i()
        {
            return key != null;
        }

        /// <summary>the private key object (RsaCrtPrivateKey / DsaPrivateKey), or null</summary>
        public object j()
        {
            return key == null ? null : key.akb;
        }

        public object GetPrivateKey()
        {
            return j();
        }

        /// <summary>the public key object (IOutputSession / IConsoleSession), or null</summary>
        internal KeyBlob ap()
        {
            return key == null ? null : key.a();
        }

        public int GetStoreType()
        {
            return storeType;
        }

        public byte[] GetStoreData()
        {
            return storeData;
        }

        public string GetStorePassword()
        {
            return storePassword;
        }

        public string GetSubject()
        {
            return subject;
        }
    }
}

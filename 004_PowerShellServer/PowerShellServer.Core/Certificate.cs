namespace PowerShellServer.core
{
    /// <summary>
    /// A certificate or key and the store it comes from: store type (0/1 system stores,
    /// 2 PFX file, 6 PEM key file, ...), the store itself, its password and the subject
    /// </summary>
    public class Certificate
    {
        private int storeType;
        private byte[] storeData;
        private string storePassword;
        private string subject;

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

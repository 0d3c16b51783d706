namespace App.Text {
    using System;
    using nsoftware.Sys.Internal.Public;

    internal sealed class CertificateHelper
    {
        /// <summary>
        ///   <para>Internal method that opens the certificate store.</para>
        /// </summary>
        /// <param term="storeType">The store type that should be opened.</param>
        /// <param term="storeName">The store that should be opened.</param>
        /// <returns>The handle of the opened store.</returns>
        internal static IntPtr OpenCertStore(
            int storeType,
            string storeName)
        {
            IntPtr c = WinSSL.CertOpenStore(10, 0, IntPtr.Zero, storeType, storeName);
            if (!FramedStage.AreEqual(c, IntPtr.Zero, 146, 151))
            {
                return c;
            }
            string message = FramedStage.Concat(StringDecryptor.DecryptString2(2062723276), NSSystem.FormatLastError(), 979, 982);
            throw new CodecException(271, message);
        }
        #region Methods
        internal static bool MatchesName(string value, string pattern, int key1, int key2)
        {
            while (true)
            {
                switch (key2 ^ key1)
                {
                    case 49:
                        return value == pattern;
                    case 50:
                        return value.Contains(pattern);
                }
            }
        }
        #endregion
    }
}

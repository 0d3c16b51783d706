/*
 * Backs a certificate store with native Windows certificate handles for store types 0 to 5, and
 * hands types 6 and above to CertificateStoreBase at the start of most overrides. SetStoreType and
 * SetPassword fill bbt and bbq, which LoadFromBytes then passes to OpenStore to build storeHandle,
 * either from text data (types 0 and 1) or from PFX bytes (types 2 and 3). Lookups such as
 * GetCertificateInfo select a certificate into nativeCurrentCert, and the key, export, removal and
 * enumeration methods then act on that selection. The class also generates and signs certificates,
 * links them to key containers and writes PFX files, while CloseStore releases the selection and
 * store and resets the related fields.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace PowerShellServer.core
{
    /// <summary>
    /// A native cert store object.
    /// </summary>
    internal class WindowsCertStore : CertificateStoreBase, IServerApi
    {

        /// <summary>
        /// The key store that backs this cert store.
        /// </summary>
        protected IntPtr storeHandle = IntPtr.Zero;
        
        /// <summary>
        /// True if the key store should be closed when the store is closed.
        /// </summary>
        public bool ownsStoreHandle = false;

        /// <summary>
        /// The current cert in the cert store.
        /// </summary>
        private IntPtr nativeCurrentCert = IntPtr.Zero;

        /// <summary>
        /// Reset to EmptyText by CloseStore.
        /// </summary>
        internal string keyContainerName = ConnectionBase.EmptyText;

        /// <summary>
        /// The certificate whose key signs a newly generated certificate, if any.
        /// </summary>
        private Certificate remoteKs = null;

        /// <summary>
        /// Create an empty cert store.
        /// </summary>
        public WindowsCertStore()
        {
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        /// <param name="disposing">True to release managed resources; false to release only unmanaged resources.</param>
        public override void Dispose(bool disposing)
        {
            // Native handles are released only on the managed path; a call with disposing false
            // passes straight to the base class.
            if (disposing)
            {
                CloseStore();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Sets the type.
        /// </summary>
        /// <param name="pType">The type.</param>
        /// <exception cref="ServerException">The type argument is invalid.</exception>
        public void SetStoreType(int pType)
        {
            // Accepts 0 through 12; for example 13 or -1 throws error 202 and leaves bbt
            // unchanged. Values 6 and up route later calls to the base class, and 4 and 5 are
            // refused when a store is opened.
            if (pType >= 0 && pType < 13)
            {
                bbt = pType;
                return;
            }
            throw new ServerException(202, "Invalid cert store type.");
        }


        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <returns> The type.</returns>
        public int GetStoreType()
        {
            return bbt;
        }

        /// <summary>
        /// Sets the store data and reopens the store.
        /// </summary>
        /// <param name="pData">The store data provided as a byte array.</param>
        public void LoadFromBytes(byte[] pData)
        {
            // A null array throws here on pData.Length before any state changes.
            LoadFromByteRange(pData, 0, pData.Length);
        }


        /// <summary>
        /// Sets the store data and reopens the store.
        /// </summary>
        /// <param name="pData">The store data provided as a byte array.</param>
        /// <param name="offset">The position in the data buffer.</param>
        /// <param name="count">The number of bytes in the data buffer.</param>
        public void LoadFromByteRange(byte[] pData, int offset, int count)
        {
            // bbv takes the result of ByteUtilities.k over the range, and a null or empty result
            // closes the store instead of opening it. OpenStore reads bbt and bbq, so SetStoreType
            // and SetPassword must be called before loading data.
            bbv = ByteUtilities.k(pData, offset, count);
            if (bbv == null || bbv.Length == 0 )
            {
                CloseStore();
            }
            else
            {
                OpenStore(bbt, bbv, bbq);
            }
        }


        /// <summary>
        /// Gets the store data.
        /// </summary>
        /// <returns>The store data.</returns>
        public byte[] GetData()
        {
            return bbv;
        }


        /// <summary>
        /// Sets the password.
        /// </summary>
        /// <param name="pPassword">The password of the store.</param>
        public void SetPassword(string pPassword)
        {
            bbq = pPassword;
        }


        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <returns>The password of the store.</returns>
        public string GetPassword()
        {
            // A null password reads back as EmptyText, so callers never receive null.
            return (bbq != null) ? bbq : ConnectionBase.EmptyText;
        }


        /// <summary>
        /// Gets the key type of the cert store; -1 means it is read from the current cert.
        /// </summary>
        /// <returns>The key type of the cert store.</returns>
        public override int GetKeySpec()
        {
            // Types 6 and up use the base key spec. For native types the answer depends on the
            // selection: -1 when a certificate is selected, which tells GetKeyType to read the
            // algorithm from it, and 0 when nothing is selected.
            if (bbt >= 6)
            {
                return base.GetKeySpec();
            }
            if (nativeCurrentCert != IntPtr.Zero)
            {
                return -1;
            }
            return 0;
        }


        /// <exclude />
        public override Certificate[] FindCertificateChain(string pAlias)
        {
            // Builds the chain for the handle from GetHandle; with no handle the result is an
            // empty array.
            ArrayList arrayList = new ArrayList();
            IntPtr intPtr = GetHandle();
            if (intPtr != IntPtr.Zero)
            {
                IntPtr chainContext = IntPtr.Zero;
                try
                {
                    // Chain-building errors become ServerException 274 before the try whose
                    // finally works with the chain context.
                    chainContext = CertChainApi.j(intPtr);
                }
                catch (CertificateException e)
                {
                    throw new ServerException(e, 274, e.Message);
                }
                try
                {
                    // Walks each simple chain in turn and, inside it, each element until its count
                    // is reached or an element yields a zero certificate handle; certificates are
                    // collected in walk order.
                    IntPtr simpleChain = CertChainApi.i(chainContext);
                    int num = CertChainApi.h(chainContext);
                    for (int i = 0; i < num; i++)
                    {
                        IntPtr element = CertChainApi.f(simpleChain);
                        int num2 = CertChainApi.e(simpleChain);
                        for (int j = 0; j < num2 && CertChainApi.d(element) != IntPtr.Zero; j++)
                        {
                            IntPtr value = CertChainApi.d(element);
                            // CreateCertificateInfo overwrites nativeCurrentCert with each chain
                            // member, so the finally block puts back the start handle.
                            Certificate certificate = new Certificate(CreateCertificateInfo(value));
                            arrayList.Add(certificate);
                            element = CertChainApi.c(element);
                        }
                        simpleChain = CertChainApi.g(simpleChain);
                    }
                }
                finally
                {
                    // Restoring here keeps the selection on the starting certificate even if
                    // converting an element throws; the chain context goes to CertContextFactory.b
                    // only when one was obtained.
                    nativeCurrentCert = intPtr;
                    if (chainContext != IntPtr.Zero)
                    {
                        CertContextFactory.b(chainContext);
                    }
                }
            }
            return (Certificate[])arrayList.ToArray(typeof(Certificate));
        }


        /// <summary>
        /// Gets the native key store.
        /// </summary>
        /// <returns>The native key store handle.</returns>
        internal IntPtr GetStoreHandle()
        {
            return storeHandle;
        }


        /// <exclude />
        public override void OpenStore(int A_0, byte[] A_1, string A_2)
        {
            // Same split as GetKeySpec: types 6 and up go to the base, and native types open
            // without the key-caching bit.
            if (A_0 >= 6)
            {
                base.OpenStore(A_0, A_1, A_2);
                return;
            }
            OpenNativeStore(A_0, A_1, A_2, pShouldCacheKeys: false);
        }


        /// <summary>
        /// Closes any current store before opening, so even a refused type 4 or 5 leaves the object
        /// closed. Types 0 and 1 open from the data as text with flags that differ by type, and
        /// pShouldCacheKeys adds one more bit. Types 2 and 3 import PFX bytes and mark the handle
        /// as owned, so CloseStore also runs DeleteCertificatesWithKeys on it. With null data no
        /// handle is opened, yet type, data and password are still recorded.
        /// </summary>
        internal void OpenNativeStore(int type, byte[] data, string password, bool pShouldCacheKeys)
        {
            CloseStore();
            if (type == 4 || type == 5)
            {
                string text = "Functionality not available: cannot open certificate store type \"" + type + "\" in Windows.";
                throw new ServerException(ConnectionBase.ErrorCode702, text);
            }
            if (data != null)
            {
                switch (type)
                {
                    case 0:
                    case 1:
                        {
                            int dwFlags = 0;
                            // Type 0 ORs in ConnectionBase.MaxBufferSize and type 1 ORs in 131072;
                            // the 16384 bit is added for both, whether or not keys are cached.
                            dwFlags = ((type != 0) ? (dwFlags | 131072) : (dwFlags | ConnectionBase.MaxBufferSize));
                            if (pShouldCacheKeys)
                            {
                                dwFlags |= 32768;
                            }
                            dwFlags |= 16384;
                            storeHandle = CryptoKeyBlobs.OpenCertificateStore(dwFlags, ByteUtilities.f(data));
                            break;
                        }
                    case 2:
                    case 3:
                        {
                            OperatingSystem oSVersion = Environment.OSVersion;
                            // Only Windows CE below major version 5 is refused; every other
                            // platform goes on to the import.
                            if (oSVersion.Platform == PlatformID.WinCE && oSVersion.Version.Major < 5)
                            {
                                string text = "Functionality not available: PFX stores are not supported on Windows CE before version 5.0.";
                                throw new ServerException(ConnectionBase.ErrorCode702, text);
                            }
                            byte[] array = data;
                            // Type 2 data is turned into text by ByteUtilities.f and passed
                            // through Base64Util.a; type 3 data is used as given.
                            if (type == 2)
                            {
                                array = Base64Util.a(ByteUtilities.f(data));
                            }
                            // Bytes that fail the ByteUtilities.g test are passed through
                            // ByteUtilities.b with 1 before import.
                            if (!ByteUtilities.g(array))
                            {
                                array = ByteUtilities.b(1, array);
                            }
                            try
                            {
                                storeHandle = CertificateUtilities.ImportPfxBytes(array, password);
                            }
                            catch (CertificateException e)
                            {
                                throw new ServerException(e, 271, e.Message);
                            }
                            // Set only after a successful import; a failed import throws
                            // ServerException 271 and leaves the flag false.
                            ownsStoreHandle = true;
                            break;
                        }
                }
            }
            // Recorded after the switch, so any throw above leaves the previous type, data and
            // password in place even though CloseStore already ran.
            bbt = type;
            bbv = data;
            bbq = password;
        }


        /// <exclude />
        public override CertificateInfo GetCertificateInfo(string pDN, byte[] pPwd)
        {
            // DN path: with empty filename and file password, FindHandle searches by pDN and the
            // optional pPwd.
            return CreateEntryCore("", "", pDN, pPwd);
        }


        /// <exclude />
        public override CertificateInfo GetCertificateInfoByIssuer(string pFilename, string pPwd)
        {
            // Filename path: an empty DN and no Windows password, so FindHandle uses the
            // name-and-thumbprint lookup when both strings are non-empty.
            return CreateEntryCore(pFilename, pPwd, "", null);
        }


        /// <exclude />
        protected internal override CertificateInfo CreateEntryCore(string pFilename, string pFilePwd, string pDN, byte[] pWinPwd)
        {
            // fensarex and bbu are stored before the type split, so GetHandle and SignCertificate
            // later reuse this DN and ByteUtilities.n of the password whichever path runs.
            fensarex = pDN;
            bbu = ByteUtilities.n(pWinPwd);
            if (bbt >= 6)
            {
                return base.CreateEntryCore(pFilename, pFilePwd, fensarex, bbu);
            }
            // The found handle becomes nativeCurrentCert inside CreateCertificateInfo; a zero
            // handle clears the selection and returns an empty CertificateInfo.
            return CreateCertificateInfo(FindHandle(pFilename, pFilePwd, fensarex, bbu));
        }


        /// <exclude />
        public IntPtr FindHandle(string pFilename, string pFilePwd, string pDN, byte[] pWinPwd)
        {
            try
            {
                // Both strings must be non-empty to take the name-and-thumbprint lookup; for
                // example a filename with an empty password falls through to the DN search. A null
                // pFilename throws on its Length.
                if (pFilename.Length > 0 && pFilePwd.Length > 0)
                {
                    return CertificateUtilities.FindCertificateByNameAndThumbprint(storeHandle, pFilename, pFilePwd);
                }
                if (pWinPwd != null && pWinPwd.Length > 0)
                {
                    // The Windows password is run through Base64Util.Decode only when non-empty;
                    // null or empty goes to FindCertificate unchanged.
                    pWinPwd = Base64Util.Decode(pWinPwd);
                }
                return CertificateUtilities.FindCertificate(storeHandle, pDN, pWinPwd);
            }
            catch (CertificateException e)
            {
                // Lookup errors surface as ServerException 272 carrying the inner exception.
                throw new ServerException(e, 272, e.Message);
            }
        }


        /// <exclude />
        private CertificateInfo CreateCertificateInfo(IntPtr pNativeCert)
        {
            // Assigned before the zero check, so a zero handle also clears the selection.
            nativeCurrentCert = pNativeCert;
            CertificateInfo result = new CertificateInfo();
            if (pNativeCert == IntPtr.Zero)
            {
                return result;
            }
            // Every field is read from the native certificate, and the MD5 and SHA1 digests are
            // computed over the same encoded bytes, giving two thumbprints of one certificate.
            byte[] array = CredentialFactory.GetEncodedCertificate(pNativeCert);
            result.a(array);
            result.f(CertificateUtilities.GetValidFrom(pNativeCert));
            result.e(CertificateUtilities.GetValidTo(pNativeCert));
            result.a(GetExtensions(pNativeCert));
            result.h(CertificateUtilities.GetIssuerName(pNativeCert));
            result.b(CertificateUtilities.GetPublicKeyAlgorithm(pNativeCert));
            result.a(NameText.g(pNativeCert));
            result.c(NameText.d(pNativeCert));
            result.a(CertificateUtilities.GetSignatureAlgorithm(pNativeCert));
            result.j(CertificateUtilities.GetSubjectName(pNativeCert));
            result.d(Base64Util.ComputeHash("MD5", array));
            result.i(Base64Util.ComputeHash("SHA1", array));
            result.k(CertificateUtilities.GetVersionName(pNativeCert));
            return result;
        }


        public int GetCurrentKeyType()
        {
            // Uses the selected certificate; with none, GetKeySpec answers 0 for native types, and
            // so does this.
            return GetKeyType(nativeCurrentCert);
        }


        /// <summary>
        /// Maps the algorithm only when GetKeySpec answers -1: null becomes 0, Certificate.ajh
        /// becomes 1, Certificate.aji becomes 2, and anything else becomes 255. GetKeySpec looks at
        /// nativeCurrentCert rather than pCert, so for native types a selection must exist before
        /// pCert's algorithm is consulted.
        /// </summary>
        private int GetKeyType(IntPtr pCert)
        {
            int num = GetKeySpec();
            if (num == -1)
            {
                string text = CertificateUtilities.GetPublicKeyAlgorithm(pCert);
                if (text == null)
                {
                    num = 0;
                }
                else if (text.Equals(Certificate.ajh))
                {
                    num = 1;
                }
                else if (text.Equals(Certificate.aji))
                {
                    num = 2;
                }
                else
                {
                    num = 255;
                }
            }
            return num;
        }


        /// <summary>
        /// Returns EmptyBytes when GetPublicKey yields null, which happens for a zero handle or for
        /// key types other than 1 and 2.
        /// </summary>
        private byte[] GetPublicKeyBytes(IntPtr pCert)
        {
            byte[] result = ConnectionBase.EmptyBytes;
            KeyBlob key = GetPublicKey(pCert);
            if (key != null)
            {
                result = key.cd();
            }
            return result;
        }


        public KeyBlob GetKey()
        {
            return GetPublicKey(nativeCurrentCert);
        }


        /// <summary>
        /// Key type 1 builds the key from the ReadDataB bytes through EncryptedPkcs8RsaKey with an
        /// empty password. Key type 2 reads the public value from those same bytes, then reads the
        /// prime, subprime and generator in that order from the ReadDataA bytes after
        /// SliceToElement. A zero handle or any other type returns null.
        /// </summary>
        private KeyBlob GetPublicKey(IntPtr pCert)
        {
            KeyBlob result = null;
            if (pCert != IntPtr.Zero)
            {
                CertBlobPair blobs = NameText.b(pCert);
                int num = GetKeyType(pCert);
                byte[] pKeyData = CertificateUtilities.ReadDataB(blobs);
                if (num == 1)
                {
                    result = new EncryptedPkcs8RsaKey(pKeyData, "").a();
                }
                else if (num == 2)
                {
                    BerStream stream = new BerStream(pKeyData);
                    BigInteger publicValue = new BigInteger(1, stream.ReadContentBytes());
                    byte[] pKeyBlob = CertificateUtilities.ReadDataA(blobs);
                    stream = new BerStream(pKeyBlob);
                    stream.SliceToElement();
                    BigInteger prime = new BigInteger(1, stream.ReadContentBytes());
                    BigInteger subprime = new BigInteger(1, stream.ReadContentBytes());
                    BigInteger generator = new BigInteger(1, stream.ReadContentBytes());
                    KeyParameters keyParams = new DsaPublicKeyParameters(publicValue, prime, subprime, generator);
                    DsaAlgorithm algorithm = DsaAlgorithm.a("DSA");
                    result = algorithm.ad(keyParams);
                }
            }
            return result;
        }


        /// <exclude />
        public override string ExportPublicKeyPem(string pDN, byte[] pwd)
        {
            // Native types look up the certificate by DN without changing the selection, so key
            // type detection still follows GetKeySpec's view of nativeCurrentCert. RSA gets the
            // label RSA PUBLIC KEY, DSA gets DSA PUBLIC KEY, and other types keep their bytes as
            // they are before ByteUtilities.f turns them into the returned string.
            if (bbt >= 6)
            {
                return base.ExportPublicKeyPem(pDN, pwd);
            }
            IntPtr certHandle = FindHandle("", "", pDN, pwd);
            byte[] array = GetPublicKeyBytes(certHandle);
            int num = GetKeyType(certHandle);
            if (num == 1)
            {
                array = ByteUtilities.c(array, "RSA PUBLIC KEY");
            }
            else if (num == 2)
            {
                array = ByteUtilities.c(array, "DSA PUBLIC KEY");
            }
            return ByteUtilities.f(array);
        }


        private ObjectList GetExtensions(IntPtr pCert)
        {
            // Loops GetKeySize(pCert) times; each pass hands the previous extension pointer, zero
            // at first, to NameText.a to get the next one and records its OID from GetAlgorithmOid
            // together with the bytes from NameText.j.
            ObjectList list = new ObjectList();
            IntPtr extension = IntPtr.Zero;
            int num = CertificateUtilities.GetKeySize(pCert);
            for (int i = 0; i < num; i++)
            {
                extension = NameText.a(pCert, extension);
                string text = CertificateUtilities.GetAlgorithmOid(extension);
                byte[] array = NameText.j(extension);
                list.Add(new NamedBuffer(text, array));
            }
            return list;
        }


        /// <exclude />
        public override string ExportPrivateKeyPem(string pFilename, string pFilePwd)
        {
            if (bbt >= 6)
            {
                return base.ExportPrivateKeyPem(pFilename, pFilePwd);
            }
            // The arguments only reach GetPrivateKeyObject, which ignores them for native types
            // and reads the selected certificate. With no key, EmptyBytes is still labelled when
            // the key type is 1 or 2.
            byte[] array = ConnectionBase.EmptyBytes;
            PrivateKeyBlob pk = GetPrivateKeyObject(pFilename, pFilePwd);
            if (pk != null)
            {
                array = pk.cd();
            }
            int num = GetKeyType(nativeCurrentCert);
            if (num == 1)
            {
                array = ByteUtilities.c(array, "RSA PRIVATE KEY");
            }
            else if (num == 2)
            {
                array = ByteUtilities.c(array, "DSA PRIVATE KEY");
            }
            return ByteUtilities.f(array);
        }


        /// <exclude />
        public override PrivateKeyBlob GetPrivateKeyObject(string pFilename, string pFilePwd)
        {
            if (bbt >= 6)
            {
                return base.GetPrivateKeyObject(pFilename, pFilePwd);
            }
            PrivateKeyBlob result = null;
            // Only the selected certificate is read; with no selection the result is null.
            if (nativeCurrentCert != IntPtr.Zero)
            {
                IntPtr keyHandle = IntPtr.Zero;
                bool pIsPrivateKeyExportable = false;
                IntPtr pcPrivKey = IntPtr.Zero;
                int pcbPrivKeyBlob = 0;
                int pcbKPNB = 0;
                int num = GetKeyType(nativeCurrentCert);
                try
                {
                    // Each native step that reports failure throws CryptoApiException with the
                    // last Win32 error code and text, and the finally block passes keyHandle to
                    // CertContextFactory.b4 whenever one was acquired.
                    if (!CertContextFactory.a(nativeCurrentCert, 1, ref pcPrivKey, ref pcbPrivKeyBlob, ref pIsPrivateKeyExportable))
                    {
                        throw new CryptoApiException(Win32Native.GetLastErrorCode(), Win32Native.GetLastErrorText());
                    }
                    if (!CertContextFactory.b7(pcPrivKey, pcbPrivKeyBlob, ref keyHandle))
                    {
                        throw new CryptoApiException(Win32Native.GetLastErrorCode(), Win32Native.GetLastErrorText());
                    }
                    // The first call passes a null buffer so that pcbKPNB can be set, and it
                    // throws only when the call fails and pcbKPNB is still 0; the second call then
                    // fills an array of exactly that size.
                    if (!CertContextFactory.b8(keyHandle, IntPtr.Zero, 7, 0, null, ref pcbKPNB) && pcbKPNB == 0)
                    {
                        throw new CryptoApiException(Win32Native.GetLastErrorCode(), Win32Native.GetLastErrorText());
                    }
                    byte[] array = new byte[pcbKPNB];
                    if (!CertContextFactory.b8(keyHandle, IntPtr.Zero, 7, 0, array, ref pcbKPNB))
                    {
                        throw new CryptoApiException(Win32Native.GetLastErrorCode(), Win32Native.GetLastErrorText());
                    }
                    KeyParameters keyParams = null;
                    DsaAlgorithm algorithm = null;
                    // The blob is read as a 4-character magic at offset 8, a bit length read by
                    // BitConverter at 12, and components from 16 on. num3 is the bit length in
                    // bytes; for example 2048 bits give num3 256.
                    string text = ByteUtilities.e(array, 8, 4);
                    int num2 = BitConverter.ToInt32(array, 12);
                    int num3 = num2 / 8;
                    if (num == 1)
                    {
                        if (text != "RSA2")
                        {
                            string text2 = "The certificate could not be decoded: corrupt RSA key blob.";
                            throw new ServerException(280, text2);
                        }
                        // Each component is byte-reversed before becoming a BigInteger. For 2048
                        // bits, length is 128: public exponent at 16 (4 bytes), modulus at 20
                        // (256), prime1 at 276, prime2 at 404, exponent1 at 532, exponent2 at 660,
                        // coefficient at 788 (128 bytes each) and private exponent at 916 (256),
                        // ending at 1172.
                        int length = num3 / 2;
                        BigInteger publicExponent = new BigInteger(1, ReadReversed(array, 16, 4));
                        BigInteger modulus = new BigInteger(1, ReadReversed(array, 20, length * 2));
                        BigInteger prime1 = new BigInteger(1, ReadReversed(array, 20 + length * 2, length));
                        BigInteger prime2 = new BigInteger(1, ReadReversed(array, 20 + length * 3, length));
                        BigInteger exponent1 = new BigInteger(1, ReadReversed(array, 20 + length * 4, length));
                        BigInteger exponent2 = new BigInteger(1, ReadReversed(array, 20 + length * 5, length));
                        BigInteger coefficient = new BigInteger(1, ReadReversed(array, 20 + length * 6, length));
                        BigInteger privateExponent = new BigInteger(1, ReadReversed(array, 20 + length * 7, length * 2));
                        keyParams = new RsaCrtPrivateKey(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
                        algorithm = DsaAlgorithm.a("RSA");
                    }
                    else if (num == 2)
                    {
                        // A magic other than DSS2 throws 280 before any read. For 1024 bits (num3
                        // 128) the prime is at 16 (128 bytes), the subprime at 144 (20), the
                        // generator at 164 (128) and the private value at 292 (20).
                        if (text != "DSS2")
                        {
                            string text2 = "The certificate could not be decoded: corrupt DSA key blob.";
                            throw new ServerException(280, text2);
                        }
                        BigInteger prime = new BigInteger(1, ReadReversed(array, 16, num2 / 8));
                        BigInteger subprime = new BigInteger(1, ReadReversed(array, 16 + num3, 20));
                        BigInteger generator = new BigInteger(1, ReadReversed(array, 36 + num3, num3));
                        BigInteger privateValue = new BigInteger(1, ReadReversed(array, 36 + num3 * 2, 20));
                        keyParams = new DsaPrivateKeyParameters(privateValue, prime, subprime, generator);
                        algorithm = DsaAlgorithm.a("DSA");
                    }
                    // Key types other than 1 and 2 leave algorithm null, so the result stays null
                    // without an error.
                    if (algorithm != null)
                    {
                        result = algorithm.ae(keyParams);
                    }
                }
                finally
                {
                    if (keyHandle != IntPtr.Zero)
                    {
                        CertContextFactory.b4(keyHandle);
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Reverses the byte order of the range taken by ByteUtilities.k; for example bytes 01 02
        /// 03 come back as 03 02 01.
        /// </summary>
        private byte[] ReadReversed(byte[] pData, int offset, int count)
        {
            byte[] array = ByteUtilities.k(pData, offset, count);
            Array.Reverse(array);
            return array;
        }


        /// <exclude />
        public override bool HasPrivateKeyFor(string pAlias)
        {
            if (bbt >= 6)
            {
                return base.HasPrivateKeyFor(pAlias);
            }
            // No selection means no key. Otherwise property 6 of the selected certificate is
            // queried with a null buffer, and any reported size above 0 counts as a key being
            // present; pAlias is not consulted for native types.
            if (nativeCurrentCert == IntPtr.Zero)
            {
                return false;
            }
            int pcbProv = 0;
            CertContextFactory.a(nativeCurrentCert, 6, IntPtr.Zero, ref pcbProv);
            return pcbProv > 0;
        }


        /// <exclude />
        public override string GetKeyContainerName(string pArg)
        {
            if (bbt >= 6)
            {
                return base.GetKeyContainerName(pArg);
            }
            // Native types return GetFriendlyName of the selected certificate and ignore pArg.
            return CertificateUtilities.GetFriendlyName(nativeCurrentCert);
        }


        /// <exclude />
        internal void SetCertificateProperty(IntPtr pCert, int pDisposition)
        {
            try
            {
                // Adds pCert to storeHandle with pDisposition, and store errors become
                // ServerException 282; ImportPfxFile passes handles found in another store.
                CertificateUtilities.AddCertificateToStore(storeHandle, pCert, pDisposition);
            }
            catch (CertificateException e)
            {
                throw new ServerException(e, 282, e.Message);
            }
        }


        /// <exclude />
        internal void AddCertificateBytes(byte[] pCert, int pDisposition, ref IntPtr pHandle)
        {
            try
            {
                // Same as SetCertificateProperty for encoded bytes; the new context lands in
                // pHandle, which the callers pass to CertContextFactory.a in their finally blocks.
                CertificateUtilities.AddEncodedCertificateToStore(storeHandle, pCert, pDisposition, ref pHandle);
            }
            catch (CertificateException e)
            {
                throw new ServerException(e, 282, e.Message);
            }
        }


        /// <exclude />
        internal IntPtr FindNextCertificate(int pEncoding, int pFindType, IntPtr pPrevious)
        {
            // Without a native store this acts as a one-item walk over the selection: pPrevious
            // zero returns nativeCurrentCert, and pPrevious equal to it returns zero. For example,
            // with a selected certificate H the calls yield H and then zero; with no selection the
            // first call already yields zero.
            if (storeHandle == IntPtr.Zero)
            {
                return (pPrevious == nativeCurrentCert) ? IntPtr.Zero : nativeCurrentCert;
            }
            return CertContextFactory.a(storeHandle, pEncoding, 0, pFindType, IntPtr.Zero, pPrevious);
        }

        internal void DeleteCertificate(IntPtr pCert)
        {
            // Throws 287 whenever CertContextFactory.d reports failure.
            if (!CertContextFactory.d(pCert))
            {
                throw new ServerException(287, "Can't delete certificate.");
            }
        }


        /// <exclude />
        public override void RemoveCertificates(string pArg)
        {
            if (bbt >= 6)
            {
                base.RemoveCertificates(pArg);
                return;
            }
            // With no selection nothing is deleted and no error is raised; pArg is not used for
            // native types.
            if (nativeCurrentCert != IntPtr.Zero)
            {
                bool flag = CertContextFactory.d(nativeCurrentCert);
                if (!flag)
                {
                    string text = "Can't delete certificate.";
                    throw new ServerException(287, text);
                }
            }
            // Cleared after a successful delete, so later key calls see no selection.
            nativeCurrentCert = IntPtr.Zero;
        }


        /// <exclude />
        public override void ForEachCertificate(CertificateTool pVisitor)
        {
            if (bbt >= 6)
            {
                base.ForEachCertificate(pVisitor);
            }
            else
            {
                // Clears any earlier error before the walk starts.
                SetError(null);
                int num = 65537;
                IntPtr pStub = IntPtr.Zero;
                // Each pass feeds the previous handle back to FindNextCertificate until it returns
                // zero. Pending errors are checked before each lookup and again before the visitor
                // sees each entry, so an error recorded meanwhile stops the walk.
                for (IntPtr aCertContext = IntPtr.Zero; true; aCertContext = pStub)
                {
                    ThrowPendingErrors();
                    pStub = FindNextCertificate(num, 0, aCertContext);
                    if (pStub == IntPtr.Zero)
                    {
                        break;
                    }
                    ThrowPendingErrors();
                    string cn = CertificateUtilities.GetSubjectName(pStub);
                    string pDN = CertificateUtilities.GetIssuerName(pStub);
                    string iD = NameText.d(pStub);
                    int pcbProv = 0;
                    // Same private-key test as HasPrivateKeyFor: a property 6 size above 0 sets
                    // the last argument to true.
                    CertContextFactory.a(pStub, 6, IntPtr.Zero, ref pcbProv);
                    byte[] array = CredentialFactory.GetEncodedCertificate(pStub);
                    // The encoded certificate reaches the visitor after ByteUtilities.c with the
                    // label CERTIFICATE.
                    array = ByteUtilities.c(array, "CERTIFICATE");
                    pVisitor.WriteFlagRecord(array, cn, pDN, iD, pcbProv > 0);
                }
            }
        }


        /// <exclude />
        public override void ExportPfx(string pFilename, string pPassword)
        {
            // Works on any store type: the certificate from GetHandle is added with disposition 3
            // to a fresh store handle from CertContextFactory.a, and that store is exported with
            // pPassword; a failed add throws 282.
            IntPtr aKeyContext = CertContextFactory.a(2, 0, IntPtr.Zero, 0, (string)null);
            IntPtr intPtr = GetHandle();
            int num = 3;
            if (!CertContextFactory.a(aKeyContext, intPtr, num))
            {
                throw new ServerException(282, "Can't add certificate to store.");
            }
            RecordWriter writer = null;
            try
            {
                DataBlob blob = default(DataBlob);
                byte[] array = null;
                try
                {
                    // Export errors become 288; the size passed is twice NameText.g of the
                    // certificate.
                    array = CertChainApi.a(NameText.g(intPtr) * 2, aKeyContext, blob, pPassword, 4u);
                }
                catch (CertificateException e)
                {
                    throw new ServerException(e, 288, e.Message);
                }
                try
                {
                    // The file is opened only after a successful export, so an export failure
                    // never touches the file.
                    writer = new RecordWriter(pFilename, false);
                }
                catch (ServerException ex)
                {
                    // Open and write errors keep the inner error code but replace the message.
                    throw new ServerException(ex.ErrorCode(), "Can't open certificate file.");
                }
                try
                {
                    if (array != null)
                    {
                        writer.ee(array);
                    }
                }
                catch (ServerException ex2)
                {
                    throw new ServerException(ex2.ErrorCode(), "Can't write to certificate file.");
                }
            }
            finally
            {
                // The writer and the temporary store are released even when the export or the
                // write throws.
                if (writer != null)
                {
                    writer.er();
                }
                if (aKeyContext != IntPtr.Zero)
                {
                    CertContextFactory.a(aKeyContext, 0);
                }
            }
        }


        /// <exclude />
        public override void ImportPfxFile(string pFilename, string pPassword, string pDN, int pDisposition)
        {
            // A PFX store (type 2 or 3) can't be an import target; this throws 282 before any data
            // is read.
            if (2 == bbt || 3 == bbt)
            {
                string text = "Cannot import certificates into a PFX store.";
                throw new ServerException(282, text);
            }
            WindowsCertStore pfxStore = new WindowsCertStore();
            IntPtr intPtr = IntPtr.Zero;
            try
            {
                // pFilename is converted by ByteUtilities.f and used as type 2 store data, opened
                // with pPassword.
                pfxStore.OpenStore(2, ByteUtilities.f(pFilename), pPassword);
                // Cleared so that pfxStore.CloseStore skips DeleteCertificatesWithKeys on the
                // imported handle.
                pfxStore.ownsStoreHandle = false;
                // The certificate matching pDN is then added to this store with pDisposition.
                intPtr = pfxStore.FindHandle("", "", pDN, null);
                SetCertificateProperty(intPtr, pDisposition);
            }
            finally
            {
                // The found handle and the temporary store are released whether or not the add
                // succeeded.
                if (intPtr != IntPtr.Zero)
                {
                    CertContextFactory.a(intPtr);
                }
                pfxStore.CloseStore();
            }
        }


        /// <exclude />
        public override void ImportGeneratedCertificate(string pSubject, int pSerialNumber, int pDaysValid, Certificate pIssuer, CertificateInfo pIssuerInfo, ObjectList pExtensions, string pProviderName, int pKeyFlags)
        {
            // pIssuer, pIssuerInfo and pExtensions are not used; the certificate is signed with
            // its own new key.
            CreateSelfSignedCertificate(pSubject, pSerialNumber, pDaysValid, pProviderName, pKeyFlags, pSelfSigned: true);
        }


        /// <exclude />
        public override void AddGeneratedCertificate(string pSubject, int pSerialNumber, int pDaysValid, Certificate pIssuer, CertificateInfo pIssuerInfo, ObjectList pExtensions, string pProviderName, int pKeyFlags)
        {
            // The issuer's DN and password go into fensarex and bbu and the issuer itself into
            // remoteKs, which SignCertificate reads to find the signing certificate.
            fensarex = pIssuer.u();
            bbu = pIssuer.c();
            remoteKs = pIssuer;
            CreateSelfSignedCertificate(pSubject, pSerialNumber, pDaysValid, pProviderName, pKeyFlags, pSelfSigned: false);
        }


        /// <exclude />
        internal void CreateSelfSignedCertificate(string pSubject, int pSerialNumber, int pDaysValid, string pProviderName, int pKeyFlags, bool pSelfSigned)
        {
            IntPtr intPtr = IntPtr.Zero;
            SubjectEncoder subject = new SubjectEncoder();
            KeyContainer container = new KeyContainer();
            int flags = 1;
            dv aCertInfo = default(dv);
            try
            {
                // The current tick count gives each call its own container name unless two calls
                // land on the same tick.
                string containerName = "" + DateTime.Now.Ticks;
                uint contextFlags = 8u;
                // Store type 1 acquires the container with 32 instead of 8, and the same type test
                // picks 32 for the link step at the end.
                if (GetStoreType() == 1)
                {
                    contextFlags = 32u;
                }
                container.AcquireContext(pProviderName, containerName, contextFlags);
                // flags 1 is used for key generation, public key export, signing and linking, so
                // every step refers to the same key.
                container.GenerateKey(flags, (uint)pKeyFlags);
                try
                {
                    // Subject encoding errors, like the later export and signing errors, become
                    // ServerException 283.
                    subject.a(pSubject);
                }
                catch (CertificateException e)
                {
                    throw new ServerException(e, 283, e.Message);
                }
                aCertInfo = CreateCertInfo(subject.a(), pSerialNumber, pDaysValid);
                // The new key's public information is written into aCertInfo.h, with 3000 passed
                // as the size.
                int pcbSigningBlob = 3000;
                try
                {
                    CertChainApi.a(pcbSigningBlob, container.GetProviderHandle(), flags, ref aCertInfo.h);
                }
                catch (CertificateException e)
                {
                    throw new ServerException(e, 283, e.Message);
                }
                byte[] array = new byte[pcbSigningBlob];
                if (pSelfSigned)
                {
                    // For self-signing, aCertInfo.d takes the same subject, the new key signs, and
                    // the array is trimmed to the length the call reports.
                    aCertInfo.d = subject.a();
                    try
                    {
                        CertChainApi.a(container.GetProviderHandle(), flags, aCertInfo, aCertInfo.c, array, ref pcbSigningBlob);
                    }
                    catch (CertificateException e)
                    {
                        throw new ServerException(e, 283, e.Message);
                    }
                    Array.Resize(ref array, pcbSigningBlob);
                }
                else
                {
                    // Otherwise SignCertificate picks the issuer from fensarex and bbu and signs
                    // with its key.
                    array = SignCertificate(aCertInfo);
                }
                // The encoded certificate is added to storeHandle with disposition 3, and the
                // resulting context is then passed with containerName and pProviderName to
                // CertChainApi.a; errors there become 282.
                AddCertificateBytes(array, 3, ref intPtr);
                try
                {
                    CertChainApi.a(containerName, pProviderName, (uint)((bbt == 1) ? 32 : 0), flags, 1u, intPtr);
                }
                catch (CertificateException e)
                {
                    throw new ServerException(e, 282, e.Message);
                }
            }
            finally
            {
                // The added context and the serial-number memory from CreateCertInfo are released
                // even when a step above throws.
                if (intPtr != IntPtr.Zero)
                {
                    CertContextFactory.a(intPtr);
                }
                if (aCertInfo.b.b != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(aCertInfo.b.b);
                }
            }
        }


        /// <exclude />
        private dv CreateCertInfo(DataBlob pSubject, long pSerialNumber, int pDaysValid)
        {
            // Builds unsigned certificate data: version field 2, the subject, a serial number, the
            // signature algorithm set from a NUL-terminated OID string, and a validity window.
            dv result = default(dv);
            result.a = 2u;
            result.k = 0u;
            result.g = pSubject;
            // A zero serial is replaced by the tick count truncated to 32 bits. BitConverter then
            // writes all 8 bytes of the long; for example serial 5 becomes 05 00 00 00 00 00 00 00
            // on a little-endian machine.
            if (pSerialNumber == 0)
            {
                pSerialNumber = (int)DateTime.Now.Ticks;
            }
            byte[] bytes = BitConverter.GetBytes(pSerialNumber);
            // The serial bytes live in unmanaged memory that the caller must free;
            // CreateSelfSignedCertificate does so in its finally block.
            result.b.b = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, result.b.b, bytes.Length);
            result.b.a = bytes.Length;
            byte[] pszObjId = ByteUtilities.f("1.2.840.113549.1.1.5" + '\0');
            CertChainApi.a(pszObjId, ref result);
            UintPair fileTime = default(UintPair);
            SystemTimeStruct systemTime = default(SystemTimeStruct);
            // The start of validity is the current system time.
            Win32Native.GetSystemTimeChecked(ref systemTime);
            Win32Native.ConvertSystemTimeToFileTime(ref systemTime, ref fileTime);
            result.e = fileTime;
            // The end of validity reuses the same structure and changes only fields a, b and d to
            // the year, month and day of local now plus pDaysValid. For example pDaysValid 30
            // moves the date 30 days on while every other field keeps what the system clock
            // returned.
            DateTime dateTime = DateTime.Now.AddDays(pDaysValid);
            systemTime.a = (short)dateTime.Year;
            systemTime.b = (short)dateTime.Month;
            systemTime.d = (short)dateTime.Day;
            Win32Native.ConvertSystemTimeToFileTime(ref systemTime, ref fileTime);
            result.f = fileTime;
            return result;
        }


        /// <exclude />
        public override string CreateCertificateRequest(byte[] pCSRSPKI, long pSerialNumber, int pDaysValid)
        {
            // The request passes through ByteUtilities.b with the label NEW CERTIFICATE REQUEST
            // and is decoded into a 2048-byte buffer; failure throws NativeNetworkException.
            byte[] array = ByteUtilities.b(pCSRSPKI, "NEW CERTIFICATE REQUEST");
            int pcbSigningBlob = 2048;
            byte[] array2 = new byte[pcbSigningBlob];
            if (!CertContextFactory.a(65537, 4, array, array2.Length, 0, array2, ref pcbSigningBlob))
            {
                throw new NativeNetworkException();
            }
            RequestParams request = CertChainApi.a(array2);
            // request.b becomes the subject and request.c replaces aCertInfo.h before signing.
            dv aCertInfo = CreateCertInfo(request.b, pSerialNumber, pDaysValid);
            aCertInfo.h = request.c;
            // The issuer that SignCertificate picks signs it, and the result is returned as text
            // labelled CERTIFICATE.
            byte[] array3 = SignCertificate(aCertInfo);
            byte[] pBytes = ByteUtilities.c(array3, "CERTIFICATE");
            return ByteUtilities.f(pBytes);
        }


        /// <exclude />
        private byte[] SignCertificate(dv pCertInfo)
        {
            int pcbSigningBlob = 3000;
            byte[] array = new byte[pcbSigningBlob];
            // remoteKs, set by AddGeneratedCertificate, points the lookup at the issuer's own
            // store when that store is a WindowsCertStore; otherwise issuerStore is null and this
            // throws 144. With no remoteKs, this store is searched.
            WindowsCertStore issuerStore = ((remoteKs == null) ? this : (remoteKs.af() as WindowsCertStore));
            IntPtr intPtr = IntPtr.Zero;
            if (issuerStore != null)
            {
                // Searches by fensarex and bbu, so the DN from the latest CreateEntryCore or
                // AddGeneratedCertificate call decides the issuer.
                intPtr = issuerStore.FindHandle("", "", fensarex, bbu);
            }
            if (intPtr == IntPtr.Zero || CertChainApi.a(intPtr) == IntPtr.Zero)
            {
                throw new ServerException(144, "Can't find Issuer certificate.");
            }
            // dv is a value type, so setting d here changes only this copy and not the caller's.
            pCertInfo.d = CertChainApi.k(intPtr);
            IntPtr pKeyContext = IntPtr.Zero;
            int pupkType = 0;
            bool pfCallerFreeProv = false;
            // Failure to acquire the issuer's private key throws 286.
            if (!CertContextFactory.a(intPtr, 1, ref pKeyContext, ref pupkType, ref pfCallerFreeProv))
            {
                string text = "Cannot acquire Issuer private key.";
                throw new ServerException(286, text);
            }
            try
            {
                CertChainApi.a(pKeyContext, pupkType, pCertInfo, CertChainApi.l(intPtr), array, ref pcbSigningBlob);
            }
            catch (CertificateException e)
            {
                throw new ServerException(e, 283, e.Message);
            }
            // The output is trimmed to the reported length, so the returned array holds exactly
            // the signed certificate.
            byte[] array2 = new byte[pcbSigningBlob];
            Array.Copy(array, 0, array2, 0, pcbSigningBlob);
            return array2;
        }


        /// <exclude />
        public override void InstallPrivateKey(byte[] pSignedCert, string pAlias, string pArg, int pFlags)
        {
            IntPtr intPtr = IntPtr.Zero;
            int flags = 1;
            KeyContainer container = new KeyContainer();
            try
            {
                // pAlias sits where CreateSelfSignedCertificate passes its container name and pArg
                // where it passes the provider, both here and in the link step; pFlags is not
                // used.
                container.AcquireContext(pArg, pAlias);
                byte[] cert = ByteUtilities.b(pSignedCert, "CERTIFICATE");
                // The certificate from ByteUtilities.b with the label CERTIFICATE is added with
                // disposition 3 and then linked with store flag 0; link errors become 282.
                AddCertificateBytes(cert, 3, ref intPtr);
                try
                {
                    CertChainApi.a(pAlias, pArg, 0u, flags, 1u, intPtr);
                }
                catch (CertificateException e)
                {
                    throw new ServerException(e, 282, e.Message);
                }
            }
            finally
            {
                // The added context is released in every case.
                if (intPtr != IntPtr.Zero)
                {
                    CertContextFactory.a(intPtr);
                }
            }
        }


        /// <exclude />
        public override KeyBlob GetPublicKeyObject(string pDN, byte[] pPwd)
        {
            if (bbt >= 6)
            {
                return base.GetPublicKeyObject(pDN, pPwd);
            }
            // Native types ignore pDN and pPwd and return the selected certificate's public key,
            // or null with no selection.
            return GetPublicKey(nativeCurrentCert);
        }

        protected internal static IntPtr DecodeToHandle(string pEncodedCert)
        {
            // Base64Util.a turns the text into bytes, and CreateCertContext then applies
            // Base64Util.Decode to those bytes before creating the context.
            return CreateCertContext(Base64Util.a(pEncodedCert));
        }


        /// <exclude />
        protected internal static IntPtr CreateCertContext(byte[] pCertData)
        {
            // Null or empty data throws 280 before any decoding.
            if (pCertData == null || pCertData.Length == 0)
            {
                string text = "The certificate could not be decoded: certificate data is empty.";
                throw new ServerException(280, text);
            }
            pCertData = Base64Util.Decode(pCertData);
            // A zero handle throws 280 with the text from NativeMethods.GetLastErrorMessage.
            IntPtr intPtr = CertContextFactory.a(65537, pCertData, pCertData.Length);
            if (intPtr == IntPtr.Zero)
            {
                string text = "The certificate could not be decoded: " + NativeMethods.GetLastErrorMessage();
                throw new ServerException(280, text);
            }
            return intPtr;
        }


        /// <exclude />
        public override IntPtr GetHandle()
        {
            // Resolves a selection on demand for types 6 and up: scans bbr for the first entry
            // whose g value equals fensarex, builds a native context from its d value, then swaps
            // in the handle OpenHandle finds for that alias. Native types, or an existing
            // selection, return nativeCurrentCert unchanged, possibly zero.
            if (nativeCurrentCert == IntPtr.Zero && bbt >= 6)
            {
                fb pEntry = null;
                for (int i = 0; i < bbr.Count; i++)
                {
                    fb entry = (fb)bbr.ItemAt(i);
                    if (g(entry.b).Equals(fensarex))
                    {
                        pEntry = entry;
                        break;
                    }
                }
                if (pEntry != null)
                {
                    // The context is stored first because OpenHandle, with no store, either
                    // returns it as is or imports it with bbo's key.
                    nativeCurrentCert = CreateCertContext(d(pEntry.b));
                    ReplaceCertificateHandle(OpenHandle(g(pEntry.b)));
                }
            }
            return nativeCurrentCert;
        }

        /// <summary>
        /// A different handle swaps the selection: the old one goes to CertContextFactory.a, and
        /// the new one is replaced by what CertContextFactory.c returns for it. Passing the current
        /// handle does nothing, and passing zero leaves no selection.
        /// </summary>
        public override void ReplaceCertificateHandle(IntPtr pExternalNativeCert)
        {
            if (nativeCurrentCert != pExternalNativeCert)
            {
                if (nativeCurrentCert != IntPtr.Zero)
                {
                    CertContextFactory.a(nativeCurrentCert);
                }
                if (pExternalNativeCert != IntPtr.Zero)
                {
                    pExternalNativeCert = CertContextFactory.c(pExternalNativeCert);
                }
                nativeCurrentCert = pExternalNativeCert;
            }
        }


        /// <summary>
        /// Builds a key blob from bbo.akb in the layout GetPrivateKeyObject parses, imports it into
        /// a key container named from the blob, ties the selected certificate to that container,
        /// exports both as PFX with password "-" from a temporary store and imports that PFX back.
        /// storeHandle thus becomes an owned store holding certificate and key.
        /// </summary>
        private void ImportPemKeyIntoStore()
        {
            KeyContainer container = new KeyContainer();
            KeyContainer cleanupContainer = new KeyContainer();
            IntPtr handle = IntPtr.Zero;
            SubjectEncoder encoder = new SubjectEncoder();
            uint num = 0u;
            Version version = Environment.OSVersion.Version;
            // Windows version 5.0 adds 0x20 to the container flags.
            if (version.Major == 5 && version.Minor == 0)
            {
                num |= 0x20u;
            }
            // bbo.akb must be an RsaCrtPrivateKey, or the cast throws InvalidCastException.
            RsaCrtPrivateKey rsaKey = (RsaCrtPrivateKey)bbo.akb;
            // Rounds up to a multiple of 8; for example 2047 becomes 2048 and 2048 stays 2048.
            int num2 = (rsaKey.b0().k() + 7) / 8 * 8;
            ByteBuffer buffer = new ByteBuffer();
            // A fixed 8-byte header, then the RSA2 magic, the bit length and a 4-byte value from
            // rsaKey.bs().s(), matching offsets 8, 12 and 16 in GetPrivateKeyObject.
            buffer.Append(new byte[8]
            {
        7,
        2,
        0,
        0,
        0,
        0xA4,
        0,
        0
            });
            buffer.Append(ByteUtilities.f("RSA2"));
            buffer.Append(BitConverter.GetBytes(num2));
            buffer.Append(BitConverter.GetBytes(rsaKey.bs().s()));
            // Seven components follow, each reversed and cut to num2/8 or num2/16 bytes; for 2048
            // bits that is 256, five times 128, then 256, the layout the RSA2 reader walks.
            buffer.Append(ReverseInPlace(rsaKey.b0().q()), 0, num2 / 8);
            buffer.Append(ReverseInPlace(rsaKey.bt().q()), 0, num2 / 16);
            buffer.Append(ReverseInPlace(rsaKey.bu().q()), 0, num2 / 16);
            buffer.Append(ReverseInPlace(rsaKey.bv().q()), 0, num2 / 16);
            buffer.Append(ReverseInPlace(rsaKey.bw().q()), 0, num2 / 16);
            buffer.Append(ReverseInPlace(rsaKey.bx().q()), 0, num2 / 16);
            buffer.Append(ReverseInPlace(rsaKey.by().q()), 0, num2 / 8);
            byte[] array = buffer.ToArray();
            // Array GetHashCode depends on the array instance rather than its content, so the name
            // follows this particular buffer.
            string text = "pem_key_" + array.GetHashCode();
            try
            {
                try
                {
                    // If the first acquisition throws, num is set to 32, the same value as 0x20,
                    // and an error from the retry propagates.
                    container.AcquireContext(null, text, num);
                }
                catch
                {
                    num = 32u;
                    container.AcquireContext(null, text, num);
                }
                container.ImportKey(array, 1u);
                char[] containerChars = ByteUtilities.a(text);
                // Ties nativeCurrentCert to the new container by name; failure throws 282.
                if (!CertContextFactory.a(nativeCurrentCert, 1u, num, containerChars))
                {
                    throw new ServerException(282, "Can't set key provider info.");
                }
                handle = CertContextFactory.a(2, 0, IntPtr.Zero, 0, (string)null);
                encoder.a(12000);
                if (!CertContextFactory.a(handle, nativeCurrentCert, 3))
                {
                    throw new CryptoApiException(NativeMethods.GetLastErrorCode(), "Can't add certificate to store.");
                }
                DataBlob pfxBlob = encoder.a();
                if (!CertContextFactory.a(handle, pfxBlob, "-", 4u))
                {
                    throw new CryptoApiException(NativeMethods.GetLastErrorCode(), "Can't export certificate.");
                }
                try
                {
                    // storeHandle now holds the reimported PFX and is marked owned, so CloseStore
                    // will also run DeleteCertificatesWithKeys on it.
                    storeHandle = CertificateUtilities.ImportPfxBlob(pfxBlob, "-");
                }
                catch (CertificateException e)
                {
                    throw new ServerException(e, 271, e.Message);
                }
                ownsStoreHandle = true;
            }
            finally
            {
                // The temporary store is released, and the container name is acquired once more
                // with 0x10 added to the flags, whether or not the steps above succeeded.
                if (handle != IntPtr.Zero)
                {
                    CertContextFactory.a(handle, 0);
                }
                cleanupContainer.AcquireContext(null, text, (uint)(num | 0x10u));
            }
        }


        /// <summary>
        /// With no native store, a selected certificate plus an RsaKeyBase in bbo triggers
        /// ImportPemKeyIntoStore, so the lookup below runs against the rebuilt store; otherwise the
        /// selection itself is returned as is. Lookup errors become 274.
        /// </summary>
        public IntPtr OpenHandle(string pAlias)
        {
            if (storeHandle == IntPtr.Zero)
            {
                if (nativeCurrentCert != IntPtr.Zero && bbo != null && bbo is RsaKeyBase)
                {
                    ImportPemKeyIntoStore();
                }
                else
                {
                    return nativeCurrentCert;
                }
            }
            try
            {
                return CertificateUtilities.FindCertificate(storeHandle, pAlias, (byte[])null);
            }
            catch (CertificateException e)
            {
                throw new ServerException(e, 274, e.Message);
            }
        }


        /// <summary>
        /// Reverses pData itself and returns the same array, so the caller's buffer changes too.
        /// </summary>
        private static byte[] ReverseInPlace(byte[] pData)
        {
            Array.Reverse(pData, 0, pData.Length);
            return pData;
        }


        /// <summary>
        /// Release order is the selection first, then DeleteCertificatesWithKeys on an owned store
        /// while its handle is still open, then the store handle. All fields are reset afterwards,
        /// so a second call finds everything zero and does nothing.
        /// </summary>
        public override void CloseStore()
        {
            if (nativeCurrentCert != IntPtr.Zero)
            {
                CertContextFactory.a(nativeCurrentCert);
            }
            if (ownsStoreHandle)
            {
                CertificateUtilities.DeleteCertificatesWithKeys(storeHandle);
            }
            if (storeHandle != IntPtr.Zero)
            {
                CertContextFactory.a(storeHandle, 0);
            }
            storeHandle = IntPtr.Zero;
            ownsStoreHandle = false;
            nativeCurrentCert = IntPtr.Zero;
            keyContainerName = ConnectionBase.EmptyText;
        }
    }
}

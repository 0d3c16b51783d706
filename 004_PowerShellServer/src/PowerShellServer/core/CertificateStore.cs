/*
 * Wraps a Windows X509Store that is opened by name in the current-user or local-machine location.
 * It finds certificates by issuer and serial number, by subject, by a looser name test or by
 * encoded bytes, and turns the match into a CertificateInfo. It exports keys as PEM built from
 * ASN.1 structures and walks issuer names across every store to build a chain. It also imports
 * generated or PFX certificates and signs a certificate from a PEM request. OpenStore must run
 * before the lookups. The last FindCertificate leaves its subject, bytes and result in fields that
 * ExportPfx and CreateCertificateRequest read later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace PowerShellServer.core
{
    /// <summary>
    /// Holds one open store plus the state left by the most recent FindCertificate call, so one
    /// instance serves a single sequence of calls.
    /// </summary>
    internal class CertificateStore : ConnectionBase, IServerApi
    {
        /// <summary>
        /// Replaced on every FindCertificate call, with an empty instance when nothing matched.
        /// CreateCertificateRequest reads its subject, so if no lookup has run it is still null and
        /// that read throws.
        /// </summary>
        private CertificateInfo certificateInfo = null;
        /// <summary>
        /// Null until OpenStore and again after CloseStore. The import and export methods reopen
        /// and close it themselves, which leaves the field set.
        /// </summary>
        private X509Store store = null;
        /// <summary>
        /// Subject name passed to the last FindCertificate. ExportPfx uses it as its filter, where
        /// "*" selects every certificate, and CreateCertificateRequest uses it as the issuer name
        /// and as a lookup key.
        /// </summary>
        private string subject = ConnectionBase.EmptyText;
        /// <summary>
        /// Store password given to OpenStore. It protects the PFX built for generated certificates;
        /// when empty, the PFX is loaded with a null password.
        /// </summary>
        private string password = ConnectionBase.EmptyText;
        /// <summary>
        /// Copy of the bytes given to the last FindCertificate, passed again as the public-key
        /// bytes to compare in CreateCertificateRequest.
        /// </summary>
        private byte[] encodedCertificate = ConnectionBase.EmptyBytes;
        /// <summary>
        /// Subjects already placed in the chain during FindCertificateChain, so the issuer walk
        /// stops instead of looping on cross-issued certificates.
        /// </summary>
        private List<string> chainSubjects = new List<string>();
        /// <summary>
        /// Hands the base class a fresh lock-style object of its own, so no other instance shares
        /// it.
        /// </summary>
        protected internal CertificateStore()
            : base(new object())
        {
        }
        /// <summary>
        /// The store is closed only on an explicit dispose, not from a finalizer path; the base
        /// cleanup runs in both cases.
        /// </summary>
        public override void ReleaseResources(bool disposing)
        {
            if (disposing)
            {
                CloseStore();
            }
            base.ReleaseResources(disposing);
        }
        /// <summary>
        /// A storeType of 0 selects CurrentUser and any other value selects LocalMachine. The name
        /// arrives as bytes and is turned into text first. The store opens read-write, so an
        /// account without write rights to that location gets an exception here.
        /// </summary>
        public virtual void OpenStore(int storeType, byte[] storeName, string storePassword)
        {
            password = storePassword;
            store = new X509Store(ByteUtilities.ToText(storeName), storeType == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
        }
        /// <summary>
        /// Safe to call twice, because the null check skips a store that is already closed.
        /// </summary>
        public virtual void CloseStore()
        {
            if (store != null)
            {
                store.Close();
                store = null;
            }
        }
        /// <summary>
        /// Issuer and serial are passed empty, so only the subject tests and the encoded-bytes
        /// comparison can choose a certificate.
        /// </summary>
        public virtual CertificateInfo GetCertificateInfo(string subjectName, byte[] encoded)
        {
            return FindCertificate("", "", subjectName, encoded);
        }
        /// <summary>
        /// With both issuer and serialNumber non-empty, only the issuer-and-serial test is ever
        /// tried, so the null bytes never take part in that case.
        /// </summary>
        public virtual CertificateInfo GetCertificateInfoByIssuer(string issuer, string serialNumber)
        {
            return FindCertificate(issuer, serialNumber, "", null);
        }
        /// <summary>
        /// Scans every certificate without stopping early, so a later match replaces an earlier
        /// one. It then fills a new CertificateInfo from the winner. The fields subject,
        /// encodedCertificate and certificateInfo are overwritten even when nothing matches.
        /// </summary>
        public virtual CertificateInfo FindCertificate(string issuer, string serialNumber, string subjectName, byte[] encoded)
        {
            X509Certificate2 found = null;
            subject = subjectName;
            encodedCertificate = ByteUtilities.CopyBytes(encoded);
            // Precedence per candidate: the issuer-and-serial branch shuts out all others when
            // both are given. An exact subject match always replaces the current pick. The loose
            // name match only fills an empty pick. A byte match also replaces the pick. Example:
            // if certificate one matches loosely and certificate two matches the subject exactly,
            // certificate two is returned.
            foreach (X509Certificate2 candidate in store.Certificates)
            {
                if (issuer.Length > 0 && serialNumber.Length > 0)
                {
                    if (issuer.Equals(candidate.Issuer) && serialNumber.Equals(candidate.SerialNumber))
                    {
                        found = candidate;
                    }
                }
                else if (subjectName.Length > 0 && subjectName.Equals(candidate.Subject))
                {
                    found = candidate;
                }
                else if (found == null && subjectName.Length > 0 && Base64Util.MatchesName(subjectName, candidate.Subject))
                {
                    found = candidate;
                }
                else if (ByteUtilities.BytesEqual(Base64Util.Decode(encoded), candidate.Export(X509ContentType.Cert)))
                {
                    found = candidate;
                }
            }
            // A no-match result is an empty CertificateInfo rather than null, so callers must test
            // its contents.
            certificateInfo = new CertificateInfo();
            if (found == null)
            {
                return certificateInfo;
            }
            certificateInfo.SetEncoded(ByteUtilities.CopyBytes(found.RawData));
            certificateInfo.SetValidFrom(FormatNotBefore(found));
            certificateInfo.SetValidTo(FormatNotAfter(found));
            certificateInfo.SetExtensions(GetExtensions(found));
            // Issuer and subject are stored in reversed component order; see ReverseNameOrder.
            certificateInfo.SetIssuer(ReverseNameOrder(found.Issuer));
            certificateInfo.SetFriendlyName(GetDisplayName(found));
            certificateInfo.SetPublicKeyAlgorithm(GetKeyAlgorithmName(found));
            // The key size comes from the certificate's public key object, so it reports the
            // public key length in bits.
            certificateInfo.SetKeySize(found.PublicKey.Key.KeySize);
            certificateInfo.SetSerialNumber(found.SerialNumber);
            certificateInfo.SetSignatureAlgorithm(GetSignatureAlgorithmName(found));
            certificateInfo.SetSubject(ReverseNameOrder(found.Subject));
            // Both thumbprints are hashed over the raw DER bytes of the certificate.
            certificateInfo.SetMd5Thumbprint(Base64Util.ComputeHash("MD5", found.RawData));
            certificateInfo.SetSha1Thumbprint(Base64Util.ComputeHash("SHA1", found.RawData));
            certificateInfo.SetVersion(GetVersionString(found));
            return certificateInfo;
        }
        /// <summary>
        /// Splits on ", ", trims stray commas and prepends each part, which reverses the order.
        /// Example: "CN=a, O=b, C=c" becomes "CN=a", then "O=b, CN=a", then "C=c, O=b, CN=a". An
        /// empty input yields an empty string.
        /// </summary>
        private string ReverseNameOrder(string name)
        {
            string text = name;
            string[] parts = text.Split(new string[]
            {
                ", "
            }, StringSplitOptions.RemoveEmptyEntries);
            name = "";
            foreach (string part in parts)
            {
                name = ((name.Length <= 0) ? part.Trim(new char[1]
                {
                    ','
                }) : (part.Trim(new char[1]
                {
                    ','
                }) + ", ")) + name;
            }
            return name;
        }
        /// <summary>
        /// Removes every certificate whose friendly name or subject equals the name exactly, not
        /// only the first.
        /// </summary>
        public virtual void RemoveCertificates(string name)
        {
            foreach (X509Certificate2 certificate in store.Certificates)
            {
                if (name.Equals(certificate.FriendlyName) || name.Equals(certificate.Subject))
                {
                    store.Remove(certificate);
                }
            }
        }
        /// <summary>
        /// Both validity dates use the same day-abbreviated month-year time pattern through
        /// HttpDate.FormatDate.
        /// </summary>
        protected internal string FormatNotBefore(X509Certificate2 certificate)
        {
            return HttpDate.FormatDate(certificate.NotBefore, "dd-MMM-yyyy HH:mm:ss");
        }
        protected internal string FormatNotAfter(X509Certificate2 certificate)
        {
            return HttpDate.FormatDate(certificate.NotAfter, "dd-MMM-yyyy HH:mm:ss");
        }
        /// <summary>
        /// Keeps each extension as its dotted OID paired with the raw DER value, in certificate
        /// order, with no parsing.
        /// </summary>
        protected internal ObjectList GetExtensions(X509Certificate2 certificate)
        {
            ObjectList extensions = new ObjectList();
            foreach (X509Extension extension in certificate.Extensions)
            {
                extensions.Add(new NamedBuffer(extension.Oid.Value, extension.RawData));
            }
            return extensions;
        }
        /// <summary>
        /// Falls back to the subject when no friendly name is set, so the result is never blank for
        /// a certificate that has a subject.
        /// </summary>
        protected internal string GetDisplayName(X509Certificate2 certificate)
        {
            return (certificate.FriendlyName.Length > 0) ? certificate.FriendlyName : certificate.Subject;
        }
        /// <summary>
        /// Uses the last certificate whose friendly name or subject equals name. It returns an
        /// unencrypted PKCS#8 structure in PEM. Empty text is returned when nothing matches or when
        /// the key is neither RSA nor DSA.
        /// </summary>
        public string ExportPrivateKeyPem(string name, string keyPassword)
        {
            X509Certificate2 found = null;
            foreach (X509Certificate2 candidate in store.Certificates)
            {
                if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject))
                {
                    found = candidate;
                }
            }
            if (found != null)
            {
                if (found.PrivateKey is RSA)
                {
                    // Exporting with true needs the private parts, so a key that is not marked
                    // exportable raises a CryptographicException here.
                    RSAParameters rsaParameters = ((RSA)found.PrivateKey).ExportParameters(true);
                    RsaPrivateKeyStructure rsaKey = new RsaPrivateKeyStructure();
                    rsaKey.Version.Value = 0;
                    // Each .NET parameter is big-endian. It is read with sign 1 as a positive
                    // magnitude and re-encoded for the ASN.1 INTEGER content.
                    rsaKey.Modulus.Content = new BigInteger(1, rsaParameters.Modulus).ToByteArray();
                    rsaKey.PublicExponent.Content = new BigInteger(1, rsaParameters.Exponent).ToByteArray();
                    rsaKey.PrivateExponent.Content = new BigInteger(1, rsaParameters.D).ToByteArray();
                    rsaKey.Prime1.Content = new BigInteger(1, rsaParameters.P).ToByteArray();
                    rsaKey.Prime2.Content = new BigInteger(1, rsaParameters.Q).ToByteArray();
                    rsaKey.Exponent1.Content = new BigInteger(1, rsaParameters.DP).ToByteArray();
                    rsaKey.Exponent2.Content = new BigInteger(1, rsaParameters.DQ).ToByteArray();
                    rsaKey.Coefficient.Content = new BigInteger(1, rsaParameters.InverseQ).ToByteArray();
                    rsaKey.OtherPrimeInfos.Complete = false;
                    PrivateKeyInfo privateKeyInfo = new PrivateKeyInfo();
                    privateKeyInfo.Version.Value = 0;
                    // The PKCS#1 RSAPrivateKey bytes go inside the PKCS#8 wrapper under the
                    // rsaEncryption OID.
                    privateKeyInfo.PrivateKeyAlgorithm.OuterHeader.ObjectId = ObjectIdentifiers.RsaEncryptionOid;
                    privateKeyInfo.PrivateKey.Content = rsaKey.GetBytes();
                    privateKeyInfo.Attributes.Complete = false;
                    return ByteUtilities.ToText(ByteUtilities.ToPem(privateKeyInfo.GetBytes(), "RSA PRIVATE KEY"));
                }
                if (found.PrivateKey is DSA)
                {
                    // The cast assumes the CSP-based DSA class, so a DSA key of another
                    // implementation throws InvalidCastException here.
                    DSAParameters dsaParameters = ((DSACryptoServiceProvider)found.PrivateKey).ExportParameters(true);
                    DsaParameterSequence dsaParameterSequence = new DsaParameterSequence();
                    // P, Q and G go into the algorithm parameters, and the private value X becomes
                    // the wrapped key.
                    dsaParameterSequence.P.Content = new BigInteger(1, dsaParameters.P).ToByteArray();
                    dsaParameterSequence.Q.Content = new BigInteger(1, dsaParameters.Q).ToByteArray();
                    dsaParameterSequence.G.Content = new BigInteger(1, dsaParameters.G).ToByteArray();
                    Asn1RawInteger privateValue = new Asn1RawInteger();
                    privateValue.Content = new BigInteger(1, dsaParameters.X).ToByteArray();
                    PrivateKeyInfo privateKeyInfo = new PrivateKeyInfo();
                    privateKeyInfo.Version.Value = 0;
                    privateKeyInfo.PrivateKeyAlgorithm.OuterHeader.ObjectId = ObjectIdentifiers.DsaKeyOid;
                    privateKeyInfo.PrivateKeyAlgorithm.ContentNode.SetComplete(true);
                    privateKeyInfo.PrivateKeyAlgorithm.ContentNode = dsaParameterSequence;
                    privateKeyInfo.PrivateKey.Content = privateValue.GetBytes();
                    privateKeyInfo.Attributes.Complete = false;
                    return ByteUtilities.ToText(ByteUtilities.ToPem(privateKeyInfo.GetBytes(), "DSA PRIVATE KEY"));
                }
            }
            return ConnectionBase.EmptyText;
        }
        /// <summary>
        /// Same last-match-wins lookup as the other name-based methods; false when no certificate
        /// matches.
        /// </summary>
        public bool HasPrivateKeyFor(string name)
        {
            X509Certificate2 found = null;
            foreach (X509Certificate2 candidate in store.Certificates)
            {
                if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject))
                {
                    found = candidate;
                }
            }
            if (found != null)
            {
                return found.HasPrivateKey;
            }
            return false;
        }
        /// <summary>
        /// Returns the CSP container name of the private key when present, otherwise of the public
        /// key. The cast needs a CSP-backed key. Empty text is returned when nothing matches.
        /// </summary>
        public string GetKeyContainerName(string name)
        {
            X509Certificate2 found = null;
            foreach (X509Certificate2 candidate in store.Certificates)
            {
                if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject))
                {
                    found = candidate;
                }
            }
            if (found != null)
            {
                return ((ICspAsymmetricAlgorithm)(found.HasPrivateKey ? found.PrivateKey : found.PublicKey.Key)).CspKeyContainerInfo.KeyContainerName;
            }
            return ConnectionBase.EmptyText;
        }
        /// <summary>
        /// Lookup order matches FindCertificate without the issuer test: an exact subject wins, a
        /// loose name only fills an empty pick, and equal public-key bytes replace the pick. It
        /// outputs a SubjectPublicKeyInfo PEM for RSA or DSA, otherwise empty text.
        /// </summary>
        public string ExportPublicKeyPem(string subjectName, byte[] publicKey)
        {
            X509Certificate2 found = null;
            foreach (X509Certificate2 candidate in store.Certificates)
            {
                if (subjectName.Equals(candidate.Subject))
                {
                    found = candidate;
                }
                else if (found == null && Base64Util.MatchesName(subjectName, candidate.Subject))
                {
                    found = candidate;
                }
                else if (ByteUtilities.BytesEqual(publicKey, candidate.PublicKey.EncodedKeyValue.RawData))
                {
                    found = candidate;
                }
            }
            if (found != null)
            {
                // The public key OID decides the layout; any algorithm other than these two falls
                // through to empty text.
                if (found.PublicKey.Oid.Value.Equals(ObjectIdentifiers.RsaEncryptionOid))
                {
                    byte[] keyBytes = found.GetPublicKey();
                    // The extra leading zero byte is the BIT STRING unused-bits count. Example: a
                    // 270-byte key becomes 271 bytes of content starting with 0.
                    byte[] bitString = new byte[keyBytes.Length + 1];
                    Array.Copy(keyBytes, 0, bitString, 1, keyBytes.Length);
                    SubjectPublicKeyInfo publicKeyInfo = new SubjectPublicKeyInfo();
                    publicKeyInfo.AlgorithmIdentifier.OuterHeader.ObjectId = ObjectIdentifiers.RsaEncryptionOid;
                    publicKeyInfo.PublicKeyBits.Content = bitString;
                    return ByteUtilities.ToText(ByteUtilities.ToPem(publicKeyInfo.GetBytes(), "RSA PUBLIC KEY"));
                }
                if (found.PublicKey.Oid.Value.Equals(ObjectIdentifiers.DsaKeyOid))
                {
                    Asn1Element parameters = new Asn1Element();
                    // Tag 48 is 0x30, the ASN.1 SEQUENCE, which is how the DSA P, Q and G
                    // parameters are encoded in the certificate.
                    parameters.SetTag(48);
                    parameters.Decode(found.PublicKey.EncodedParameters.RawData);
                    byte[] keyBytes = found.GetPublicKey();
                    byte[] bitString = new byte[keyBytes.Length + 1];
                    Array.Copy(keyBytes, 0, bitString, 1, keyBytes.Length);
                    SubjectPublicKeyInfo publicKeyInfo = new SubjectPublicKeyInfo();
                    publicKeyInfo.AlgorithmIdentifier.OuterHeader.ObjectId = ObjectIdentifiers.DsaKeyOid;
                    publicKeyInfo.AlgorithmIdentifier.ContentNode.Complete = true;
                    publicKeyInfo.AlgorithmIdentifier.ContentNode.ExpectedTag = 48;
                    publicKeyInfo.AlgorithmIdentifier.ContentNode = parameters;
                    publicKeyInfo.PublicKeyBits.Content = bitString;
                    return ByteUtilities.ToText(ByteUtilities.ToPem(publicKeyInfo.GetBytes(), "DSA PUBLIC KEY"));
                }
            }
            return ConnectionBase.EmptyText;
        }
        /// <summary>
        /// GetKeyAlgorithm yields the dotted OID; only RSA and DSA get names, and any other key
        /// type gives empty text.
        /// </summary>
        protected internal string GetKeyAlgorithmName(X509Certificate2 certificate)
        {
            string keyAlgorithm = certificate.GetKeyAlgorithm();
            if (keyAlgorithm.Equals(ObjectIdentifiers.RsaEncryptionOid))
            {
                return Certificate.RsaAlgorithmName;
            }
            if (keyAlgorithm.Equals(ObjectIdentifiers.DsaKeyOid))
            {
                return Certificate.DsaAlgorithmName;
            }
            return "";
        }
        /// <summary>
        /// Three known OIDs map to fixed labels, and any other signature algorithm is returned as
        /// its dotted OID.
        /// </summary>
        protected internal string GetSignatureAlgorithmName(X509Certificate2 certificate)
        {
            if (certificate.SignatureAlgorithm.Value.Equals(ObjectIdentifiers.OiwSha1WithRsaOid))
            {
                return "sha1RSA";
            }
            if (certificate.SignatureAlgorithm.Value.Equals(ObjectIdentifiers.Sha1WithRsaOid))
            {
                return "RSA_SHA1RSA";
            }
            if (certificate.SignatureAlgorithm.Value.Equals(ObjectIdentifiers.DsaSignatureOid))
            {
                return "DATA_STRUCTURE";
            }
            return certificate.SignatureAlgorithm.Value;
        }
        /// <summary>
        /// X.509 versions 1 to 3 become "V1" to "V3"; any other value gives empty text.
        /// </summary>
        protected internal string GetVersionString(X509Certificate2 certificate)
        {
            switch (certificate.Version)
            {
                case 1:
                    return "V1";
                case 2:
                    return "V2";
                case 3:
                    return "V3";
                default:
                    return "";
            }
        }
        /// <summary>
        /// For each certificate, wraps the DER in PEM and reparses it into a Certificate to read
        /// subject, issuer and serial number. It then passes these with the private-key flag to
        /// tool.WriteFlagRecord, one record per certificate.
        /// </summary>
        public virtual void ForEachCertificate(CertificateTool tool)
        {
            for (int i = 0; i < store.Certificates.Count; i++)
            {
                byte[] pem = ByteUtilities.ToPem(store.Certificates[i].RawData, "CERTIFICATE");
                Certificate certificate = new Certificate(pem);
                tool.WriteFlagRecord(pem, certificate.GetSubject(), certificate.GetIssuer(), certificate.GetSerialNumber(), store.Certificates[i].HasPrivateKey);
            }
        }
        /// <summary>
        /// Builds key parameter objects from the exported private values of the last certificate
        /// matched by name. Those objects go to the algorithm object that DsaAlgorithm.a returns,
        /// and the result of its ae call is returned. Null is returned when nothing matches or the
        /// key is neither RSA nor DSA.
        /// </summary>
        public PrivateKeyBlob GetPrivateKeyObject(string name, string keyPassword)
        {
            X509Certificate2 found = null;
            foreach (X509Certificate2 candidate in store.Certificates)
            {
                if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject))
                {
                    found = candidate;
                }
            }
            if (found != null)
            {
                if (found.PrivateKey is RSA)
                {
                    RSAParameters rsaParameters = ((RSA)found.PrivateKey).ExportParameters(true);
                    // Arguments go in this order: modulus, public exponent, private exponent, P,
                    // Q, DP, DQ, InverseQ; each is read as a positive big-endian magnitude.
                    KeyParameters keyParameters = new RsaCrtPrivateKey(new BigInteger(1, rsaParameters.Modulus), new BigInteger(1, rsaParameters.Exponent), new BigInteger(1, rsaParameters.D), new BigInteger(1, rsaParameters.P), new BigInteger(1, rsaParameters.Q), new BigInteger(1, rsaParameters.DP), new BigInteger(1, rsaParameters.DQ), new BigInteger(1, rsaParameters.InverseQ));
                    DsaAlgorithm algorithm = DsaAlgorithm.a("RSA");
                    return algorithm.ae(keyParameters);
                }
                if (found.PrivateKey is DSA)
                {
                    DSAParameters dsaParameters = ((DSA)found.PrivateKey).ExportParameters(true);
                    KeyParameters keyParameters = new DsaPrivateKeyParameters(new BigInteger(1, dsaParameters.X), new BigInteger(1, dsaParameters.P), new BigInteger(1, dsaParameters.Q), new BigInteger(1, dsaParameters.G));
                    DsaAlgorithm algorithm = DsaAlgorithm.a("DSA");
                    return algorithm.ae(keyParameters);
                }
            }
            return null;
        }
        /// <summary>
        /// Same three-way lookup as ExportPublicKeyPem, but only public parameters are exported. It
        /// handles only CSP-backed RSA or DSA keys and returns null otherwise.
        /// </summary>
        public KeyBlob GetPublicKeyObject(string subjectName, byte[] publicKey)
        {
            X509Certificate2 found = null;
            foreach (X509Certificate2 candidate in store.Certificates)
            {
                if (subjectName.Equals(candidate.Subject))
                {
                    found = candidate;
                }
                else if (found == null && Base64Util.MatchesName(subjectName, candidate.Subject))
                {
                    found = candidate;
                }
                else if (ByteUtilities.BytesEqual(publicKey, candidate.PublicKey.EncodedKeyValue.RawData))
                {
                    found = candidate;
                }
            }
            if (found != null)
            {
                if (found.PublicKey.Key is RSACryptoServiceProvider)
                {
                    RSAParameters rsaParameters = ((RSACryptoServiceProvider)found.PublicKey.Key).ExportParameters(false);
                    BigInteger modulus = new BigInteger(1, rsaParameters.Modulus);
                    BigInteger exponent = new BigInteger(1, rsaParameters.Exponent);
                    KeyParameters keyParameters = new RsaPublicKeyParameters(modulus, exponent);
                    DsaAlgorithm algorithm = DsaAlgorithm.a("RSA");
                    return algorithm.ad(keyParameters);
                }
                if (found.PublicKey.Key is DSACryptoServiceProvider)
                {
                    DSAParameters dsaParameters = ((DSACryptoServiceProvider)found.PublicKey.Key).ExportParameters(false);
                    BigInteger y = new BigInteger(1, dsaParameters.Y);
                    BigInteger p = new BigInteger(1, dsaParameters.P);
                    BigInteger q = new BigInteger(1, dsaParameters.Q);
                    BigInteger g = new BigInteger(1, dsaParameters.G);
                    KeyParameters keyParameters = new DsaPublicKeyParameters(y, p, q, g);
                    DsaAlgorithm algorithm = DsaAlgorithm.a("DSA");
                    return algorithm.ad(keyParameters);
                }
            }
            return null;
        }
        /// <summary>
        /// Both handle methods always throw ServerException with ErrorCode702, so callers must not
        /// rely on a native handle from this class.
        /// </summary>
        public IntPtr GetHandle()
        {
            throw new ServerException(ConnectionBase.ErrorCode702, "Functionality not available");
        }
        public void SetHandle(IntPtr handle)
        {
            throw new ServerException(ConnectionBase.ErrorCode702, "Functionality not available");
        }
        /// <summary>
        /// Always -1; this store has no key spec to report.
        /// </summary>
        public int GetKeySpec()
        {
            return -1;
        }
        /// <summary>
        /// The result starts with the certificate matched by name, last match winning. Its issuers
        /// follow one by one toward the root. The result is an empty array when nothing matches.
        /// chainSubjects is reset here so earlier walks do not cut this one short.
        /// </summary>
        public Certificate[] FindCertificateChain(string name)
        {
            ObjectList chain = new ObjectList();
            X509Certificate2 found = null;
            foreach (X509Certificate2 candidate in store.Certificates)
            {
                if (name.Equals(candidate.FriendlyName) || name.Equals(candidate.Subject))
                {
                    found = candidate;
                }
            }
            if (found != null)
            {
                byte[] pem = ByteUtilities.ToPem(found.RawData, "CERTIFICATE");
                chain.Add(new Certificate(pem));
                chainSubjects.Clear();
                chainSubjects.Add(found.Subject);
                AddIssuerChain(found.Subject, found.Issuer, chain);
            }
            return (Certificate[])chain.ToArray(typeof(Certificate));
        }
        /// <summary>
        /// Stops at a self-signed certificate or at an issuer already seen; for example, if A is
        /// issued by B and B by A, the walk adds B and then stops. It searches every current-user
        /// store, then every local-machine store, and follows the first certificate whose subject
        /// equals the issuer. If none is found, the chain simply ends.
        /// </summary>
        private void AddIssuerChain(string subjectName, string issuer, ObjectList chain)
        {
            if (subjectName.Equals(issuer) || chainSubjects.Contains(issuer))
            {
                return;
            }
            // The issuer is recorded before searching, so any later certificate naming it as
            // issuer ends the walk.
            chainSubjects.Add(issuer);
            CertificateTool tool = new CertificateTool(null, new object());
            string[] userStores = ByteUtilities.Split(tool.ListCurrentUserStores(), "\r\n", true, false);
            for (int i = 0; i < userStores.Length; i++)
            {
                X509Store x509Store = new X509Store(userStores[i], StoreLocation.CurrentUser);
                x509Store.Open(OpenFlags.ReadOnly);
                X509Certificate2Enumerator enumerator = x509Store.Certificates.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Certificate2 current = enumerator.Current;
                    if (issuer.Equals(current.Subject))
                    {
                        byte[] pem = ByteUtilities.ToPem(current.RawData, "CERTIFICATE");
                        // The store is closed before recursing, so each level holds no store open
                        // while the next level opens its own.
                        x509Store.Close();
                        chain.Add(new Certificate(pem));
                        AddIssuerChain(current.Subject, current.Issuer, chain);
                        return;
                    }
                }
                x509Store.Close();
            }
            string[] machineStores = ByteUtilities.Split(tool.ListLocalMachineStores(), "\r\n", true, false);
            for (int i = 0; i < machineStores.Length; i++)
            {
                X509Store x509Store = new X509Store(machineStores[i], StoreLocation.LocalMachine);
                x509Store.Open(OpenFlags.ReadOnly);
                X509Certificate2Enumerator enumerator = x509Store.Certificates.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Certificate2 current = enumerator.Current;
                    if (issuer.Equals(current.Subject))
                    {
                        byte[] pem = ByteUtilities.ToPem(current.RawData, "CERTIFICATE");
                        x509Store.Close();
                        chain.Add(new Certificate(pem));
                        AddIssuerChain(current.Subject, current.Issuer, chain);
                        return;
                    }
                }
                x509Store.Close();
            }
        }
        /// <summary>
        /// Creates a PFX through Base64Util.CreatePfx, protected by the store password. It loads
        /// the PFX with an exportable, persisted key so the private key survives in the key store
        /// and can be exported later. It then adds the certificate and closes the store.
        /// </summary>
        public void ImportGeneratedCertificate(string subjectName, int keyType, int keySize, Certificate issuerCertificate, CertificateInfo issuerInfo, ObjectList extensions, string providerName, int validityDays)
        {
            byte[] pfx = Base64Util.CreatePfx(subjectName, keyType, password, keySize, issuerCertificate, issuerInfo, extensions, validityDays);
            X509Certificate2 certificate = null;
            certificate = ((password.Length > 0) ? new X509Certificate2(pfx, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet) : new X509Certificate2(pfx, (string)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }
        /// <summary>
        /// The filter is the subject from the last FindCertificate, not a parameter. Every match is
        /// written to the same file, so with several matches the file holds only the last one. An
        /// empty password means the PFX is exported without one.
        /// </summary>
        public void ExportPfx(string fileName, string pfxPassword)
        {
            store.Open(OpenFlags.ReadWrite);
            foreach (X509Certificate2 certificate in store.Certificates)
            {
                if (subject.Equals("*") || Base64Util.MatchesName(subject, certificate.Subject))
                {
                    File.WriteAllBytes(fileName, certificate.Export(X509ContentType.Pfx, (pfxPassword.Length == 0) ? null : pfxPassword));
                }
            }
            store.Close();
        }
        /// <summary>
        /// Reads the whole file, loads it with an exportable, persisted key and adds it. An empty
        /// password is passed as null.
        /// </summary>
        public void ImportPfxFile(string fileName, string pfxPassword, string subjectName, int flags)
        {
            store.Open(OpenFlags.ReadWrite);
            X509Certificate2 certificate = new X509Certificate2(File.ReadAllBytes(fileName), (pfxPassword.Length == 0) ? null : pfxPassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            store.Add(certificate);
            store.Close();
        }
        /// <summary>
        /// Follows the same steps as ImportGeneratedCertificate: build the PFX with the store
        /// password, load it with a persisted exportable key, and add it to the store.
        /// </summary>
        public void AddGeneratedCertificate(string subjectName, int keyType, int keySize, Certificate issuerCertificate, CertificateInfo issuerInfo, ObjectList extensions, string providerName, int validityDays)
        {
            byte[] pfx = Base64Util.CreatePfx(subjectName, keyType, password, keySize, issuerCertificate, issuerInfo, extensions, validityDays);
            X509Certificate2 certificate = null;
            certificate = ((password.Length > 0) ? new X509Certificate2(pfx, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet) : new X509Certificate2(pfx, (string)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }
        /// <summary>
        /// Reads a PEM request labelled "NEW CERTIFICATE REQUEST" and issues a certificate from it.
        /// The issuer is the remembered subject, and the request supplies the subject and public
        /// key. The body is signed with SHA-256 RSA using keys from the last FindCertificate. The
        /// result is the certificate as PEM, or null when neither key could be obtained.
        /// </summary>
        public string CreateCertificateRequest(byte[] requestPem, long serialNumber, int validityDays)
        {
            byte[] requestBytes = ByteUtilities.FromPem(requestPem, "NEW CERTIFICATE REQUEST");
            CertificationRequest request = new CertificationRequest();
            request.Decode(requestBytes);
            Asn1Integer version = new Asn1Integer();
            // A version value of 2 encodes an X.509 v3 certificate.
            version.Value = 2;
            SignedCertificateSequence signedCertificate = new SignedCertificateSequence();
            signedCertificate.TbsCertificate.ExplicitVersion.WrappedValue = version;
            // The long becomes bytes and then a positive integer, so the serial never encodes as
            // negative.
            signedCertificate.TbsCertificate.SerialNumberNode.Content = new BigInteger(1, ByteUtilities.LongToBytes(serialNumber)).ToByteArray();
            signedCertificate.TbsCertificate.SignatureAlgorithm.OuterHeader.ObjectId = ObjectIdentifiers.Sha256WithRsaOid;
            signedCertificate.TbsCertificate.IssuerName.WrappedRdnSequence = Base64Util.EncodeDistinguishedName(subject);
            // The two time stamps are the current UTC time and that time plus validityDays.
            signedCertificate.TbsCertificate.SignatureValue.RValue.TimeStamp = Base64Util.EncodeUtcTime(DateTime.UtcNow);
            signedCertificate.TbsCertificate.SignatureValue.SValue.TimeStamp = Base64Util.EncodeUtcTime(DateTime.UtcNow.AddDays(validityDays));
            signedCertificate.TbsCertificate.SubjectName = request.RequestInfo.Subject;
            signedCertificate.TbsCertificate.SubjectPublicKeyInfoField.AlgorithmIdentifier.OuterHeader.ObjectId = ObjectIdentifiers.RsaEncryptionOid;
            signedCertificate.TbsCertificate.SubjectPublicKeyInfoField.PublicKeyBits = request.RequestInfo.SubjectPublicKeyInfo.PublicKeyBits;
            signedCertificate.SignatureAlgorithmField.OuterHeader.ObjectId = ObjectIdentifiers.Sha256WithRsaOid;
            IRemoteSession privateKey = (IRemoteSession)GetPrivateKeyObject(certificateInfo.GetSubject(), password);
            IOutputSession publicKey = (IOutputSession)GetPublicKeyObject(subject, encodedCertificate);
            // Null is returned only when both key objects are missing; if just one is missing, the
            // code below uses the other path.
            if (privateKey == null && publicKey == null)
            {
                return null;
            }
            RSAParameters rsaParameters = default(RSAParameters);
            // Public values are filled only when the same lookup can export a PEM public key.
            if (ExportPublicKeyPem(subject, encodedCertificate).Length > 0)
            {
                rsaParameters.Modulus = ToBytes(publicKey.b0());
                rsaParameters.Exponent = ToBytes(publicKey.GetOutputSession());
            }
            // When the found certificate has a private key, the fields filled above are replaced
            // and D is added from the private key object. For an RsaCrtPrivateKey, the CRT fields
            // are also filled.
            if (HasPrivateKeyFor(certificateInfo.GetSubject()))
            {
                rsaParameters.Modulus = ToBytes(privateKey.b0());
                rsaParameters.D = ToBytes(privateKey.GetRemoteSession());
                if (privateKey is RsaCrtPrivateKey)
                {
                    RsaCrtPrivateKey crtKey = (RsaCrtPrivateKey)privateKey;
                    rsaParameters.Exponent = ToBytes(crtKey.bs());
                    rsaParameters.P = ToBytes(crtKey.bt());
                    rsaParameters.Q = ToBytes(crtKey.bu());
                    rsaParameters.DP = ToBytes(crtKey.bv());
                    rsaParameters.DQ = ToBytes(crtKey.bw());
                    rsaParameters.InverseQ = ToBytes(crtKey.bx());
                }
            }
            RsaSigner signer = new RsaSigner();
            signer.ImportParameters(rsaParameters);
            byte[] signature = signer.SignData(signedCertificate.TbsCertificate.GetBytes(), new SHA256Managed());
            // The signature goes into a BIT STRING. When its first byte is non-zero, a zero
            // unused-bits byte is prepended; a signature that is empty or already starts with zero
            // is stored as it is.
            if (signature != null && signature.Length > 0 && signature[0] != 0)
            {
                byte[] bitString = new byte[signature.Length + 1];
                ArrayCopier.Copy(signature, 0, bitString, 1, signature.Length);
                signedCertificate.SignatureValueBits.Content = bitString;
            }
            else
            {
                signedCertificate.SignatureValueBits.Content = signature;
            }
            return ByteUtilities.ToText(ByteUtilities.ToPem(signedCertificate.GetBytes(), "CERTIFICATE"));
        }
        /// <summary>
        /// Fails with code 221 when the named container in the given provider cannot be accessed.
        /// Otherwise it opens the RSA key in that container with keyNumber, attaches it to the
        /// certificate decoded from PEM, and adds the pair to the store.
        /// </summary>
        public void InstallPrivateKey(byte[] certificatePem, string containerName, string providerName, int keyNumber)
        {
            CspKeyContainerInfo cspKeyContainerInfo = new CspKeyContainerInfo(new CspParameters(1, providerName, containerName));
            if (!cspKeyContainerInfo.Accessible)
            {
                string message = "Could not find key: a key with that name does not exist.";
                throw new ServerException(221, message);
            }
            CspParameters cspParameters = new CspParameters(1, providerName, containerName);
            cspParameters.KeyNumber = keyNumber;
            RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(cspParameters);
            byte[] certificateBytes = ByteUtilities.FromPem(certificatePem, "CERTIFICATE");
            X509Certificate2 certificate = new X509Certificate2(certificateBytes);
            certificate.PrivateKey = rsaCryptoServiceProvider;
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }
        /// <summary>
        /// Passes null through, so a missing component leaves that RSAParameters field unset
        /// instead of throwing.
        /// </summary>
        private static byte[] ToBytes(BigInteger value)
        {
            if (value == null)
            {
                return null;
            }
            return value.ToByteArray();
        }
    }
    /// <summary>
    /// Plain holder for certificate creation options. The three-argument constructor leaves keySize
    /// at 0 and password null, while the parameterless one sets empty strings.
    /// </summary>
    internal class CertificateOptions : ICloneable
    {
        private string friendlyName;
        private string subjectName;
        private int keyType;
        private int keySize;
        private string password;
        /// <summary>
        /// No member of this class reads or writes it beyond its zero default; code elsewhere in
        /// the assembly can reach it because it is internal.
        /// </summary>
        internal long ticks = 0L;
        public CertificateOptions(string friendlyName, string subjectName, int keyType)
        {
            this.friendlyName = friendlyName;
            this.subjectName = subjectName;
            this.keyType = keyType;
        }
        public CertificateOptions()
        {
            friendlyName = "";
            subjectName = "";
            keyType = 0;
            keySize = 0;
            password = "";
        }
        public string GetFriendlyName()
        {
            return friendlyName;
        }
        public string GetSubjectName()
        {
            return subjectName;
        }
        public int GetKeyType()
        {
            return keyType;
        }
        public int GetKeySize()
        {
            return keySize;
        }
        public string GetPassword()
        {
            return password;
        }
        public void SetFriendlyName(string value)
        {
            friendlyName = value;
        }
        public void SetSubjectName(string value)
        {
            subjectName = value;
        }
        public void SetKeyType(int value)
        {
            keyType = value;
        }
        public void SetKeySize(int value)
        {
            keySize = value;
        }
        public void SetPassword(string value)
        {
            password = value;
        }
        /// <summary>
        /// MemberwiseClone copies every field, including ticks; all fields are strings or numbers,
        /// so the copy can change without affecting the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
    /// <summary>
    /// Static pass-throughs that hand text and an encoding name straight to ByteUtilities in either
    /// direction.
    /// </summary>
    internal class TextBytesConverter
    {
        public static byte[] EncodeText(string text, string encoding)
        {
            return ByteUtilities.EncodeText(text, encoding);
        }
        public static string DecodeText(byte[] data, string encoding)
        {
            return ByteUtilities.DecodeText(data, encoding);
        }
    }
}

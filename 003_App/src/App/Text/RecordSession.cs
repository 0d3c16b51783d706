/*
 * Loads a keyed record container, either from bytes given directly or from a file whose path is
 * given as bytes, and indexes the entries it holds. ParseContainer walks the outer structure,
 * decrypting protected sections through DecryptContent, and hands each section to ReadBags, which
 * fills the inherited entries list and the private keyEntries list. Lookups (FindKey, FindPath,
 * Locate) search those lists. ReadText, GetCount, Find and DecryptKey decrypt a stored key on
 * demand and set keyAlgorithm as they go. Submit builds new output and either writes it to the
 * stored path or keeps it in memory, depending on the mode given to Initialize.
 */
using System;
using System.Security.Cryptography;

namespace App.Text
{
    internal sealed class RecordSession : RecordStore
    {
        /// <summary>
        /// Algorithm identifier of the key decrypted most recently, set by DecryptKey, GetCount and
        /// Find; ReadText reads it right after calling DecryptKey, so that call must come first.
        /// </summary>
        private string keyAlgorithm = ComponentBase.NullMarker;
        /// <summary>
        /// Key entries in the order ReadBags met them; FindKey returns the first one whose label
        /// matches, so a duplicate label later in the container is never reached.
        /// </summary>
        private ObjectList keyEntries = new ObjectList();
        protected internal RecordSession()
        {
        }
        /// <summary>
        /// The whole data array is cached before parsing, so Submit can use it later: in mode 2 it
        /// holds the path text and Submit writes there, and in any other mode Submit replaces it
        /// with new output.
        /// </summary>
        public override void Initialize(int mode, byte[] data, string host)
        {
            address = host;
            cachedBytes = BinaryCodec.CopyBytes(data);
            status = mode;
            // In any mode except 2 the data is the container itself; an empty array leaves both
            // entry lists empty instead of failing in the decoder.
            if (mode != 2)
            {
                if (data.Length != 0)
                {
                    this.ParseContainer(data);
                }
                return;
            }
            // In mode 2 the data is read as text naming a file, and the container is loaded from
            // that file.
            CryptBlockReader file = new CryptBlockReader(BinaryCodec.ToText(data));
            // If file.Xa() returns false, Initialize returns with no entries loaded and raises no
            // error.
            if (!file.Xa())
            {
                return;
            }
            ByteBuffer buffer = new ByteBuffer();
            // The file is read in 64 KiB chunks appended to a growing buffer, so its total size
            // need not be known in advance; the loop stops when JY returns zero or less.
            byte[] chunk = new byte[65536];
            int read = 0;
            try
            {
                FileReadStream stream = new FileReadStream(file);
                while ((read = stream.JY(chunk)) > 0)
                {
                    buffer.AppendRange(chunk, 0, read);
                }
                stream.JK();
            }
            catch (System.Exception)
            {
                // Any read failure, including one from JK, becomes error 305, and the message
                // includes the value of file.XX().
                throw new CodecException(305, HelperElement.Concatenate(StringDecryptor.DecryptString3(1537393861), file.XX(), StringDecryptor.DecryptString2(2062723224), 770, 777));
            }
            this.ParseContainer(buffer.ToArray());
        }
        /// <summary>
        /// Entries are only read when the outer body holds a HeaderStage; otherwise contents stays
        /// empty and the loop does nothing. Each inner element is a HeaderStage read as plain bags,
        /// or an AttributeNode decrypted first; any other kind is skipped.
        /// </summary>
        private void ParseContainer(byte[] data)
        {
            FrameWriter container = new FrameWriter();
            container.Decode(data);
            ClientRecordList contents = new ClientRecordList();
            if ((object)container.Body.buffer.Q is HeaderStage)
            {
                contents.Decode(((HeaderStage)container.Body.buffer.Q).Content);
            }
            for (int index = 0; index < contents.IsLengthKnown(); index++)
            {
                RecordStage content = (RecordStage)contents.ElementAt(index);
                if ((object)content.buffer.Q is HeaderStage)
                {
                    this.ReadBags(((HeaderStage)content.buffer.Q).Content);
                }
                else if ((object)content.buffer.Q is AttributeNode)
                {
                    AttributeNode encrypted = (AttributeNode)content.buffer.Q;
                    string algorithm = encrypted.adk.abt.Q.Oid;
                    Asn1Element parameters = encrypted.adk.abt.abo;
                    // The algorithm identifier and its parameters come from the same AttributeNode
                    // as the ciphertext, so each protected section can use its own scheme and
                    // salt.
                    byte[] decrypted = this.DecryptContent(encrypted.adk.abu.Content, algorithm, parameters);
                    this.ReadBags(decrypted);
                }
            }
        }
        /// <summary>
        /// Two bag kinds are kept: a LinkNode whose identifier matches FieldNames.N becomes a
        /// PartInfo in the inherited entries list, and a PayloadDecoder becomes a key entry. Every
        /// other bag is ignored silently.
        /// </summary>
        private void ReadBags(byte[] data)
        {
            ServerRecordList bags = new ServerRecordList();
            bags.Decode(data);
            for (int index = 0; index < bags.IsLengthKnown(); index++)
            {
                SecureSession bag = (SecureSession)bags.ElementAt(index);
                if ((object)bag.Payload.Q is LinkNode)
                {
                    LinkNode link = (LinkNode)bag.Payload.Q;
                    if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(((ObjectIdentifierElement)link.Q).Oid, FieldNames.N, 783, 836))
                    {
                        Reader certificate = new Reader();
                        // The bag's inner value is decoded into a Reader, which FindPath and
                        // Locate later pass to GetSignature, GetKeyBytes, GetMode and
                        // GetCertificate.
                        certificate.Decode(((ValueNode)link.abl.Q).Content);
                        PartInfo part = new PartInfo();
                        part.Name = this.GetAttribute(bag.Footer.elements, FieldNames.I);
                        part.Descriptor = certificate;
                        ListHelper.X(entries, part, 855, 895);
                    }
                }
                else if ((object)bag.Payload.Q is PayloadDecoder)
                {
                    // The key's payload is stored still encrypted; it is decrypted only when
                    // ReadText, GetCount or Find asks for it.
                    InteropHelpers key = new InteropHelpers();
                    key.Label = this.GetAttribute(bag.Footer.elements, FieldNames.I);
                    key.Caption = this.GetAttribute(bag.Footer.elements, FieldNames.E);
                    key.Handler = (PayloadDecoder)bag.Payload.Q;
                    ListHelper.X(keyEntries, key, 22, 62);
                }
            }
        }
        /// <summary>
        /// Returns the value of the first attribute whose identifier matches type and whose value
        /// has the tag expected for that type; a matching attribute with another tag is passed over
        /// and the search continues. NullMarker is returned when nothing fits.
        /// </summary>
        private string GetAttribute(ObjectList attributes, string type)
        {
            for (int index = 0; index < attributes.CountItems(); index++)
            {
                ShortWriter attribute = (ShortWriter)attributes.GetElement(index);
                if (!nsoftware.Sys.Internal.Public.SSLSockFilter.Q(attribute.G.Oid, type, 768, 843))
                {
                    continue;
                }
                Asn1Element value = ((WaitEventHelper)attribute).Q.ElementAt(0);
                byte[] content = value.Content;
                // For FieldNames.I with tag 4 the content is read as an integer over its full
                // length and joined to a fixed prefix, so key labels take that form.
                if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(type, FieldNames.I, 1009, 954) && value.Tag == 4)
                {
                    return EnvironmentProbe.JoinValues(StringDecryptor.DecodeString3(1452862072), (object)BinaryCodec.ReadInt(content, 0, content.Length), 647, 666);
                }
                // For FieldNames.E with tag 30 the raw content is decoded as text with a named
                // encoding.
                if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(type, FieldNames.E, 742, 685) && value.Tag == 30)
                {
                    return BinaryCodec.DecodeSafe(value.Content, StringDecryptor.GetText(1768585052));
                }
            }
            return ComponentBase.NullMarker;
        }
        /// <summary>
        /// Every entry is checked without stopping early, so when several match, the last match in
        /// list order is the one returned.
        /// </summary>
        public override string FindPath(string name, byte[] data)
        {
            PartInfo match = null;
            for (int index = 0; index < entries.CountItems(); index++)
            {
                PartInfo part = (PartInfo)entries.GetElement(index);
                // An entry matches when name equals a fixed text, or when the entry's signature
                // text contains name anywhere.
                if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(name, StringDecryptor.GetText(1768585048), 1020, 951) || nsoftware.Sys.Internal.Public.SMIMECryptProv.IndexOfText(this.GetSignature(part.Descriptor), name, 293, 300) > -1)
                {
                    match = part;
                }
                // A match on the key bytes also replaces any earlier match, so data can select an
                // entry even when name matches none.
                if (BinaryCodec.SameBytesCheck(data, base.GetKeyBytes(part.Descriptor)))
                {
                    match = part;
                }
            }
            if (match == null)
            {
                return ComponentBase.NullMarker;
            }
            return RecordStore.GetMode(match.Descriptor);
        }
        /// <summary>
        /// Picks a key length from the algorithm identifier, derives a key and an 8-byte IV from
        /// the salt, the iteration count and the stored address string, then decrypts with one of
        /// three branches. For example FieldNames.g gives 192 bits, so 24 key bytes are derived,
        /// and FieldNames.K gives 40 bits, so 5 bytes.
        /// </summary>
        private byte[] DecryptContent(byte[] data, string algorithm, Asn1Element parameters)
        {
            // An unrecognised identifier leaves this at 0, so derivation is asked for a
            // zero-length key and the final else branch returns EmptyBytes.
            int keyBits = 0;
            if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.v, 180, 255))
            {
                keyBits = 128;
            }
            else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.K, 133, 206))
            {
                keyBits = 40;
            }
            else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.g, 438, 509))
            {
                keyBits = 192;
            }
            else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.m, 879, 804))
            {
                keyBits = 128;
            }
            else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.s, 865, 810))
            {
                keyBits = 128;
            }
            else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.z, 935, 1004))
            {
                keyBits = 40;
            }
            // The parameters are re-encoded and decoded again as a salt and iteration-count pair:
            // the salt (Q) and the stored address go into the deriver, and the count (abk) is
            // passed to each derivation call.
            byte[] encoded = parameters.GetEncoded();
            ListHelper pbeParameters = new ListHelper();
            pbeParameters.Decode(encoded);
            StreamWriter deriver = new StreamWriter();
            deriver.w(pbeParameters.Q.Content);
            deriver.b(StringDecryptor.DecodeString(1698793444));
            deriver.p(address);
            byte[] result;
            try
            {
                byte[] key = deriver.X(pbeParameters.abk.Value, keyBits / 8);
                byte[] iv = deriver.a(pbeParameters.abk.Value, 8);
                ICryptoTransform decryptor = null;
                SymmetricAlgorithm cipher;
                if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.v, 546, 617) || nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.K, 235, 160))
                {
                    // FieldNames.v and FieldNames.K use UnwrapKey with the derived key alone; the
                    // derived IV is not used on this path.
                    result = CharsetConverter.UnwrapKey(data, key);
                }
                else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.g, 973, 902) || nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.m, 1002, 929))
                {
                    // FieldNames.g and FieldNames.m share one CBC cipher with PKCS7 padding; only
                    // the key length differs, 192 against 128 bits.
                    cipher = CryptoUtil.CreateSymmetricAlgorithm(StringDecryptor.DecryptString(1421193875));
                    CryptoUtil.SetPaddingMode(cipher, PaddingMode.PKCS7);
                    CryptoUtil.SetCipherMode(cipher, CipherMode.CBC);
                    decryptor = XteaBlockCodec.CreateDecryptorFrom(cipher, key, iv, 144, 162);
                    result = decryptor.TransformFinalBlock(data, 0, data.Length);
                }
                else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.s, 1022, 949) || nsoftware.Sys.Internal.Public.SSLSockFilter.Q(algorithm, FieldNames.z, 0, 75))
                {
                    cipher = CryptoUtil.CreateSymmetricAlgorithm(StringDecryptor.Decode(1153487843));
                    CryptoUtil.SetPaddingMode(cipher, PaddingMode.PKCS7);
                    CryptoUtil.SetCipherMode(cipher, CipherMode.CBC);
                    // For FieldNames.s and FieldNames.z the feedback size is set to the key
                    // length, for example 40 for FieldNames.z.
                    CryptoUtil.SetFeedbackSize(cipher, keyBits);
                    decryptor = cipher.CreateDecryptor(key, iv);
                    result = decryptor.TransformFinalBlock(data, 0, data.Length);
                }
                else
                {
                    result = ComponentBase.EmptyBytes;
                }
            }
            catch (System.Exception)
            {
                // Any derivation or decryption failure, including bad padding from a wrong secret,
                // is reported as error 271 without the inner exception.
                throw new CodecException(271, StringDecryptor.DecryptText(226261295));
            }
            return result;
        }
        /// <summary>
        /// Always throws error 702, whatever the name.
        /// </summary>
        public override void RejectOperation(string name)
        {
            throw new CodecException(702, StringDecryptor.DecodeString2(838501797));
        }
        /// <summary>
        /// Linear search by exact label; returns null when no key entry has that label.
        /// </summary>
        private InteropHelpers FindKey(string name)
        {
            for (int index = 0; index < keyEntries.CountItems(); index++)
            {
                InteropHelpers key = (InteropHelpers)keyEntries.GetElement(index);
                if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(key.Label, name, 941, 998))
                {
                    return key;
                }
            }
            return null;
        }
        /// <summary>
        /// Decrypts the named key and turns it into text, using one of two fixed conversion
        /// settings picked by the algorithm that DecryptKey stored in keyAlgorithm. For any other
        /// algorithm a fixed text is returned.
        /// </summary>
        public override string ReadText(string name, string password)
        {
            InteropHelpers key = this.FindKey(name);
            if (key == null)
            {
                throw new CodecException(289, StringDecryptor.DecodeString4(748154617));
            }
            string text;
            try
            {
                byte[] keyData = this.DecryptKey(key.Handler);
                if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(keyAlgorithm, FieldNames.X, 395, 448))
                {
                    text = BinaryCodec.ToText(BinaryCodec.Protect(keyData, StringDecryptor.DecryptString(1421193931)));
                }
                else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(keyAlgorithm, FieldNames.Q, 964, 911))
                {
                    text = BinaryCodec.ToText(BinaryCodec.Protect(keyData, StringDecryptor.DecryptText(226261292)));
                }
                else
                {
                    text = StringDecryptor.DecodeString2(838501840);
                }
            }
            catch (System.Exception)
            {
                // Any failure, such as a DecryptKey result the converter rejects, becomes error
                // 289, the same code as a missing key.
                throw new CodecException(289, StringDecryptor.Decode(1153487840));
            }
            return text;
        }
        /// <summary>
        /// Decrypts a key payload and sets keyAlgorithm from the decoded structure. For
        /// FieldNames.X the result is rebuilt fresh with version 0, the algorithm identifier and
        /// the key bytes, so any other fields of the decoded structure are dropped. For
        /// FieldNames.Q the decrypted bytes are returned unchanged, and for any other algorithm
        /// null is returned.
        /// </summary>
        private byte[] DecryptKey(PayloadDecoder handler)
        {
            byte[] decrypted = null;
            if (handler != null)
            {
                string algorithm = ((HashHelper)handler).Q.Q.Oid;
                Asn1Element parameters = ((HashHelper)handler).Q.abo;
                decrypted = this.DecryptContent(handler.abj.Content, algorithm, parameters);
            }
            EnvelopeWriter privateKey = new EnvelopeWriter();
            privateKey.Decode(decrypted);
            keyAlgorithm = ((DecoderBase)privateKey.abf).Q.Oid;
            if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(keyAlgorithm, FieldNames.X, 320, 267))
            {
                byte[] keyBytes = BinaryCodec.CopyBytes(privateKey.abg.Content);
                privateKey = new EnvelopeWriter();
                ((IntegerElement)privateKey.Q).Value = 0;
                ((DecoderBase)privateKey.abf).Q.Oid = keyAlgorithm;
                privateKey.abg.Content = keyBytes;
                return BinaryCodec.CopyBytes(privateKey.GetEncoded());
            }
            if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(keyAlgorithm, FieldNames.Q, 87, 28))
            {
                return BinaryCodec.CopyBytes(decrypted);
            }
            // Null here reaches ReadText, which then returns its fixed fallback text because
            // keyAlgorithm matches neither known value.
            return null;
        }
        public override bool HasRecords(string name)
        {
            bool found = !(this.FindKey(name) == null);
            return found;
        }
        /// <summary>
        /// Returns the key's caption, taken from the FieldNames.E attribute; NullMarker when no key
        /// has that label, and also NullMarker when the key had no such attribute.
        /// </summary>
        public override string GetName(string name)
        {
            InteropHelpers key = this.FindKey(name);
            if (key == null)
            {
                return ComponentBase.NullMarker;
            }
            return key.Caption;
        }
        /// <summary>
        /// Reports the key kind of the first key entry only: 1 for FieldNames.X, 2 for
        /// FieldNames.Q, and -1 for any other kind or when no key entry exists. The key is
        /// decrypted again on every call.
        /// </summary>
        public override int GetCount()
        {
            if (keyEntries.CountItems() <= 0)
            {
                return -1;
            }
            PayloadDecoder handler = ((InteropHelpers)keyEntries.GetElement(0)).Handler;
            byte[] decrypted = null;
            string algorithm = ((HashHelper)handler).Q.Q.Oid;
            Asn1Element parameters = ((HashHelper)handler).Q.abo;
            decrypted = this.DecryptContent(handler.abj.Content, algorithm, parameters);
            EnvelopeWriter privateKey = new EnvelopeWriter();
            privateKey.Decode(decrypted);
            keyAlgorithm = ((DecoderBase)privateKey.abf).Q.Oid;
            if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(keyAlgorithm, FieldNames.X, 694, 765))
            {
                return 1;
            }
            if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(keyAlgorithm, FieldNames.Q, 296, 355))
            {
                return 2;
            }
            return -1;
        }
        /// <summary>
        /// Decrypts the named key and builds a handle from its components through a named
        /// CipherFactory. An unrecognised algorithm gives null, while a missing key or any decoding
        /// failure gives error 289.
        /// </summary>
        public override Handle Find(string name, string password)
        {
            InteropHelpers key = this.FindKey(name);
            if (key == null)
            {
                throw new CodecException(289, StringDecryptor.GetText(1768585049));
            }
            Handle result;
            try
            {
                byte[] keyData = null;
                if (key.Handler != null)
                {
                    string algorithm = ((HashHelper)key.Handler).Q.Q.Oid;
                    Asn1Element parameters = ((HashHelper)key.Handler).Q.abo;
                    keyData = this.DecryptContent(key.Handler.abj.Content, algorithm, parameters);
                }
                EnvelopeWriter privateKey = new EnvelopeWriter();
                privateKey.Decode(keyData);
                keyAlgorithm = ((DecoderBase)privateKey.abf).Q.Oid;
                if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(keyAlgorithm, FieldNames.X, 301, 358))
                {
                    // The inner key holds eight integers; each is wrapped as a Descriptor with
                    // sign 1 and passed to ExtendedPathSet in the order shown.
                    SettingsRecord rsaKey = new SettingsRecord();
                    rsaKey.Decode(privateKey.abg.Content);
                    Descriptor modulus = new Descriptor(1, rsaKey.adp.Content);
                    Descriptor publicExponent = new Descriptor(1, rsaKey.J.Content);
                    Descriptor privateExponent = new Descriptor(1, rsaKey.X.Content);
                    Descriptor prime1 = new Descriptor(1, rsaKey.adq.Content);
                    Descriptor prime2 = new Descriptor(1, rsaKey.r.Content);
                    Descriptor exponent1 = new Descriptor(1, rsaKey.o.Content);
                    Descriptor exponent2 = new Descriptor(1, rsaKey.F.Content);
                    Descriptor coefficient = new Descriptor(1, rsaKey.d.Content);
                    CipherInput input = new ExtendedPathSet(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
                    CipherFactory factory = CipherFactory.FromName(StringDecryptor.DecryptString3(1537393860));
                    result = factory.CreateDecoder(input);
                }
                else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(keyAlgorithm, FieldNames.Q, 606, 533))
                {
                    // This form takes its three shared integers from the parameters of the
                    // algorithm identifier and only the private value from the key bytes, giving
                    // four components.
                    DescriptorReader dsaParameters = new DescriptorReader();
                    dsaParameters.Decode(privateKey.abf.abo.GetEncoded());
                    BufferFinalizer dsaKey = new BufferFinalizer();
                    dsaKey.Decode(privateKey.abg.Content);
                    Descriptor privateValue = new Descriptor(1, dsaKey.Content);
                    Descriptor prime = new Descriptor(1, dsaParameters.J.Content);
                    Descriptor subprime = new Descriptor(1, dsaParameters.X.Content);
                    Descriptor generator = new Descriptor(1, dsaParameters.adt.Content);
                    CipherInput input = new PathQuartet(privateValue, prime, subprime, generator);
                    CipherFactory factory = CipherFactory.FromName(StringDecryptor.DecodeString3(1452862044));
                    result = factory.CreateDecoder(input);
                }
                else
                {
                    result = null;
                }
            }
            catch (System.Exception)
            {
                throw new CodecException(289, StringDecryptor.DecodeString(1698793447));
            }
            return result;
        }
        /// <summary>
        /// Uses the same matching rules as FindPath, where the last match wins, but returns the
        /// matched certificate, or null when nothing matches.
        /// </summary>
        public override Certificate2 Locate(string name, byte[] data)
        {
            PartInfo match = null;
            for (int index = 0; index < entries.CountItems(); index++)
            {
                PartInfo part = (PartInfo)entries.GetElement(index);
                if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(name, StringDecryptor.GetText(1768585048), 502, 445) || nsoftware.Sys.Internal.Public.SMIMECryptProv.IndexOfText(this.GetSignature(part.Descriptor), name, 369, 376) > -1)
                {
                    match = part;
                }
                if (BinaryCodec.SameBytesCheck(data, base.GetKeyBytes(part.Descriptor)))
                {
                    match = part;
                }
            }
            if (match == null)
            {
                return null;
            }
            return this.GetCertificate(match.Descriptor);
        }
        /// <summary>
        /// Builds output with CertificateBuilder.CreateSignature using the stored address. In mode
        /// 2 the output is written to the file whose path was cached by Initialize, and in any
        /// other mode it replaces the cached bytes.
        /// </summary>
        public override void Submit(string name, int flags, int kind, CryptoSession session, SessionSettings settings, ObjectList items, string label, int options)
        {
            try
            {
                byte[] output = CertificateBuilder.CreateSignature(name, flags, address, kind, session, settings, items, options);
                if (status == 2)
                {
                    FileWriteStream stream = new FileWriteStream(BinaryCodec.ToText(cachedBytes));
                    stream.Jb(output);
                    stream.JK();
                }
                else
                {
                    cachedBytes = BinaryCodec.CopyBytes(output);
                }
            }
            catch (System.Exception error)
            {
                // Any failure while building or writing is reported as error 291, with text taken
                // from the original exception.
                throw new CodecException(291, CodecException.Jp(error));
            }
        }
        /// <summary>
        /// Copies length bytes from unmanaged memory at source into destination, starting at
        /// startIndex; first and second do not affect the copy.
        /// </summary>
        internal static void CopyFromUnmanaged(IntPtr source, byte[] destination, int startIndex, int length, int first, int second)
        {
            System.Runtime.InteropServices.Marshal.Copy(source, destination, startIndex, length);
        }
        /// <summary>
        /// Returns the minor part when the two extra arguments XOR to 110 and the major part
        /// otherwise. For example first 100 and second 10 give 100 ^ 10 = 110, so Minor is
        /// returned, while 0 and 0 give Major.
        /// </summary>
        internal static int GetVersionPart(System.Version version, int first, int second)
        {
            if ((second ^ first) == 110)
            {
                return version.Minor;
            }
            return version.Major;
        }
        /// <summary>
        /// The extra integers are ignored; this appends text and returns the same builder, so calls
        /// can be chained.
        /// </summary>
        internal static System.Text.StringBuilder AppendText(System.Text.StringBuilder builder, string text, int first, int second)
        {
            return builder.Append(text);
        }
        /// <summary>
        /// Returns the endpoint's serialized address; the two integers play no part.
        /// </summary>
        internal static System.Net.SocketAddress SerializeEndPoint(System.Net.EndPoint endPoint, int first, int second)
        {
            return endPoint.Serialize();
        }
        /// <summary>
        /// Hashes count bytes of buffer from offset as the final block; the two trailing integers
        /// play no part.
        /// </summary>
        internal static byte[] FinalizeHash(HashAlgorithm algorithm, byte[] buffer, int offset, int count, int first, int second)
        {
            return algorithm.TransformFinalBlock(buffer, offset, count);
        }
        /// <summary>
        /// Parses with the given number styles; parse errors and overflow surface as int.Parse
        /// throws them.
        /// </summary>
        internal static int ParseInteger(string text, System.Globalization.NumberStyles styles, int first, int second)
        {
            return int.Parse(text, styles);
        }
    }
}

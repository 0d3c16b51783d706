/*
 * Loads key material from a byte buffer, or from a file the buffer names, and answers certificate
 * and key lookups from it. Initialize stores the command code and address, then Build parses the
 * text. Blocks whose kind matches the certificate literal are appended to entries as Reader
 * descriptors. Any other block, or the raw command 10 fallback, becomes currentRecord through
 * OpenReader, and may also fill payload. BuildMessage, Locate, FindPath, ExportItems and WriteTo
 * then read this shared state. Operations of the CertExporter contract that would write or change
 * data throw a CodecException with code 702.
 */
using System;
using System.IO;
using System.Text;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
      /// <summary>
      /// Holds the certificates and private keys of a key source and looks them up by path, serial, subject or key.
      /// </summary>
      internal class RecordStore : ComponentBase, CertExporter
      {
            /// <summary>
            /// Reader opened from the most recent key block, or from the whole buffer in the
            /// command 10 fallback. It stays null when the input held only certificate blocks, and
            /// most lookups check for null before using it.
            /// </summary>
            protected internal ReaderBase currentRecord = null;
            protected internal string rawName = ComponentBase.NullMarker;
            protected internal string address = ComponentBase.NullMarker;
            /// <summary>
            /// PartInfo items, one per certificate block or raw certificate buffer, in source
            /// order. Every lookup loop walks this list from index 0 upward.
            /// </summary>
            protected internal ObjectList entries = new ObjectList();
            protected internal string serverName = ComponentBase.NullMarker;
            /// <summary>
            /// Command code passed to Initialize. It is stored here, but Build takes the command as
            /// a parameter instead of reading this field.
            /// </summary>
            protected internal int status = 0;
            /// <summary>
            /// Payload of the SessionSettings most recently returned by BuildMessage. It is
            /// overwritten on every call, even when that payload is empty.
            /// </summary>
            protected internal byte[] lastBuffer = ComponentBase.EmptyBytes;
            protected internal byte[] cachedBytes = ComponentBase.EmptyBytes;
            /// <summary>
            /// Raw key text captured by Build. When it is non-empty, BuildMessage builds its result
            /// from this field and ignores any certificate match.
            /// </summary>
            protected internal byte[] payload = ComponentBase.EmptyBytes;

            protected internal RecordStore()
                  : base(new object())
            {
            }

            /// <summary>
            /// Order matters: the address field is set before Build runs. Build reads this.address
            /// rather than a parameter, both to choose a format for blocks with no kind and as the
            /// passphrase handed to OpenReader.
            /// </summary>
            public virtual void Initialize(int command, byte[] data, string address)
            {
                  this.address = address;
                  status = command;
                  Build(command, data);
            }

            public virtual void Reset()
            {
            }

            /// <summary>
            /// Decides how to interpret data from the command code. It first tries the KeyWriter
            /// parse. If that yields nothing, commands 8 and 9 treat the data as one raw
            /// certificate, command 10 treats it as one raw key, and commands 6 and 7 fail with
            /// code 271.
            /// </summary>
            private void Build(int command, byte[] data)
            {
                  string text = BinaryCodec.ToText(data);
                  // For commands 6 and 8 the text is always treated as a path whose file contents
                  // replace data. For command 10 this happens only when HashtableAccessor.JE
                  // accepts the text. Command 7 and 9 data is used as given.
                  if (command == 6 || command == 8 || (command == 10 && HashtableAccessor.JE(text)))
                  {
                        data = CertificateBuilder.ReadFileBytes(text);
                        text = BinaryCodec.ToText(data);
                  }
                  // When store.Jm() is true, the do/while processes the current block first and
                  // keeps going while store.Js() returns true, so at least one block is always
                  // handled.
                  CertificateStore store = CertificateBuilder.KeyWriter.Jw(text);
                  if (store.Jm())
                  {
                        do
                        {
                              // Fields 0, 3, 5, 7, 8 and 9 of the current block are read into
                              // named locals. Field 5 later serves as the key type and field 7 as
                              // the format in OpenReader.
                              string content = store.Jp(0);
                              string kind = store.Jp(3);
                              string options = store.Jp(5);
                              string format = store.Jp(7);
                              string header = store.Jp(8);
                              string body = store.Jp(9);
                              // A block whose kind is null, or whose StringLengthHelper.Q value is
                              // 0, is rejected for commands 6 to 9. Command 10 instead rebuilds
                              // its options and format.
                              if (kind == null || StringLengthHelper.Q(kind, 770, 775) == 0)
                              {
                                    switch (command)
                                    {
                                    case 6:
                                    case 7:
                                    case 8:
                                    case 9:
                                          throw new CodecException(271, StringDecryptor.DecodeString3(1452861973));
                                    case 10:
                                          // options is built from format before format is replaced
                                          // below, so it keeps the block's original field 7 text.
                                          options = FramedStage.Concat(StringDecryptor.GetText(1768585040), format, 783, 778);
                                          break;
                                    }
                                    // format depends on the address field. A null address, or one
                                    // whose StringLengthHelper.Q is not positive, selects one
                                    // literal; any other address selects the second.
                                    if (address == null || StringLengthHelper.Q(address, 855, 850) <= 0)
                                    {
                                          format = StringDecryptor.DecryptText(226261303);
                                    }
                                    else
                                    {
                                          format = StringDecryptor.DecodeString2(838501822);
                                    }
                              }
                              // Blocks whose kind equals the certificate literal never touch
                              // currentRecord. They are only appended to entries, so a text
                              // holding several certificates yields several entries.
                              if (kind != null && BinaryCodec.TextEquals(kind, StringDecryptor.DecodeString4(748154609)))
                              {
                                    PartInfo part = new PartInfo();
                                    part.Descriptor = CreateReader(CertificateBuilder.PrependZeroIfNeeded(BinaryCodec.EncodeUtf8(body)));
                                    ListHelper.X(entries, part, 22, 62);
                              }
                              else
                              {
                                    // payload is replaced only when the format equals this
                                    // literal. That is the same literal the command 10 fallback
                                    // passes as its format.
                                    if (BinaryCodec.TextEquals(format, StringDecryptor.GetText(1768585041)))
                                    {
                                          payload = BinaryCodec.EncodeUtf8(content);
                                    }
                                    // Each non-certificate block replaces currentRecord, so when
                                    // there are several key blocks the last one wins. The address
                                    // field acts as the passphrase, and options acts as the key
                                    // type.
                                    currentRecord = OpenReader(body, address, header, format, options, rawName);
                              }
                        } while (store.Js());
                        // Returning here means the raw fallbacks below run only when the KeyWriter
                        // parse produced nothing.
                        return;
                  }
                  // Commands 8 and 9 accept data that did not parse as blocks by treating the
                  // whole buffer as one certificate entry.
                  if (command == 8 || command == 9)
                  {
                        try
                        {
                              PartInfo part = new PartInfo();
                              part.Descriptor = CreateReader(CertificateBuilder.PrependZeroIfNeeded(data));
                              ListHelper.X(entries, part, 768, 808);
                        }
                        catch (CodecException ex)
                        {
                              // Any CodecException from building the Reader is wrapped with code
                              // 271, and the original exception is kept as the inner cause.
                              throw new CodecException(ex, 271, StringDecryptor.DecryptString3(1537393916));
                        }
                        return;
                  }
                  // Commands 6 and 7, or any code other than 8, 9 and 10, that reach this point
                  // fail, because only command 10 has a raw key fallback.
                  if (command != 10)
                  {
                        throw new CodecException(271, StringDecryptor.GetText(1768585042));
                  }
                  // A second parse with KeyFormatter. If it yields a block, its field 2 replaces
                  // both text and data before the reader is opened.
                  CertificateStore formatted = CertificateBuilder.KeyFormatter.Jw(text);
                  if (formatted.Jm())
                  {
                        text = formatted.Jp(2);
                        data = BinaryCodec.EncodeUtf8(text);
                  }
                  // The whole remaining buffer becomes payload. As a result, BuildMessage on this
                  // object always takes its payload branch.
                  payload = data;
                  currentRecord = OpenReader(data, StringDecryptor.GetText(1768584998), StringDecryptor.DecodeString4(748154502), StringDecryptor.GetText(1768585041), StringDecryptor.DecodeString4(748154610), rawName);
            }

            /// <summary>
            /// Wraps raw certificate bytes in a Reader through its C method. Callers store the
            /// result as a PartInfo descriptor.
            /// </summary>
            private Reader CreateReader(byte[] data)
            {
                  Reader reader = new Reader();
                  reader.C(data);
                  return reader;
            }

            /// <summary>
            /// Text overload: encodes the block body with EncodeUtf8 and delegates to the byte
            /// overload.
            /// </summary>
            private static ReaderBase OpenReader(string body, string passphrase, string header, string format, string keyType, string name)
            {
                  return OpenReader(BinaryCodec.EncodeUtf8(body), passphrase, header, format, keyType, name);
            }

            /// <summary>
            /// Picks a concrete ReaderBase from keyType and format. The first two keyType literals
            /// read a framed PacketBuffer. Otherwise the encrypted flag chooses a path through
            /// CertificateBuilder.EncryptBlock or direct parsing. Any combination that leaves
            /// reader null ends in CodecException 271.
            /// </summary>
            private static ReaderBase OpenReader(byte[] data, string passphrase, string header, string format, string keyType, string name)
            {
                  byte[] iv = null;
                  string cipher = null;
                  // The encrypted flag is consulted only when keyType matches neither of the two
                  // framed literals checked first.
                  bool encrypted = format != null && BinaryCodec.TextEquals(format, StringDecryptor.DecryptString3(1537393919));
                  ReaderBase reader = null;
                  // A header whose StringLengthHelper.Q is positive is parsed into label and value
                  // pairs. Only the pair whose label equals a fixed literal sets cipher and iv.
                  if (header != null && StringLengthHelper.Q(header, 1009, 1012) > 0)
                  {
                        CertificateStore fields = CertificateBuilder.KeyReader.Jw(header);
                        if (fields.Jm())
                        {
                              do
                              {
                                    string label = fields.Jp(1);
                                    string value = fields.Jp(2);
                                    // Values whose StringLengthHelper.Q is not positive are
                                    // skipped, so an empty header entry cannot change cipher or
                                    // iv.
                                    if (value != null && StringLengthHelper.Q(value, 647, 642) > 0)
                                    {
                                          value = CipherFactory.NormalizePath(value, 742, 717);
                                          if (BinaryCodec.TextEquals(label, StringDecryptor.DecodeString3(1452861974)))
                                          {
                                                // The matching value is split on a separator. Part 0
                                                // becomes the cipher name, and part 1 is converted
                                                // with RunDecode(8, ...) into the iv bytes.
                                                string[] parts = BinaryCodec.SplitStringIgnoreEmpty(value, StringDecryptor.DecodeString2(838501823), true);
                                                cipher = parts[0];
                                                iv = BinaryCodec.RunDecode(8, BinaryCodec.EncodeUtf8(parts[1]));
                                          }
                                    }
                              } while (fields.Js());
                        }
                  }
                  // Applied before every branch, so each reader constructor receives the
                  // PrependZeroIfNeeded result rather than the raw input.
                  data = CertificateBuilder.PrependZeroIfNeeded(data);
                  if (BinaryCodec.TextEquals(keyType, StringDecryptor.Decode(1153487640)))
                  {
                        PacketBuffer buffer = new PacketBuffer(data);
                        // The first Int32 must equal this fixed constant, or the data is rejected
                        // with 271 and a message that names the keyType.
                        if (buffer.ReadInt32() != 1064303083)
                        {
                              throw new CodecException(271, HelperElement.Concatenate(StringDecryptor.DecodeString(1698793466), keyType, StringDecryptor.DecodeString4(748154611), 1020, 1015));
                        }
                        // The second Int32 is read only to move the buffer past it, so the
                        // following string reads start at the right offset.
                        buffer.ReadInt32();
                        string keyKind = buffer.ReadString();
                        // In this branch the cipher comes from the buffer, so any cipher taken
                        // from the header is replaced. EncryptBlock is then called with a null iv
                        // and true.
                        cipher = buffer.ReadString();
                        data = buffer.ReadBlock();
                        data = CertificateBuilder.EncryptBlock(data, passphrase, cipher, null, true);
                        keyKind = StringHelper.J(keyKind, 293, 278);
                        // keyKind passes through StringHelper.J before it is compared. A value
                        // matching neither literal leaves reader null, which is reported at the
                        // end.
                        if (RasDialFunc.Q(keyKind, StringDecryptor.DecodeString(1698793469), 180, 216))
                        {
                              reader = new ArrayReader(data, name);
                        }
                        else if (RasDialFunc.Q(keyKind, StringDecryptor.DecryptText(226261300), 133, 233))
                        {
                              reader = new InvocationReader(data, name);
                        }
                  }
                  else if (BinaryCodec.TextEquals(keyType, StringDecryptor.GetText(1768585043)))
                  {
                        PacketBuffer buffer = new PacketBuffer(data);
                        string keyKind = StringDecryptor.DecodeString2(838501840);
                        try
                        {
                              // A failure to read the kind string is rewrapped with code 271. The
                              // default assigned above is therefore never compared.
                              keyKind = buffer.ReadString();
                        }
                        catch (CodecException ex)
                        {
                              throw new CodecException(ex, 271, StringDecryptor.DecryptString2(2062723280));
                        }
                        if (BinaryCodec.TextEquals(keyKind, StringDecryptor.DecodeString3(1452861975)))
                        {
                              // Both readers receive the PacketBuffer itself, positioned just
                              // after the kind string, rather than a byte array.
                              reader = new NamedReader(buffer, name);
                        }
                        else if (BinaryCodec.TextEquals(keyKind, StringDecryptor.DecryptString2(2062723287)))
                        {
                              reader = new SplitReader(buffer, name);
                        }
                        else
                        {
                              throw new CodecException(271, StringDecryptor.DecodeString(1698793468));
                        }
                  }
                  else if (encrypted)
                  {
                        // The cipher and iv taken from the header are used here, with false as the
                        // final flag, before the keyType picks SimpleReader or HeaderReader.
                        data = CertificateBuilder.EncryptBlock(data, passphrase, cipher, iv, false);
                        if (BinaryCodec.TextEquals(keyType, StringDecryptor.DecodeString3(1452861960)))
                        {
                              reader = new SimpleReader(data, name);
                        }
                        else if (BinaryCodec.TextEquals(keyType, StringDecryptor.DecryptString3(1537393918)))
                        {
                              reader = new HeaderReader(data, name);
                        }
                  }
                  else
                  {
                        // Unencrypted data goes straight to TrimmedReader or HashedReader,
                        // depending on keyType.
                        if (BinaryCodec.TextEquals(keyType, StringDecryptor.DecodeString(1698793471)))
                        {
                              reader = new TrimmedReader(data, name);
                        }
                        else if (BinaryCodec.TextEquals(keyType, StringDecryptor.DecryptText(226261301)))
                        {
                              reader = new HashedReader(data, name);
                        }
                  }
                  // Single point that rejects every unmatched keyType or keyKind combination from
                  // the branches above.
                  if (reader == null)
                  {
                        throw new CodecException(271, StringDecryptor.Decode(1153487641));
                  }
                  return reader;
            }

            /// <summary>
            /// Looks up by path and serial. The subject argument is fixed to a literal and keyBytes
            /// is null, so only the path and serial branch or the subject literal decides the
            /// match.
            /// </summary>
            public virtual SessionSettings CreateMessage(string path, string serial)
            {
                  return BuildMessage(path, serial, StringDecryptor.DecodeString3(1452862072), null);
            }

            /// <summary>
            /// Looks up by subject and key bytes. Fixed literals stand in for path and serial.
            /// </summary>
            public virtual SessionSettings CreateMessageBytes(string subject, byte[] keyBytes)
            {
                  return BuildMessage(StringDecryptor.DecodeString(1698793354), StringDecryptor.DecryptString3(1537393799), subject, keyBytes);
            }

            /// <summary>
            /// Chooses an entry, then fills a SessionSettings. A non-empty payload takes precedence
            /// over any match. A match fills the settings from that entry's certificate fields.
            /// With neither, the method throws 272 only when currentRecord is also null.
            /// </summary>
            protected internal virtual SessionSettings BuildMessage(string path, string serial, string subject, byte[] keyBytes)
            {
                  PartInfo match = null;
                  // There is no break, so when several entries qualify, the last qualifying one
                  // ends up as match.
                  for (int i = 0; i < entries.CountItems(); i++)
                  {
                        PartInfo part = (PartInfo)entries.GetElement(i);
                        // The path and serial branch applies when both have a positive
                        // StringLengthHelper.Q. Serials are compared after ToUpperCase on both
                        // sides, so they match regardless of case. Key bytes are not checked in
                        // this branch.
                        if (StringLengthHelper.Q(path, 438, 435) > 0 && StringLengthHelper.Q(serial, 879, 874) > 0)
                        {
                              string entryPath = GetPath(part.Descriptor);
                              string entrySerial = ToHex(part.Descriptor);
                              if (SSLSockFilter.Q(entryPath, path, 865, 810) && SSLSockFilter.Q(EnvironmentProbe.ToUpperCase(entrySerial, 935, 954), EnvironmentProbe.ToUpperCase(serial, 546, 575), 235, 160))
                              {
                                    match = part;
                              }
                        }
                        else
                        {
                              string entrySubject = GetSignature(part.Descriptor);
                              // When subject equals this literal, every entry matches, so the last
                              // entry in the list is chosen.
                              if (SSLSockFilter.Q(subject, StringDecryptor.DecodeString3(1452862013), 973, 902))
                              {
                                    match = part;
                              }
                              else if (BinaryCodec.TextEquals(entrySubject, subject))
                              {
                                    match = part;
                              }
                              else if (match == null && SMIMECryptProv.IndexOfText(StringHelper.J(entrySubject, 1002, 985), StringHelper.J(subject, 144, 163), 1022, 1015) > -1)
                              {
                                    match = part;
                              }
                              // Equal key bytes override every subject test for this entry, and
                              // this check runs after them.
                              if (BinaryCodec.SameBytesCheck(keyBytes, GetKeyBytes(part.Descriptor)))
                              {
                                    match = part;
                              }
                        }
                  }
                  SessionSettings settings = new SessionSettings();
                  if (payload != null && payload.Length > 0)
                  {
                        settings.SetPayload(payload);
                        // The secret is set only for reader modes 1 and 2. Any other mode leaves
                        // it unset.
                        if (currentRecord.GetMode() == 1)
                        {
                              settings.SetSecret(CryptoSession.FirstToken);
                        }
                        else if (currentRecord.GetMode() == 2)
                        {
                              settings.SetSecret(CryptoSession.SecondToken);
                        }
                        byte[] encoded;
                        // payload is parsed again. If it holds blocks, EnsureEncoded supplies the
                        // digest input; otherwise PrependZeroIfNeeded does. Both digests below are
                        // computed over the same bytes.
                        CertificateStore store = CertificateBuilder.KeyWriter.Jw(BinaryCodec.DecodePlatformText(payload));
                        if (store.Jm())
                        {
                              encoded = CertificateBuilder.EnsureEncoded(payload);
                        }
                        else
                        {
                              encoded = CertificateBuilder.PrependZeroIfNeeded(payload);
                        }
                        settings.SetNote(CertificateBuilder.ComputeDigest(StringDecryptor.DecodeString3(1452861961), encoded));
                        settings.SetOwner(CertificateBuilder.ComputeDigest(StringDecryptor.DecodeString3(1452862025), encoded));
                  }
                  else if (match != null)
                  {
                        // Side effect: serverName keeps the matched entry's GetSignature text
                        // after the call returns.
                        serverName = GetSignature(match.Descriptor);
                        byte[] keyData = GetKeyBytes(match.Descriptor);
                        settings.SetPayload(keyData);
                        settings.SetSessionName(GetCreatedTime(match.Descriptor));
                        settings.SetHost(GetExpiryTime(match.Descriptor));
                        settings.SetOptions(BuildCookies(match.Descriptor));
                        settings.SetToken(GetPath(match.Descriptor));
                        settings.SetKey(match.Name);
                        settings.SetSecret(GetSubject(match.Descriptor));
                        settings.SetFlags(GetKeySize(match.Descriptor));
                        settings.SetSalt(ToHex(match.Descriptor));
                        settings.SetRegion(GetAlgorithm(match.Descriptor));
                        settings.SetLabel(serverName);
                        // The two digests use the same literal algorithm names as the payload
                        // branch, but here they are computed over the matched certificate's key
                        // bytes.
                        settings.SetNote(CertificateBuilder.ComputeDigest(StringDecryptor.DecodeString3(1452861961), keyData));
                        settings.SetOwner(CertificateBuilder.ComputeDigest(StringDecryptor.DecodeString3(1452862025), keyData));
                        settings.SetCookie(GetKeyKind(match.Descriptor));
                  }
                  else if (currentRecord == null)
                  {
                        throw new CodecException(272, StringDecryptor.DecryptString2(2062723286));
                  }
                  lastBuffer = settings.GetPayload();
                  return settings;
            }

            /// <summary>
            /// Always throws 702. The name argument is not examined.
            /// </summary>
            public virtual void RejectOperation(string name)
            {
                  throw new CodecException(702, StringDecryptor.DecryptString2(2062723285));
            }

            /// <summary>
            /// Returns a CopyBytes copy of reader.JJ(), so callers get a separate array from the
            /// one the reader returned.
            /// </summary>
            protected internal byte[] GetKeyBytes(Reader reader)
            {
                  return BinaryCodec.CopyBytes(reader.JJ());
            }

            /// <summary>
            /// Parses a date from one nested field of the reader and reformats it with a fixed
            /// pattern.
            /// </summary>
            protected internal string GetCreatedTime(Reader reader)
            {
                  DateTime time = DateValue.ParseDate(reader.Q.Q.ace.Q.Q);
                  return DateValue.FormatDate(time, StringDecryptor.DecryptString2(2062723325));
            }

            /// <summary>
            /// Same steps as GetCreatedTime, but reads the J branch of the nested field and uses a
            /// different pattern literal.
            /// </summary>
            protected internal string GetExpiryTime(Reader reader)
            {
                  DateTime time = DateValue.ParseDate(reader.Q.Q.ace.J.Q);
                  return DateValue.FormatDate(time, StringDecryptor.DecodeString4(748154620));
            }

            /// <summary>
            /// Returns an empty list when the X element's LengthKnown is false. Otherwise each
            /// element of the collection becomes a NamedBuffer that pairs its name text with its
            /// raw content.
            /// </summary>
            protected internal ObjectList BuildCookies(Reader reader)
            {
                  ObjectList list = new ObjectList();
                  if (reader.Q.Q.X.LengthKnown)
                  {
                        Collection2 extensions = new Collection2();
                        extensions.C(reader.Q.Q.X.Content);
                        for (int i = 0; i < extensions.JQ(); i++)
                        {
                              Node extension = (Node)extensions.L(i);
                              ListHelper.X(list, new PowerShellServer.core.NamedBuffer(extension.Q.Q, extension.adm.Content), 0, 40);
                        }
                  }
                  return list;
            }

            /// <summary>
            /// Builds one text from the attribute sets under acd. The outer loop walks sets and the
            /// inner loop walks attributes, in order, so the result follows the certificate's own
            /// attribute order.
            /// </summary>
            protected internal string GetPath(Reader reader)
            {
                  ObjectList sets = reader.Q.Q.acd.Q.mj;
                  string path = ComponentBase.NullMarker;
                  for (int i = 0; i < sets.CountItems(); i++)
                  {
                        ObjectList attributes = ((DocumentNode)sets.GetElement(i)).mj;
                        for (int k = 0; k < attributes.CountItems(); k++)
                        {
                              ParseState attribute = (ParseState)attributes.GetElement(k);
                              string name = attribute.Q.Q;
                              string value;
                              // Values tagged 30 are converted with DecodeSafe and a named
                              // encoding. All other tags go through ToText.
                              if (attribute.abm.Tag == 30)
                              {
                                    value = BinaryCodec.DecodeSafe(attribute.abm.Content, StringDecryptor.GetText(1768585052));
                              }
                              else
                              {
                                    value = BinaryCodec.ToText(attribute.abm.Content);
                              }
                              // Values containing a particular literal are wrapped between two
                              // fixed pieces, so the value stays intact inside the joined text.
                              if (SMIMECryptProv.IndexOfText(value, StringDecryptor.DecodeString(1698793470), 941, 932) >= 0)
                              {
                                    value = HelperElement.Concatenate(StringDecryptor.DecodeString(1698793441), value, StringDecryptor.DecodeString4(748154602), 395, 384);
                              }
                              // Names known to CertificateBuilder.LookupValue are replaced by the
                              // mapped text. Unknown names are kept as they are.
                              if (CertificateBuilder.LookupValue(name) != null)
                              {
                                    name = CertificateBuilder.LookupValue(name);
                              }
                              // The accumulated text, a separator piece or NullMarker, the name, a
                              // fixed piece and the value are passed to ExceptionMessageBuilder.Q,
                              // and its result becomes the new accumulated text. The separator is
                              // chosen when StringLengthHelper.Q of the accumulated text is
                              // positive.
                              string[] pieces = new string[5];
                              pieces[0] = path;
                              pieces[1] = StringLengthHelper.Q(path, 964, 961) > 0 ? StringDecryptor.DecodeString2(838501792) : ComponentBase.NullMarker;
                              pieces[2] = name;
                              pieces[3] = StringDecryptor.Decode(1153487846);
                              pieces[4] = value;
                              path = ExceptionMessageBuilder.Q(pieces, 320, 377);
                        }
                  }
                  return path;
            }

            /// <summary>
            /// Reads the key bytes and the algorithm name from acf. It applies BinaryCodec.Protect
            /// with a literal chosen by the FieldNames X or Q match, or no Protect for other
            /// algorithms, and returns the ToText form.
            /// </summary>
            protected internal static string GetMode(Reader reader)
            {
                  byte[] key = reader.Q.Q.acf.JJ();
                  string algorithm = reader.Q.Q.acf.Reader.Q.Q;
                  if (SSLSockFilter.Q(algorithm, FieldNames.X, 87, 28))
                  {
                        key = BinaryCodec.Protect(key, StringDecryptor.DecodeString3(1452861962));
                  }
                  else if (SSLSockFilter.Q(algorithm, FieldNames.Q, 694, 765))
                  {
                        key = BinaryCodec.Protect(key, StringDecryptor.DecryptString3(1537393913));
                  }
                  return BinaryCodec.ToText(key);
            }

            /// <summary>
            /// Maps the same two algorithm matches used by GetMode to FirstToken and SecondToken,
            /// with a literal fallback. FindPath compares its result against those tokens.
            /// </summary>
            protected internal string GetSubject(Reader reader)
            {
                  string algorithm = reader.Q.Q.acf.Reader.Q.Q;
                  if (SSLSockFilter.Q(algorithm, FieldNames.X, 296, 355))
                  {
                        return CryptoSession.FirstToken;
                  }
                  if (SSLSockFilter.Q(algorithm, FieldNames.Q, 301, 358))
                  {
                        return CryptoSession.SecondToken;
                  }
                  return StringDecryptor.DecryptString3(1537393799);
            }

            /// <summary>
            /// Bit length comes from PairedStage.Primary or from the NullElement content. Any other
            /// key element yields 0.
            /// </summary>
            protected internal int GetKeySize(Reader reader)
            {
                  Asn1Element key = reader.Q.Q.acf.active;
                  if (key is PairedStage)
                  {
                        return RoundedBitLength(((PairedStage)key).Primary.Content);
                  }
                  if (key is NullElement)
                  {
                        return RoundedBitLength(((NullElement)key).Content);
                  }
                  return 0;
            }

            /// <summary>
            /// Rounds up to a whole number of bytes, expressed in bits. For example, 1023 bits
            /// gives (1023 + 7) / 8 = 128, and 128 * 8 = 1024. A value of 2048 stays 2048.
            /// </summary>
            private int RoundedBitLength(byte[] data)
            {
                  int bits = new Descriptor(data).L();
                  return (bits + 7) / 8 * 8;
            }

            /// <summary>
            /// The loop starts from StringLengthHelper.Q of the upper-cased text and prepends one
            /// piece per step until the count reaches twice the serial's byte count. For a 3-byte
            /// serial, a Q of 5 gives one prepend, and a Q of 6 or more gives none.
            /// </summary>
            protected internal string ToHex(Reader reader)
            {
                  byte[] serial = reader.Q.Q.acb.Content;
                  string hex = EnvironmentProbe.ToUpperCase(new Descriptor(1, serial).Jr(16), 606, 579);
                  for (int length = StringLengthHelper.Q(hex, 502, 499); length < serial.Length * 2; length++)
                  {
                        hex = FramedStage.Concat(StringDecryptor.DecodeString2(838501835), hex, 369, 372);
                  }
                  return hex;
            }

            /// <summary>
            /// Four recognised values map to fixed literals. Anything else is returned unchanged,
            /// so callers can receive the raw value.
            /// </summary>
            protected internal string GetAlgorithm(Reader reader)
            {
                  string oid = reader.Q.acl.Q.Q;
                  if (SSLSockFilter.Q(oid, FieldNames.Jw, 904, 963))
                  {
                        return StringDecryptor.DecodeString2(838501793);
                  }
                  if (SSLSockFilter.Q(oid, FieldNames.o, 831, 884))
                  {
                        return StringDecryptor.DecodeString(1698793440);
                  }
                  if (SSLSockFilter.Q(oid, FieldNames.J, 726, 669))
                  {
                        return StringDecryptor.DecodeString4(748154621);
                  }
                  if (SSLSockFilter.Q(oid, FieldNames.r, 166, 237))
                  {
                        return StringDecryptor.DecryptText(226261298);
                  }
                  return oid;
            }

            /// <summary>
            /// Builds the same kind of joined text as GetPath, but from the J branch and with
            /// different separator and wrapper literals. Lookups and CollectIssuers treat this text
            /// as the entry's subject.
            /// </summary>
            protected internal string GetSignature(Reader reader)
            {
                  ObjectList sets = reader.Q.Q.J.Q.mj;
                  string subject = ComponentBase.NullMarker;
                  for (int i = 0; i < sets.CountItems(); i++)
                  {
                        ObjectList attributes = ((DocumentNode)sets.GetElement(i)).mj;
                        for (int k = 0; k < attributes.CountItems(); k++)
                        {
                              ParseState attribute = (ParseState)attributes.GetElement(k);
                              string name = attribute.Q.Q;
                              string value;
                              if (attribute.abm.Tag == 30)
                              {
                                    value = BinaryCodec.DecodeSafe(attribute.abm.Content, StringDecryptor.DecryptString(1421193928));
                              }
                              else
                              {
                                    value = BinaryCodec.ToText(attribute.abm.Content);
                              }
                              if (SMIMECryptProv.IndexOfText(value, StringDecryptor.DecodeString4(748154622), 565, 572) >= 0)
                              {
                                    value = HelperElement.Concatenate(StringDecryptor.DecodeString4(748154602), value, StringDecryptor.DecryptText(226261299), 645, 654);
                              }
                              if (CertificateBuilder.LookupValue(name) != null)
                              {
                                    name = CertificateBuilder.LookupValue(name);
                              }
                              string[] pieces = new string[5];
                              pieces[0] = subject;
                              pieces[1] = StringLengthHelper.Q(subject, 777, 780) > 0 ? StringDecryptor.DecodeString(1698793443) : ComponentBase.NullMarker;
                              pieces[2] = name;
                              pieces[3] = StringDecryptor.DecryptString3(1537393912);
                              pieces[4] = value;
                              subject = ExceptionMessageBuilder.Q(pieces, 892, 837);
                        }
                  }
                  return subject;
            }

            /// <summary>
            /// Maps an integer value of 0, 1 or 2 to a literal, and any other value to a default
            /// literal. The cast throws if that element is not an IntegerElement.
            /// </summary>
            protected internal string GetKeyKind(Reader reader)
            {
                  switch (((IntegerElement)reader.Q.Q.Q.Q).Value)
                  {
                  case 0:
                        return StringDecryptor.DecryptString2(2062723284);
                  case 1:
                        return StringDecryptor.DecryptText(226261296);
                  case 2:
                        return StringDecryptor.GetText(1768585053);
                  default:
                        return StringDecryptor.DecodeString(1698793354);
                  }
            }

            /// <summary>
            /// Both arguments are ignored. The result depends only on currentRecord.
            /// </summary>
            public virtual Handle Find(string name, string value)
            {
                  if (currentRecord == null)
                  {
                        return null;
                  }
                  return currentRecord.GetRoot();
            }

            /// <summary>
            /// currentRecord takes precedence: when it is set, entries are not searched at all.
            /// Matching follows BuildMessage's subject rules, where later entries win, substrings
            /// count only before any match, and equal key bytes override.
            /// </summary>
            public virtual Certificate2 Locate(string subject, byte[] keyBytes)
            {
                  if (currentRecord != null)
                  {
                        return currentRecord.GetCursor();
                  }
                  PartInfo match = null;
                  for (int i = 0; i < entries.CountItems(); i++)
                  {
                        PartInfo part = (PartInfo)entries.GetElement(i);
                        if (SSLSockFilter.Q(subject, StringDecryptor.Decode(1153487656), 916, 991))
                        {
                              match = part;
                        }
                        else if (SSLSockFilter.Q(GetSignature(part.Descriptor), subject, 786, 857))
                        {
                              match = part;
                        }
                        else if (match == null && SMIMECryptProv.IndexOfText(GetSignature(part.Descriptor), subject, 505, 496) > -1)
                        {
                              match = part;
                        }
                        if (BinaryCodec.SameBytesCheck(keyBytes, GetKeyBytes(part.Descriptor)))
                        {
                              match = part;
                        }
                  }
                  // Returns null rather than throwing when nothing matched.
                  if (match == null)
                  {
                        return null;
                  }
                  return GetCertificate(match.Descriptor);
            }

            /// <summary>
            /// Builds a Certificate2 from the reader's public key element. PairedStage produces a
            /// two-value KeyPair, and NullElement combines its content with three parameter values.
            /// Other element types give null, and any exception becomes CodecException 280.
            /// </summary>
            protected internal Certificate2 GetCertificate(Reader reader)
            {
                  if (reader == null)
                  {
                        return null;
                  }
                  Certificate2 certificate = null;
                  Asn1Element key = reader.Q.Q.acf.active;
                  try
                  {
                        if (key is PairedStage)
                        {
                              CipherFactory factory = CipherFactory.FromName(StringDecryptor.DecodeString2(838501794));
                              Descriptor modulus = new Descriptor(1, ((PairedStage)key).Primary.Content);
                              Descriptor exponent = new Descriptor(1, ((PairedStage)key).Secondary.Content);
                              certificate = factory.CreateEncoder(new KeyPair(modulus, exponent));
                        }
                        else if (key is NullElement)
                        {
                              DescriptorReader parameters = new DescriptorReader();
                              // The parameters are loaded from the algorithm element's abo bytes.
                              // Their J, X and adt contents supply the three values that join the
                              // key content in KeyQuartet.
                              parameters.C(reader.Q.Q.acf.Reader.abo.JJ());
                              Descriptor publicValue = new Descriptor(1, ((NullElement)key).Content);
                              Descriptor prime = new Descriptor(1, parameters.J.Content);
                              Descriptor subPrime = new Descriptor(1, parameters.X.Content);
                              Descriptor generator = new Descriptor(1, parameters.adt.Content);
                              CipherInput input = new KeyQuartet(publicValue, prime, subPrime, generator);
                              CipherFactory factory = CipherFactory.FromName(StringDecryptor.DecryptText(226261350));
                              certificate = factory.CreateEncoder(input);
                        }
                  }
                  catch (Exception)
                  {
                        throw new CodecException(280, StringDecryptor.DecodeString3(1452861963));
                  }
                  return certificate;
            }

            /// <summary>
            /// The entry search matches Locate's, but a match takes precedence over currentRecord
            /// here. When neither exists, EmptyBytes is still passed through ToText.
            /// </summary>
            public virtual string FindPath(string subject, byte[] keyBytes)
            {
                  PartInfo match = null;
                  for (int i = 0; i < entries.CountItems(); i++)
                  {
                        PartInfo part = (PartInfo)entries.GetElement(i);
                        if (SSLSockFilter.Q(subject, StringDecryptor.DecodeString4(748154497), 654, 709))
                        {
                              match = part;
                        }
                        else if (SSLSockFilter.Q(GetSignature(part.Descriptor), subject, 733, 662))
                        {
                              match = part;
                        }
                        else if (match == null && SMIMECryptProv.IndexOfText(GetSignature(part.Descriptor), subject, 221, 212) > -1)
                        {
                              match = part;
                        }
                        if (BinaryCodec.SameBytesCheck(keyBytes, GetKeyBytes(part.Descriptor)))
                        {
                              match = part;
                        }
                  }
                  byte[] key = ComponentBase.EmptyBytes;
                  Certificate2 certificate = null;
                  string kind = ComponentBase.NullMarker;
                  // The kind is GetSubject of the matched entry. For currentRecord it comes from
                  // its mode, and modes other than 1 and 2 leave NullMarker.
                  if (match != null && match.Descriptor != null)
                  {
                        certificate = GetCertificate(match.Descriptor);
                        kind = GetSubject(match.Descriptor);
                  }
                  else if (currentRecord != null)
                  {
                        certificate = currentRecord.GetCursor();
                        if (currentRecord.GetMode() == 1)
                        {
                              kind = CryptoSession.FirstToken;
                        }
                        else if (currentRecord.GetMode() == 2)
                        {
                              kind = CryptoSession.SecondToken;
                        }
                  }
                  if (certificate != null)
                  {
                        key = certificate.Y();
                  }
                  // Protect is applied only when the kind equals FirstToken or SecondToken. The
                  // two branches use different literals.
                  if (SSLSockFilter.Q(kind, CryptoSession.FirstToken, 242, 185))
                  {
                        key = BinaryCodec.Protect(key, StringDecryptor.DecodeString2(838501795));
                  }
                  else if (SSLSockFilter.Q(kind, CryptoSession.SecondToken, 900, 975))
                  {
                        key = BinaryCodec.Protect(key, StringDecryptor.DecodeString(1698793442));
                  }
                  return BinaryCodec.ToText(key);
            }

            /// <summary>
            /// Any exception, including one thrown while reading or protecting the key, results in
            /// null. A null currentRecord also returns null.
            /// </summary>
            public virtual string ReadText(string name, string value)
            {
                  string text;
                  try
                  {
                        if (currentRecord == null)
                        {
                              return null;
                        }
                        Handle handle = currentRecord.GetRoot();
                        byte[] key = ComponentBase.EmptyBytes;
                        if (handle != null)
                        {
                              key = handle.Y();
                        }
                        // GetCount returns currentRecord's mode here, because currentRecord was
                        // checked just above. Modes other than 1 and 2 skip Protect.
                        switch (GetCount())
                        {
                        case 1:
                              key = BinaryCodec.Protect(key, StringDecryptor.DecodeString3(1452861964));
                              break;
                        case 2:
                              key = BinaryCodec.Protect(key, StringDecryptor.DecryptString3(1537393915));
                              break;
                        }
                        text = BinaryCodec.ToText(key);
                  }
                  catch (Exception)
                  {
                        text = null;
                  }
                  return text;
            }

            /// <summary>
            /// Returns true only when currentRecord exists and its GetRoot is non-null. Exceptions
            /// yield false.
            /// </summary>
            public virtual bool HasRecords(string name)
            {
                  try
                  {
                        if (currentRecord == null)
                        {
                              return false;
                        }
                        return currentRecord.GetRoot() != null;
                  }
                  catch (Exception)
                  {
                        return false;
                  }
            }

            public virtual string GetName(string name)
            {
                  return ComponentBase.NullMarker;
            }

            /// <summary>
            /// Returns currentRecord's mode when it is set. Otherwise it returns 0 for no entries
            /// and -1 when there are only certificate entries.
            /// </summary>
            public virtual int GetCount()
            {
                  if (currentRecord != null)
                  {
                        return currentRecord.GetMode();
                  }
                  if (entries.CountItems() <= 0)
                  {
                        return 0;
                  }
                  return -1;
            }

            /// <summary>
            /// Returns the chosen certificate first, followed by its chain as CollectIssuers finds
            /// it. The result is empty when there are no entries.
            /// </summary>
            public virtual CryptoSession[] ExportItems(string name)
            {
                  ObjectList list = new ObjectList();
                  Reader found = null;
                  for (int i = 0; i < entries.CountItems(); i++)
                  {
                        PartInfo part = (PartInfo)entries.GetElement(i);
                        // There is no break, so the last entry whose Name matches is used.
                        if (SSLSockFilter.Q(part.Name, name, 357, 302))
                        {
                              found = part.Descriptor;
                        }
                  }
                  // When no name matches, the first entry is used, so a non-empty store always
                  // exports something.
                  if (found == null && entries.CountItems() > 0)
                  {
                        found = ((PartInfo)entries.GetElement(0)).Descriptor;
                  }
                  if (found != null)
                  {
                        ListHelper.X(list, new CryptoSession(BinaryCodec.Protect(GetKeyBytes(found), StringDecryptor.GetText(1768585054))), 560, 536);
                        CollectIssuers(GetSignature(found), GetPath(found), list);
                  }
                  return (CryptoSession[])list.ToArray(typeof(CryptoSession));
            }

            /// <summary>
            /// Follows the chain through entries. It stops when subject and issuer match under
            /// SSLSockFilter.Q, or when no entry's GetSignature text matches issuer. Otherwise it
            /// appends the first matching entry and continues from that entry's own subject and
            /// issuer.
            /// </summary>
            private void CollectIssuers(string subject, string issuer, ObjectList chain)
            {
                  if (SSLSockFilter.Q(subject, issuer, 1003, 928))
                  {
                        return;
                  }
                  for (int i = 0; i < entries.CountItems(); i++)
                  {
                        PartInfo part = (PartInfo)entries.GetElement(i);
                        string entrySubject = GetSignature(part.Descriptor);
                        if (SSLSockFilter.Q(issuer, entrySubject, 578, 521))
                        {
                              ListHelper.X(chain, new CryptoSession(BinaryCodec.Protect(GetKeyBytes(part.Descriptor), StringDecryptor.Decode(1153487847))), 772, 812);
                              // Only the first entry whose subject matches is followed, and the
                              // return ends this level after the recursive call.
                              CollectIssuers(GetSignature(part.Descriptor), GetPath(part.Descriptor), chain);
                              return;
                        }
                  }
            }

            /// <summary>
            /// Reports every entry in list order with the same literal passed to Protect and a
            /// false flag. Neither currentRecord nor payload is reported.
            /// </summary>
            public virtual void WriteTo(CertStoreCollector collector)
            {
                  for (int i = 0; i < entries.CountItems(); i++)
                  {
                        Reader reader = ((PartInfo)entries.GetElement(i)).Descriptor;
                        collector.LogCertificateFlag(BinaryCodec.Protect(GetKeyBytes(reader), StringDecryptor.DecodeString3(1452861965)), GetSignature(reader), GetPath(reader), ToHex(reader), false);
                  }
            }

            /// <summary>
            /// This and each remaining CertExporter operation below, apart from the two static
            /// helpers, throws 702 with its own message. The store cannot be changed through this
            /// interface.
            /// </summary>
            public virtual void Submit(string name, int mode, int flags, CryptoSession session, SessionSettings settings, ObjectList options, string label, int index)
            {
                  throw new CodecException(702, StringDecryptor.DecodeString3(1452861966));
            }

            public virtual void Update(string name, string value)
            {
                  throw new CodecException(702, StringDecryptor.GetText(1768585055));
            }

            public virtual void Append(string name, string value, string label, int index)
            {
                  throw new CodecException(702, StringDecryptor.DecodeString2(838501796));
            }

            public virtual void Apply(byte[] data, string name, string value, int index)
            {
                  throw new CodecException(702, StringDecryptor.DecryptText(226261297));
            }

            public virtual void Store(string name, int mode, int flags, CryptoSession session, SessionSettings settings, ObjectList options, string label, int index)
            {
                  throw new CodecException(702, StringDecryptor.DecryptString3(1537393914));
            }

            public virtual string Fetch(byte[] data, long offset, int length)
            {
                  throw new CodecException(702, StringDecryptor.DecryptString2(2062723275));
            }

            public virtual IntPtr GetHandleSize()
            {
                  throw new CodecException(702, StringDecryptor.DecodeString4(748154623));
            }

            public virtual void SetHandle(IntPtr handle)
            {
                  throw new CodecException(702, StringDecryptor.Decode(1153487844));
            }

            /// <summary>
            /// Returns encoding.CodePage. The key and check values have no effect on the result.
            /// </summary>
            internal static int GetCodePage(Encoding encoding, int key, int check)
            {
                  return encoding.CodePage;
            }

            /// <summary>
            /// Writes one line through TextWriter.WriteLine with format and args. The key and check
            /// values do not affect the output.
            /// </summary>
            internal static void WriteFormatted(TextWriter writer, string format, object[] args, int key, int check)
            {
                  writer.WriteLine(format, args);
            }
      }
}

/*
 * Generates an RSA or DSA key pair, builds a certificate for it and packs both into one
 * password-protected container; helpers parse name text, format timestamps, hash data, read files
 * and export key parameters. CreateSignature drives the main path: it builds the private key
 * record, encrypts it under a password-derived key, fills the certificate body from parsed subject
 * and issuer names, signs it with the issuer's key or the new key, encrypts the certificate bags
 * and seals the result with a MAC. ParseElements and ResolveAlias read the shared ObjectTable, and
 * EnsureEncoded reads KeyWriter, so both must be assigned before those calls. Read, cipher and MAC
 * failures are raised as CodecException with codes 303, 305, 271 or 222.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace App.Text {
	internal sealed partial class CertificateBuilder {
		
		public static int[] IndexTable;
		
		public static String[] NameTable;
		
		public static String KeyName;
		public static String ValueText;
		
		public static String HashAlgorithmName;
		public static String LastError;
		public static String ContentType;
		public static String EncodedKey;
		
		/// <summary>
		/// EnsureEncoded calls Jw on this object, so it must be assigned before that call.
		/// </summary>
		public static AlgorithmInfo KeyWriter;
		public static AlgorithmInfo KeyReader;
		
		public static AlgorithmInfo KeyFormatter;
		
		/// <summary>
		/// Keys are stored as identifiers and values as short names: ResolveAlias searches the
		/// values and returns the matching key, and LookupValue goes from key to value.
		/// </summary>
		protected internal static Hashtable ObjectTable;
		
		public static String LookupValue(String key) {
			String c = (String) HashtableAccessor.H(ObjectTable, key);
			return c;
		}
		
		/// <summary>
		/// Splits comma-separated name=value text into one node per element. Example
		/// "CN=Bob,O=\"x,y\"" gives CN with Bob, then O with x,y, because the comma inside quotes
		/// is kept. Empty text gives an empty document.
		/// </summary>
		public static ParsedDocument ParseElements(String text) {
			ParsedDocument document = new ParsedDocument();
			TextBuilder name = new TextBuilder();
			TextBuilder value = new TextBuilder();
			bool readingName = true;
			bool inQuotes = false;
			bool complete = false;
			int index = 0;
			
			while (index < StringLengthHelper.Q(text, 640, 645)) {
				char ch = NetworkHelpers.GetCharAt(text, index, 322, 289);
				// While a name is being read, spaces are dropped and the first '=' switches to the
				// value, so " CN =Bob" still yields the name CN.
				if (readingName) {
					if (ch == '=') {
						readingName = false;
					} else if (ch != ' ') {
						name.Append(ch);
					}
					index++;
					continue;
				}
				
				// Quote marks are not kept; they only decide whether a comma ends the element or
				// becomes part of the value.
				if (inQuotes) {
					if (ch == '"') {
						inQuotes = false;
					} else {
						value.Append(ch);
					}
				} else if (ch == '"') {
					inQuotes = true;
				} else if (ch == ',') {
					// A comma outside quotes emits the element now and starts reading the next
					// name; a space after the comma is dropped by the name branch.
					readingName = true;
					complete = true;
				} else {
					value.Append(ch);
				}
				
				// The last character only completes an element on the value branch, so text ending
				// while a name is read, such as "CN=Bob,O", emits only CN.
				if (index == StringLengthHelper.Q(text, 766, 763) - 1) {
					complete = true;
				}
				
				if (complete) {
					ParseState state = new ParseState();
					// Short names found in ObjectTable are replaced by their key; unknown names
					// are stored unchanged.
					String oid = ResolveAlias(name.ToText());
					state.Q.Oid = oid;
					state.abm.Tag = GetValueTag(oid);
					state.abm.Content = BinaryCodec.EncodeKey(value.ToText());
					DocumentNode node = new DocumentNode();
					node.Add(state);
					document.Add(node);
					
					// Fresh builders keep one element's characters from leaking into the next.
					complete = false;
					name = new TextBuilder();
					value = new TextBuilder();
				}
				index++;
			}
			
			return document;
		}
		
		/// <summary>
		/// Hashtable enumeration order is not defined, so when two keys share the same value,
		/// either key may be returned.
		/// </summary>
		private static String ResolveAlias(String name) {
			IEnumerator keys = HashtableAccessor.Ju(ObjectTable);
			while (keys.MoveNext()) {
				String key = (String) keys.Current;
				if (SSLSockFilter.Q(name, (String) HashtableAccessor.H(ObjectTable, key), 14, 69)) {
					return key;
				}
			}
			return name;
		}
		
		/// <summary>
		/// Returns ASN.1 string tag 22 (IA5String) for the four listed identifiers and 19
		/// (PrintableString) for every other one.
		/// </summary>
		private static int GetValueTag(String oid) {
			if (SSLSockFilter.Q(oid, FieldNames.XX, 544, 619)
				|| SSLSockFilter.Q(oid, FieldNames.Xa, 197, 142)
				|| SSLSockFilter.Q(oid, FieldNames.XJ, 87, 28)
				|| SSLSockFilter.Q(oid, FieldNames.p, 553, 610)) {
				return 22;
			}
			return 19;
		}
		
		/// <summary>
		/// The year 2050 splits the two formats; 2049 uses the second branch, 2050 and later the
		/// first.
		/// </summary>
		public static String FormatTimestamp(DateTime time) {
			String formatted;
			if (PayloadDecoder.Q(ref time, 895, 853) >= 2050) {
				formatted = FramedStage.Concat(time.ToString(StringDecryptor.DecryptString2(2062723298), (IFormatProvider) CompatHelper.GetInvariantFormat(747, 711)), StringDecryptor.DecodeString3(1452861998), 580, 577);
			} else {
				formatted = FramedStage.Concat(time.ToString(StringDecryptor.Decode(1153487617), (IFormatProvider) CompatHelper.GetInvariantFormat(868, 840)), StringDecryptor.DecodeString2(838501789), 1012, 1009);
			}
			return formatted;
		}
		
		/// <summary>
		/// Returns the parameters boxed as object, or null when the session has neither key;
		/// callers unbox it to RSAParameters.
		/// </summary>
		public static Object ExportRsaParameters(CryptoSession session) {
			IPathPair privateKey = (IPathPair) (Object) session.GetRecord();
			IKeyPair publicKey = (IKeyPair) (Object) session.GetResult();
			if (privateKey == null && publicKey == null) {
				return null;
			}
			
			RSAParameters f = new RSAParameters();
			// A non-empty signature value from the session selects the public part, modulus and
			// exponent.
			if (StringLengthHelper.Q(session.GetSignature(), 256, 261) > 0) {
				f.Modulus = ToBytes(publicKey.b());
				f.Exponent = ToBytes(publicKey.p());
			}
			
			// The private part runs second, so its modulus overwrites the public one when both
			// apply.
			if (session.CheckFlag()) {
				f.Modulus = ToBytes(privateKey.b());
				f.D = ToBytes(privateKey.w());
				// The exponent and CRT values are filled only when the private key also implements
				// IPathSet; otherwise they keep the public values or stay null.
				if (privateKey is IPathSet) {
					IPathSet crt = (IPathSet) (Object) privateKey;
					f.Exponent = ToBytes(crt.u());
					f.P = ToBytes(crt.L());
					f.Q = ToBytes(crt.H());
					f.DP = ToBytes(crt.C());
					f.DQ = ToBytes(crt.T());
					f.InverseQ = ToBytes(crt.E());
				}
			}
			
			return f;
		}
		
		/// <summary>
		/// Same pattern as ExportRsaParameters: Y comes from the public key, X from the private
		/// key, and null is returned when both keys are absent.
		/// </summary>
		public static Object ExportDsaParameters(CryptoSession session) {
			IDecodedEntry privateKey = (IDecodedEntry) (Object) session.GetRecord();
			IEncodedEntry publicKey = (IEncodedEntry) (Object) session.GetResult();
			if (privateKey == null && publicKey == null) {
				return null;
			}
			
			DSAParameters f = new DSAParameters();
			IKeySet primes = null;
			if (StringLengthHelper.Q(session.GetSignature(), 138, 143) > 0) {
				f.Y = ToBytes(publicKey.m());
				primes = publicKey.K();
			}
			
			// Because it runs last, the private key's domain values replace those taken from the
			// public key.
			if (session.CheckFlag()) {
				f.X = ToBytes(privateKey.g());
				primes = privateKey.K();
			}
			
			if (primes != null) {
				f.P = ToBytes(primes.I());
				f.G = ToBytes(primes.v());
				f.Q = ToBytes(primes.N());
			}
			
			return f;
		}
		
		/// <summary>
		/// Lets the export methods pass absent components through as null instead of calling C on
		/// null.
		/// </summary>
		private static byte[] ToBytes(Descriptor value) {
			if (value == null) {
				return null;
			}
			return value.C();
		}
		
		/// <summary>
		/// Reads a whole file into a buffer sized from CryptBlockReader, raising CodecException 303
		/// when opening fails and 305 when reading fails or ends early.
		/// </summary>
		public static byte[] ReadFileBytes(String path)
		{
			String text;
			FileReadStream stream = null;
			try
			{
				stream = new FileReadStream(path);
			}
			catch (IOException)
			{
				text = HelperElement.Concatenate(StringDecryptor.DecryptString3(1537393897), path, StringDecryptor.DecodeString3(1452861999), 557, 550);
				throw new CodecException(303, text);
			}
			CryptBlockReader info = new CryptBlockReader(path);
			// The buffer length is fixed before reading, so a file that grows meanwhile is read
			// only up to this size.
			byte[] buffer = new byte[(int)info.Xr()];
			int read = 0;
			int total = 0;
			try
			{
				// Stops when a read returns zero or the buffer is full; total counts bytes placed
				// so far.
				while ((read = stream.X(buffer, total, buffer.Length - total)) > 0 && total < buffer.Length)
				{
					total += read;
				}
			}
			catch (IOException)
			{
				throw new CodecException(305, HelperElement.Concatenate(StringDecryptor.DecryptText(226261261), path, StringDecryptor.DecodeString(1698793412), 862, 853));
			}
			finally
			{
				try
				{
					// The stream is closed on every path; errors from closing are ignored so they
					// cannot hide the read result or an earlier exception.
					stream.JK();
				}
				catch (IOException)
				{
				}
			}
			// A file shorter than the expected size raises 305 instead of returning a partly zero
			// buffer.
			if (total < buffer.Length)
			{
				text = HelperElement.Concatenate(StringDecryptor.Decode(1153487630), path, StringDecryptor.DecryptText(226261258), 649, 642);
				throw new CodecException(305, text);
			}
			return buffer;
		}
		
		/// <summary>
		/// Null and empty input both return the same fixed text without hashing.
		/// </summary>
		public static String ComputeDigest(String algorithm, byte[] data)
		{
			String text;
			if (data == null)
			{
				text = StringDecryptor.DecodeString2(838501840);
			}
			else
			{
				if (data.Length == 0)
				{
					text = StringDecryptor.DecodeString2(838501840);
				}
				else
				{
					byte[] digest = ComponentBase.EmptyBytes;
					// Any error from creating or running the hash is swallowed, leaving digest
					// empty, so the returned text then encodes zero bytes.
					try
					{
						HashAlgorithm hash = HashFactory.a(algorithm, 155, 227);
						digest = AesHelper.Q(hash, data, 634, 583);
					}
					catch (Exception)
					{
					}
					text = BinaryCodec.ToText(BinaryCodec.EncodeRange(8, digest, 0, digest.Length));
				}
			}
			return text;
		}
		
		/// <summary>
		/// Parses data as text through KeyWriter; when the parsed store reports Jm true, item 9 is
		/// read and passed through PrependZeroIfNeeded, otherwise the input array is returned
		/// unchanged.
		/// </summary>
		protected internal static byte[] EnsureEncoded(byte[] data) {
			byte[] c;
			
			CertificateStore store = KeyWriter.Jw(BinaryCodec.DecodePlatformText(data));
			if (store.Jm()) {
				c = PrependZeroIfNeeded(BinaryCodec.ReadKeyBytes(store.Jp(9)));
			} else {
				c = data;
			}
			
			return c;
		}
		
		public static byte[] PrependZeroIfNeeded(byte[] data) {
			// Bytes that BinaryCodec.IsAscii accepts are returned as they are; all others go
			// through RunDecode.
			if (!BinaryCodec.IsAscii(data)) {
				data = BinaryCodec.RunDecode(1, data);
			}
			return data;
		}
		
		/// <summary>
		/// A null algorithm, or one matching the first decoded name, returns data untouched; any
		/// other name outside the two accepted ones raises CodecException 271.
		/// </summary>
		public static byte[] EncryptBlock(byte[] data, String password, String algorithm, byte[] iv, bool derive)
		{
			if (algorithm == null || BinaryCodec.TextEquals(algorithm, StringDecryptor.Decode(1153487631)))
			{
				return data;
			}
			
			SymmetricAlgorithm symmetricAlgorithm = null;
			byte[] key = null;
			byte[] derivedIv = null;
			String text;
			if (!SSLSockFilter.Q(algorithm, StringDecryptor.Decode(1153487628), 150, 221)
				&& !SSLSockFilter.Q(algorithm, StringDecryptor.DecodeString3(1452861984), 682, 737))
			{
				text = HelperElement.Concatenate(StringDecryptor.DecryptString(1421193954), algorithm, StringDecryptor.DecryptString3(1537393896), 230, 237);
				throw new CodecException(271, text);
			}
			
			// The key is always 24 bytes; when derive is true, the new 8-byte derivedIv array is
			// passed in place of iv.
			key = new byte[24];
			if (derive)
			{
				derivedIv = new byte[8];
			}
			try
			{
				symmetricAlgorithm = CryptoUtil.CreateSymmetricAlgorithm(StringDecryptor.DecodeString2(838501790));
			}
			catch (Exception ex)
			{
				throw new CodecException(271, CodecException.Jp(ex));
			}
			CryptoUtil.SetCipherMode(symmetricAlgorithm, CipherMode.CBC);
			// With no padding, data length must be a whole number of cipher blocks, or
			// TransformFinalBlock throws, which is rethrown as CodecException 271.
			CryptoUtil.SetPaddingMode(symmetricAlgorithm, PaddingMode.None);
			try
			{
				AesEngine engine = new AesEngine();
				engine.b(password);
				engine.p(iv);
				engine.Q(0, key, (byte[]) null, derive);
				// The key is filled by engine.Q from the password and iv before the transform is
				// created from it.
				ICryptoTransform cryptoTransform = XteaBlockCodec.CreateDecryptorFrom(symmetricAlgorithm, key, derive ? derivedIv : iv, 170, 152);
				data = cryptoTransform.TransformFinalBlock(data, 0, data.Length);
			}
			catch (Exception ex2)
			{
				text = HelperElement.Concatenate(StringDecryptor.DecryptText(226261259), CodecException.Jp(ex2), StringDecryptor.DecryptString2(2062723224), 998, 1005);
				throw new CodecException(271, text);
			}
			return data;
		}
		
		/// <summary>
		/// Each integer goes through EnsurePositive, so every component must be non-null and
		/// non-empty; the record is then wrapped with version 0 and the FieldNames.X identifier.
		/// </summary>
		private static EnvelopeWriter BuildRsaKey(RSAParameters parameters) {
			SettingsRecord c = new SettingsRecord();
			((IntegerElement) c.Q).Value = 0;
			c.adp.Content = EnsurePositive( parameters.Modulus );
			c.J.Content = EnsurePositive( parameters.Exponent );
			c.X.Content = EnsurePositive( parameters.D );
			c.adq.Content = EnsurePositive( parameters.P );
			c.r.Content = EnsurePositive( parameters.Q );
			c.o.Content = EnsurePositive( parameters.DP );
			c.F.Content = EnsurePositive( parameters.DQ );
			c.d.Content = EnsurePositive( parameters.InverseQ );
			((Asn1Element) c.adr).LengthKnown = false;
			
			EnvelopeWriter f = new EnvelopeWriter();
			((IntegerElement) f.Q).Value = 0;
			((DecoderBase) f.abf).Q.Oid = FieldNames.X;
			f.abg.Content = c.GetEncoded();
			((Asn1Element) f.abh).LengthKnown = true;
			
			return f;
		}
		
		/// <summary>
		/// Domain values G, P and Q go into the algorithm parameters, while only the private value
		/// X is encoded into the key content.
		/// </summary>
		private static EnvelopeWriter BuildDsaKey(DSAParameters parameters)
		{
			DescriptorReader domain = new DescriptorReader();
			domain.adt.Content = EnsurePositive(parameters.G);
			domain.J.Content = EnsurePositive(parameters.P);
			domain.X.Content = EnsurePositive(parameters.Q);
			
			BufferFinalizer privateValue = new BufferFinalizer();
			privateValue.Content = EnsurePositive(parameters.X);
			
			EnvelopeWriter result = new EnvelopeWriter();
			((IntegerElement) result.Q).Value = 0;
			((DecoderBase) result.abf).Q.Oid = FieldNames.Q;
			result.abf.abo = domain;
			result.abg.Content = privateValue.GetEncoded();
			((Asn1Element) result.abh).LengthKnown = true;
			return result;
		}
		
		/// <summary>
		/// Returns the encoded container bytes; extensions must be non-null, and issuer, when
		/// given, supplies the issuer name, signing key and chain.
		/// </summary>
		public static byte[] CreateSignature(String subject, int serialNumber, String password, int validDays, CryptoSession issuer, SessionSettings settings, ObjectList extensions, int keySize)
		{
			AsymmetricAlgorithm keyPair = null;
			EnvelopeWriter keyInfo = null;
			RSAParameters rsaParameters = new RSAParameters();
			DSAParameters dsaParameters = new DSAParameters();
			String keyAlgorithm = FieldNames.X;
			
			// The key type follows the issuer's domain first; the settings secret is checked only
			// when there is no issuer or the issuer does not match.
			if (issuer != null && SSLSockFilter.Q(issuer.GetDomain(), CryptoSession.SecondToken, 149, 222))
			{
				keyAlgorithm = FieldNames.Q;
			}
			else if (settings != null && SSLSockFilter.Q(settings.GetSecret(), CryptoSession.SecondToken, 670, 725))
			{
				keyAlgorithm = FieldNames.Q;
			}
			
			if (SSLSockFilter.Q(keyAlgorithm, FieldNames.X, 816, 891))
			{
				keyPair = new CustomRsa();
				HmacVariantA.SetKeySize(keyPair, keySize, 146, 132);
				// true exports the private parameters, which the shrouded key bag needs.
				rsaParameters = HeaderStage.ExportRsaParameters((CustomRsa) keyPair, true, 572, 631);
				keyInfo = BuildRsaKey(rsaParameters);
			}
			else if (SSLSockFilter.Q(keyAlgorithm, FieldNames.Q, 192, 139))
			{
				keyPair = new DsaAdapter();
				HmacVariantA.SetKeySize(keyPair, keySize, 263, 273);
				dsaParameters = ((DsaAdapter) keyPair).d(true);
				keyInfo = BuildDsaKey(dsaParameters);
			}
			
			ListHelper pbeParameters = new ListHelper();
			// An 8-byte random salt with 2000 iterations feeds the password-based cipher for the
			// key bag.
			byte[] salt = CryptoUtil.GenerateRandomBytes(8);
			CryptoUtil.FillRandomBytes(salt);
			pbeParameters.Q.Content = salt;
			pbeParameters.abk.Value = 2000;
			
			PayloadDecoder shroudedKey = new PayloadDecoder();
			((HashHelper) shroudedKey).Q.Q.Oid = FieldNames.g;
			((HashHelper) shroudedKey).Q.abo = pbeParameters;
			// FieldNames.g selects a 192-bit key in ApplyCipher.
			shroudedKey.abj.Content = ApplyCipher(keyInfo.GetEncoded(), FieldNames.g, pbeParameters.Q.Content, pbeParameters.abk.Value, password);
			
			ShortWriter localKeyId = new ShortWriter();
			localKeyId.G.Oid = FieldNames.I;
			ValueElement keyIdValue = new ValueElement();
			// The fixed value 16777216 (0x01000000) is the shared local key id; the same attribute
			// object is later attached to the first certificate bag, pairing key and certificate.
			keyIdValue.Content = BinaryCodec.IntToFourBytes(16777216);
			((WaitEventHelper) localKeyId).Q.Add(keyIdValue);
			
			ShortWriter friendlyName = new ShortWriter();
			friendlyName.G.Oid = FieldNames.E;
			String name = ComponentBase.NullMarker;
			System.Random random = new System.Random();
			// Builds a friendly name from 18 values drawn by NextRandom(random, 0, 9), appended to
			// NullMarker.
			for (int i = 0; i < 18; i++)
			{
				name = EnvironmentProbe.JoinValues(name, (object) NamedReader.NextRandom(random, 0, 9, 215, 190), 855, 842);
			}
			Asn1Element nameValue = new Asn1Element();
			// ASN.1 tag 30 is BMPString.
			nameValue.SetTag(30);
			nameValue.Content = BinaryCodec.ReadProtectedFile(name, StringDecryptor.DecodeString(1698793415));
			((WaitEventHelper) friendlyName).Q.Add(nameValue);
			
			SecureSession keyBag = new SecureSession();
			((ObjectIdentifierElement) keyBag.Header).Oid = FieldNames.JJ;
			keyBag.Payload.Q = shroudedKey;
			keyBag.Footer.Add(localKeyId);
			keyBag.Footer.Add(friendlyName);
			ServerRecordList keyBags = new ServerRecordList();
			keyBags.Add(keyBag);
			HeaderStage keyBagsContent = new HeaderStage();
			// The key bags are encoded to bytes here, so later changes to pbeParameters do not
			// alter them.
			keyBagsContent.Content = keyBags.GetEncoded();
			RecordStage keyContentInfo = new RecordStage();
			((ObjectIdentifierElement) keyContentInfo.inner).Oid = FieldNames.F;
			keyContentInfo.buffer.Q = keyBagsContent;
			
			IntegerElement version = new IntegerElement();
			// ASN.1 version value 2 marks an X.509 version 3 certificate.
			version.Value = 2;
			SessionCodec certificate = new SessionCodec();
			certificate.Codec.Q.Q = version;
			certificate.Codec.acb.Content = new Descriptor(1, BinaryCodec.IntToFourBytes(serialNumber)).C();
			// With no issuer, the issuer name equals the subject, giving a self-signed
			// certificate.
			if (issuer != null)
			{
				certificate.Codec.acd.Q = ParseElements(issuer.GetHostName());
			}
			else
			{
				certificate.Codec.acd.Q = ParseElements(subject);
			}
			// Start and end times come from separate ListHelper.r calls; the end adds validDays
			// through ArrayCopier.Q.
			certificate.Codec.ace.Q.Text = FormatTimestamp(ListHelper.r(218, 213));
			StringElement notAfter = certificate.Codec.ace.J;
			DateTime now = ListHelper.r(216, 215);
			notAfter.Text = FormatTimestamp(ArrayCopier.Q(ref now, validDays, 1014, 901));
			certificate.Codec.J.Q = ParseElements(subject);
			
			byte[] encoded = null;
			if (SSLSockFilter.Q(keyAlgorithm, FieldNames.X, 883, 824))
			{
				rsaParameters = HeaderStage.ExportRsaParameters((CustomRsa) keyPair, false, 934, 1005);
				PairedStage publicKey = new PairedStage();
				publicKey.Secondary.Content = rsaParameters.Exponent;
				publicKey.Primary.Content = rsaParameters.Modulus;
				encoded = publicKey.GetEncoded();
				// The extra leading zero byte is the BIT STRING count of unused bits.
				byte[] keyBits = new byte[encoded.Length + 1];
				ArrayCopier.d(encoded, 0, keyBits, 1, encoded.Length);
				certificate.Codec.acf.Reader.Q.Oid = FieldNames.X;
				certificate.Codec.acf.Trailer.Content = keyBits;
				certificate.Codec.acc.Q.Oid = FieldNames.o;
			}
			else if (SSLSockFilter.Q(keyAlgorithm, FieldNames.Q, 46, 101))
			{
				// false exports only the public parameters; the domain values are carried in the
				// algorithm parameters beside Y.
				dsaParameters = ((DsaAdapter) keyPair).d(false);
				DescriptorReader domain = new DescriptorReader();
				domain.adt.Content = EnsurePositive(dsaParameters.G);
				domain.J.Content = EnsurePositive(dsaParameters.P);
				domain.X.Content = EnsurePositive(dsaParameters.Q);
				NullElement publicValue = new NullElement();
				publicValue.Content = EnsurePositive(dsaParameters.Y);
				encoded = publicValue.GetEncoded();
				byte[] keyBits = new byte[encoded.Length + 1];
				ArrayCopier.d(encoded, 0, keyBits, 1, encoded.Length);
				certificate.Codec.acf.Reader.Q.Oid = FieldNames.Q;
				certificate.Codec.acf.Trailer.Content = keyBits;
				certificate.Codec.acf.Reader.abo = domain;
				certificate.Codec.acc.Q.Oid = FieldNames.J;
			}
			
			// The extension block is emitted only when at least one extension exists; each item's
			// name becomes the identifier and its payload the content.
			if (extensions.CountItems() > 0)
			{
				certificate.Codec.X.LengthKnown = true;
				Collection2 extensionList = new Collection2();
				for (int i = 0; i < extensions.CountItems(); i++)
				{
					PowerShellServer.core.NamedBuffer extension = (PowerShellServer.core.NamedBuffer) extensions.GetElement(i);
					String oid = extension.GetName();
					Node node = new Node();
					node.Q.Oid = oid;
					node.adm.Content = extension.GetPayload();
					node.adl.LengthKnown = false;
					extensionList.Add(node);
				}
				certificate.Codec.X.Content = extensionList.GetEncoded();
			}
			
			if (issuer != null)
			{
				// Status 1 signs with the issuer's RSA key and SHA-1, status 2 with the issuer's
				// DSA key.
				if (issuer.GetStatus() == 1)
				{
					certificate.HeaderWriter.Q.Oid = FieldNames.o;
					RSAParameters issuerKey = (RSAParameters) ExportRsaParameters(issuer);
					CustomRsa rsa = new CustomRsa();
					FileReadStream.ImportRsaParameters(rsa, issuerKey, 428, 455);
					encoded = rsa.EncryptWithHash(certificate.Codec.GetEncoded(), new Sha1Hash());
				}
				else if (issuer.GetStatus() == 2)
				{
					certificate.HeaderWriter.Q.Oid = FieldNames.J;
					DSAParameters issuerKey = (DSAParameters) ExportDsaParameters(issuer);
					DsaAdapter dsa = new DsaAdapter();
					dsa.Y(issuerKey);
					byte[] rs = dsa.b(certificate.Codec.GetEncoded());
					FrameCodec2 dsaSignature = new FrameCodec2();
					// The DSA output is split into r from bytes 0 to 19 and s from bytes 20 to 39,
					// so 40 bytes are expected.
					dsaSignature.HeaderStage.Content = BinaryCodec.Slice(rs, 0, 20);
					dsaSignature.BodyStage.Content = BinaryCodec.Slice(rs, 20, 20);
					encoded = dsaSignature.GetEncoded();
				}
			}
			else if (SSLSockFilter.Q(keyAlgorithm, FieldNames.X, 323, 264))
			{
				certificate.HeaderWriter.Q.Oid = FieldNames.o;
				encoded = ((CustomRsa) keyPair).EncryptWithHash(certificate.Codec.GetEncoded(), new Sha1Hash());
			}
			else if (SSLSockFilter.Q(keyAlgorithm, FieldNames.Q, 276, 351))
			{
				certificate.HeaderWriter.Q.Oid = FieldNames.J;
				byte[] rs = ((DsaAdapter) keyPair).b(certificate.Codec.GetEncoded());
				FrameCodec2 dsaSignature = new FrameCodec2();
				dsaSignature.HeaderStage.Content = BinaryCodec.Slice(rs, 0, 20);
				dsaSignature.BodyStage.Content = BinaryCodec.Slice(rs, 20, 20);
				encoded = dsaSignature.GetEncoded();
			}
			
			// The leading zero byte again holds the BIT STRING unused-bit count.
			byte[] signatureBits = new byte[encoded.Length + 1];
			ArrayCopier.d(encoded, 0, signatureBits, 1, encoded.Length);
			certificate.TrailerWriter.Content = signatureBits;
			ValueNode certificateValue = new ValueNode();
			certificateValue.Content = certificate.GetEncoded();
			ServerRecordList certificateBags = new ServerRecordList();
			// Only the new certificate carries the local key id; chain certificates get no
			// attribute.
			AddCertificateBag(certificateBags, localKeyId, certificateValue);
			if (issuer != null)
			{
				// Each chain certificate is added as raw bytes after the new one.
				CryptoSession[] chain = issuer.BuildSessions();
				for (int i = 0; i < chain.Length; i++)
				{
					ValueNode chainValue = new ValueNode();
					chainValue.Content = chain[i].GetRawBytes();
					AddCertificateBag(certificateBags, null, chainValue);
				}
			}
			
			// A fresh salt for the certificate bags; pbeParameters is the object the shrouded key
			// also references, which is why the key bags were encoded earlier.
			CryptoUtil.FillRandomBytes(salt);
			pbeParameters.Q.Content = salt;
			AttributeNode encryptedData = new AttributeNode();
			((IntegerElement) encryptedData.Q).Value = 0;
			((ObjectIdentifierElement) encryptedData.adk.Q).Oid = FieldNames.F;
			encryptedData.adk.abt.Q.Oid = FieldNames.z;
			encryptedData.adk.abt.abo = pbeParameters;
			// FieldNames.z selects a 40-bit key in ApplyCipher.
			encryptedData.adk.abu.Content = ApplyCipher(certificateBags.GetEncoded(), FieldNames.z, pbeParameters.Q.Content, pbeParameters.abk.Value, password);
			RecordStage certificateContentInfo = new RecordStage();
			((ObjectIdentifierElement) certificateContentInfo.inner).Oid = FieldNames.b;
			certificateContentInfo.buffer.Q = encryptedData;
			
			ClientRecordList authenticatedSafe = new ClientRecordList();
			authenticatedSafe.Add(keyContentInfo);
			authenticatedSafe.Add(certificateContentInfo);
			
			FrameCodec macData = new FrameCodec();
			macData.Primary.Q.Q.Oid = FieldNames.Jp;
			macData.Primary.Q.abo.SetLengthKnown(false);
			// The MAC uses its own 20-byte random salt.
			salt = new byte[20];
			CryptoUtil.FillRandomBytes(salt);
			macData.Body.Content = salt;
			macData.Primary.adh.Content = ComputeMac(authenticatedSafe.GetEncoded(), salt, password);
			macData.Control.SetLengthKnown(false);
			
			FrameWriter pfx = new FrameWriter();
			((IntegerElement) pfx.Header).Value = 3;
			((ObjectIdentifierElement) pfx.Body.inner).Oid = FieldNames.F;
			pfx.Body.buffer.Q = new ValueElement(authenticatedSafe.GetEncoded());
			pfx.Trailer = macData;
			return pfx.GetEncoded();
		}
		
		/// <summary>
		/// Derives a key of keyBits/8 bytes and an 8-byte IV from salt and password, then
		/// dispatches on algorithm. Example: FieldNames.g gives 192 bits, so 24 key bytes;
		/// FieldNames.z gives 40 bits, so 5 bytes.
		/// </summary>
		private static byte[] ApplyCipher(byte[] data, String algorithm, byte[] salt, int iterations, String password) {
			int keyBits = 40;
			if (SSLSockFilter.Q(algorithm, FieldNames.v, 605, 534)) {
				keyBits = 128;
			} else if (SSLSockFilter.Q(algorithm, FieldNames.K, 976, 923)) {
				keyBits = 40;
			} else if (SSLSockFilter.Q(algorithm, FieldNames.g, 698, 753)) {
				keyBits = 192;
			} else if (SSLSockFilter.Q(algorithm, FieldNames.m, 14, 69)) {
				keyBits = 128;
			} else if (SSLSockFilter.Q(algorithm, FieldNames.s, 597, 542)) {
				keyBits = 128;
			} else if (SSLSockFilter.Q(algorithm, FieldNames.z, 933, 1006)) {
				keyBits = 40;
			}
			
			// The deriver takes the salt, a fixed decoded purpose string and the password before
			// any output is requested.
			StreamWriter deriver = new StreamWriter();
			deriver.w(salt);
			deriver.b( StringDecryptor.DecodeString3(1452862025) );
			deriver.p(password);
			
			try {
				byte[] key = deriver.X(iterations, keyBits / 8);
				byte[] iv = deriver.a(iterations, 8);
				// This branch uses only the key; the IV is derived but not passed.
				if (SSLSockFilter.Q(algorithm, FieldNames.v, 799, 852) || SSLSockFilter.Q(algorithm, FieldNames.K, 398, 453)) {
					return CharsetConverter.WrapKey(data, key);
				}
				if (SSLSockFilter.Q(algorithm, FieldNames.g, 976, 923) || SSLSockFilter.Q(algorithm, FieldNames.m, 257, 330)) {
					return Decryptor.DecryptAes(data, key, iv);
				}
				if (SSLSockFilter.Q(algorithm, FieldNames.s, 677, 750) || algorithm.Equals(FieldNames.z)) {
					return ListRemover.X(data, key, iv, keyBits);
				}
				// An unlisted algorithm keeps 40 bits but returns an empty array.
				return ComponentBase.EmptyBytes;
			} catch (System.Exception) {
				throw new CodecException(271, StringDecryptor.DecodeString(1698793414));
			}
		}
		
		/// <summary>
		/// Makes an unsigned big-endian value safe as a positive ASN.1 INTEGER: {0x80, 0x01}
		/// becomes {0x00, 0x80, 0x01}, while {0x7F} is returned as is. A null or empty array
		/// throws.
		/// </summary>
		private static byte[] EnsurePositive(byte[] value) {
			if (value[0] < 128) {
				return value;
			}
			byte[] padded = new byte[value.Length + 1];
			ArrayCopier.d(value, 0, padded, 1, value.Length);
			return padded;
		}
		
		/// <summary>
		/// A null attribute adds a bag with no attributes.
		/// </summary>
		private static void AddCertificateBag(ServerRecordList bags, ShortWriter attribute, ValueNode certificate) {
			LinkNode certificateBag = new LinkNode();
			((ObjectIdentifierElement) certificateBag.Q).Oid = FieldNames.N;
			certificateBag.abl.Q = certificate;
			SecureSession safeBag = new SecureSession();
			((ObjectIdentifierElement) safeBag.Header).Oid = FieldNames.JX;
			safeBag.Payload.Q = certificateBag;
			if (attribute != null) {
				safeBag.Footer.Add(attribute);
			}
			bags.Add(safeBag);
		}
		
		/// <summary>
		/// Same derivation as ApplyCipher with a different purpose string; the 20-byte key from
		/// deriver.r(1, 20) keys an HMAC over data, and any failure becomes CodecException 222.
		/// </summary>
		private static byte[] ComputeMac(byte[] data, byte[] salt, String password) {
			StreamWriter deriver = new StreamWriter();
			deriver.w(salt);
			deriver.b( StringDecryptor.DecryptString2(2062723220) );
			deriver.p(password);
			
			try {
				byte[] key = deriver.r(1, 20);
				HmacVariantB hmac = new HmacVariantB(key);
				return AesHelper.Q( hmac, data, 589, 624 );
			} catch (System.Exception) {
				throw new CodecException(222, StringDecryptor.DecodeString3(1452861985));
			}
		}
		
		/// <summary>
		/// Returns true when pattern occurs in text as is; otherwise the segments of pattern are
		/// rejoined in reverse order and searched again.
		/// </summary>
		public static bool MatchesAnySegment(String pattern, String text) {
			if (SMIMECryptProv.IndexOfText(text, pattern, 364, 357) >= 0) {
				return true;
			}
			
			// Empty segments are dropped by the split.
			String[] segments = BinaryCodec.SplitStringIgnoreEmpty(pattern, StringDecryptor.DecryptText(226261256), true);
			pattern = StringDecryptor.DecryptString2(2062723258);
			
			// Each segment is put in front of what has been built, with the separator added only
			// once the built text is non-empty; segments a, b, c give c, b, a joined by the
			// separator.
			for (int i = 0; i < segments.Length; i++) {
				String segment = segments[i];
				if (StringLengthHelper.Q(pattern, 598, 595) > 0) {
					segment = FramedStage.Concat(segment, StringDecryptor.DecryptString3(1537393899), 624, 629);
				}
				pattern = FramedStage.Concat(segment, pattern, 812, 809);
			}
			
			return text.IndexOf(pattern) >= 0;
		}
	}
}

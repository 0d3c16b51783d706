/*
 * Wraps one Windows X509Store and finds certificates in it by issuer and serial, subject, friendly
 * name, raw bytes or public key bytes. It turns the match into a settings record, an encoded
 * private or public key, a key object, or a newly signed certificate. OpenStore must run first,
 * because every lookup reads the store field; several write methods reopen the store read-write
 * and close it themselves. BuildCertificateInfo records the subject filter, the key bytes and the
 * settings in fields, and ExportPrivateKey and ExportToFile read them later, so it must run before
 * those. FindCertificates follows issuers through all user and machine stores and uses
 * chainSubjects to stop when it reaches a name it has already seen.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace App.Text
{
	/// <summary>
	/// Adapter for a Windows certificate store.
	/// </summary>
	internal sealed class CertificateStore2 : ComponentBase, CertExporter
	{
		/// <summary>
		/// Result of the last BuildCertificateInfo call. ExportPrivateKey reads its key name, so
		/// BuildCertificateInfo has to run before it.
		/// </summary>
		private SessionSettings settings = null;
		/// <summary>
		/// The store that every lookup enumerates. It is null until OpenStore sets it, and
		/// CloseStore sets it back to null.
		/// </summary>
		private X509Store store = null;

		/// <summary>
		/// Subject text saved by BuildCertificateInfo. ExportToFile matches against it, and
		/// ExportPrivateKey uses it both as the issuer name and as the lookup subject.
		/// </summary>
		private string subjectFilter = NullMarker;
		/// <summary>
		/// Password given to OpenStore. WriteEntryToStore uses it to load the generated certificate
		/// data, and ExportPrivateKey uses it when it looks up the private key.
		/// </summary>
		private string storePassword = NullMarker;
		/// <summary>
		/// Copy of the certificate bytes passed to BuildCertificateInfo. ExportPrivateKey later
		/// passes it as the public key data to match.
		/// </summary>
		private byte[] keyBlob = EmptyBytes;
		/// <summary>
		/// Subjects and issuers already visited in the current chain walk. FindCertificates clears
		/// it before each walk, and CollectChain checks it so it never visits the same issuer
		/// twice.
		/// </summary>
		private List<string> chainSubjects = new List<string>();

		protected internal CertificateStore2() : base(new global::System.Object())
		{
		}
        
		/// <summary>
		/// Closes the store only on an explicit dispose (disposing true) and then always lets the
		/// base class release its own resources.
		/// </summary>
		public override void DisposeResources(bool disposing)
		{
			if(disposing) this.CloseStore();
			base.DisposeResources(disposing);
		}

		/// <summary>
		/// Location 0 selects the current-user store, and any other value, negative ones included,
		/// selects the local-machine store. The store name arrives as bytes and is turned into text
		/// first. The password is kept for the later write methods. The store is opened read-write,
		/// so the caller needs write access to it.
		/// </summary>
		public void OpenStore(int location, byte[] storeName, string password)
		{
			this.storePassword = password;

			switch(location)
			{
				case 0:
					// user store
					store = new X509Store(BinaryCodec.ToText(storeName), StoreLocation.CurrentUser);
					break;

				default:
					store = new X509Store(BinaryCodec.ToText(storeName), StoreLocation.LocalMachine);
					break;
			}

			// Opening happens here, so later lookups can enumerate the store without opening it
			// again.
			KeyEncoderFactory.OpenStore(store, OpenFlags.ReadWrite, 860, 802);
		}

		/// <summary>
		/// Calling this twice does nothing the second time, because store is already null.
		/// </summary>
		public void CloseStore()
		{
			if(store != null)
			{
				// close the store
				HmacVariantB.CloseCertStore(store, 821, 810);
				// Clearing the field means OpenStore has to run again before the next lookup.
				store = null;
			}
		}

		/// <summary>
		/// Delegates to BuildCertificateInfo with fixed strings for issuer and serial, so the
		/// result depends on those values as well as on the subject and the bytes.
		/// </summary>
		public SessionSettings LoadCertificate(string subject, byte[] certificateData)
		{
			SessionSettings result = BuildCertificateInfo(StringDecryptor.DecryptString2(2062723258), StringDecryptor.DecodeString3(1452862072), subject, certificateData);
			return result;
		}
		/// <summary>
		/// Issuer and serial lookup. The subject comes from a fixed string and no certificate bytes
		/// are passed.
		/// </summary>
		public SessionSettings LoadCertificateByName(string issuer, string serialNumber)
		{
			SessionSettings result = BuildCertificateInfo(issuer, serialNumber, StringDecryptor.DecryptString(1421193919), null);
			return result;
		}
		/// <summary>
		/// Scans every certificate without stopping early, so a later match overwrites an earlier
		/// one and the last match wins. When both issuer and serial are non-empty, each certificate
		/// is tested only on that pair. Otherwise an exact subject match always replaces the
		/// current result, a partial subject match counts only while nothing is found yet, and a
		/// byte-for-byte match of the encoded certificate also replaces the current result.
		/// Example: if two certificates both have exactly subject S, the one enumerated second is
		/// returned.
		/// </summary>
		public SessionSettings BuildCertificateInfo(string issuer, string serialNumber, string subject, byte[] certificateData)
		{
			X509Certificate2 found = null;
            
			// save key
			subjectFilter = subject;
			// Saved before the search, so the copy is kept even when nothing matches.
			keyBlob = BinaryCodec.CopyBytes(certificateData);

			for(X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(store, 44, 36), 656, 661); EncryptorBase.AdvanceCertificate(certEnum, 958, 912);)
			{
			  X509Certificate2 cert = KeySizeHelper.GetCurrent(certEnum, 809, 816);

			  // Issuer and serial mode: the subject and byte rules are never tried for any
			  // certificate in this mode.
			  if(StringLengthHelper.GetLength(issuer, 259, 262) > 0 && StringLengthHelper.GetLength(serialNumber, 290, 295) > 0)
			  {
				// First, check the issuer name and the serial number
				if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(issuer, PeldeLix.PowerShellServer.Commands.PowerShellServer.GetIssuer(cert, 541, 623), 882, 825)
				  && nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(serialNumber, NativePacketBuffer.GetCertificateSerialNumber(cert, 283, 304), 726, 669))
				  found = cert;
				// The loop continues even when issuer or serial did not match, so a non-matching
				// certificate never falls through to the other rules.
				continue;
			  }

			  // Second is the subject name
			  if(StringLengthHelper.GetLength(subject, 1011, 1014) > 0
				&& nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(subject, AsyncResultQueue.GetSubject(cert, 833, 806), 523, 576))
			  {
				// An exact subject match wins over any earlier partial or byte match.
				found = cert;
				continue;
			  }

			  // Third is a part of the subject name
			  if(found == null && StringLengthHelper.GetLength(subject, 440, 445) > 0
				&& CertificateBuilder.MatchesAnySegment(subject, AsyncResultQueue.GetSubject(cert, 767, 664)))
			  {
				// A partial match is taken only for the first such certificate. Later partial
				// matches do not replace it, but later exact subject or byte matches still do.
				found = cert;
				continue;
			  }

			  // Fourth compare the certificate data
			  if(BinaryCodec.SameBytesCheck(CertificateBuilder.EnsureEncoded(certificateData), MessageFormatter.Export(cert, X509ContentType.Cert, 997, 1022)))
				found = cert;
			}

			// A new record is made on every call, replacing the previous one. When no certificate
			// matched it is returned empty.
			settings = new SessionSettings();

			if(found == null)
			  return settings;

			settings.SetPayload(BinaryCodec.CopyBytes(NetworkHelpers.GetCertificateData(found, 286, 326)));
			// SetSessionName receives the formatted NotBefore date from GetIssuerName, and SetHost
			// receives the formatted expiry date from GetSubjectName.
			settings.SetSessionName(this.GetIssuerName(found));
			settings.SetHost(this.GetSubjectName(found));
			settings.SetOptions(this.GetExtensions(found));
			settings.SetToken(this.FormatDistinguishedName(PeldeLix.PowerShellServer.Commands.PowerShellServer.GetIssuer(found, 113, 3)));
			settings.SetKey(this.GetFriendlyName(found));
			settings.SetSecret(this.GetKeyAlgorithmOid(found));
			// The key size in bits, read from the public key algorithm object.
			settings.SetFlags(CryptBlockReader.GetPublicKey(found, 499, 435).Key.KeySize);
			settings.SetSalt(found.SerialNumber);
			settings.SetRegion(this.GetSignatureAlgorithm(found));
			settings.SetLabel(this.FormatDistinguishedName(found.Subject));
			// The two digests are computed over the same raw certificate bytes, using two
			// different fixed algorithm names.
			settings.SetNote(CertificateBuilder.ComputeDigest(StringDecryptor.DecryptString(1421193864), found.RawData));
			settings.SetOwner(CertificateBuilder.ComputeDigest(StringDecryptor.DecodeString4(748154558), found.RawData));
			settings.SetCookie(this.GetKeyType(found));
			return settings;
		}

		/// <summary>
		/// Splits the name on a fixed separator, dropping empty pieces, and trims commas from each
		/// piece. Each piece is then put in front of the text built so far, so the pieces come out
		/// in reverse order. A separator follows a piece only when the text built so far is
		/// non-empty. Example: for pieces A and B and a non-empty start X, the result is B,
		/// separator, A, separator, X.
		/// </summary>
		private string FormatDistinguishedName(string name)
		{
			string result;
			string[] parts = AsyncResultQueue.SplitText(name, new string[] { StringDecryptor.Decode(1153487668) }, StringSplitOptions.RemoveEmptyEntries, 330, 308);

			name = StringDecryptor.GetText(1768584998);
			for(int i=0;i<parts.Length;i++)
			{
				string part;

				if(StringLengthHelper.GetLength(name, 671, 666) > 0)
				  part = FramedStage.Concat(TrimmedReader.TrimText(parts[i], new char[] { ',' }, 56, 68), StringDecryptor.DecodeString(1698793443), 549, 544);
				else
				  part = TrimmedReader.TrimText(parts[i], new char[] { ',' }, 365, 273);

				name = FramedStage.Concat(part, name, 865, 868);
			}

			result = name;
			return result;
		}

		/// <summary>
		/// Removes every certificate whose friendly name or subject equals name. It does not stop
		/// at the first match, and does nothing when none match.
		/// </summary>
		public void RemoveCertificate(string name)
		{
			X509Certificate2 cert = null;

			for(X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(store, 243, 251), 847, 842); certEnum.MoveNext();)
			{
			cert = KeySizeHelper.GetCurrent(certEnum, 367, 374);
    
			if(!nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, NameAccessor.GetFriendlyName(cert, 616, 563), 71, 12)
			  && !nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, AsyncResultQueue.GetSubject(cert, 819, 852), 248, 179))
			  continue;

			// Remove
			store.Remove(cert);
			}
		}

		/// <summary>
		/// The value returned is the NotBefore date formatted with a fixed pattern.
		/// </summary>
		protected internal string GetIssuerName(X509Certificate2 cert)
		{
			string result = DateValue.FormatDate(AesOptions.GetNotBefore(cert, 877, 795), StringDecryptor.DecryptString2(2062723325));
			return result;
		}

		/// <summary>
		/// The value returned is the expiry date formatted with a fixed pattern.
		/// </summary>
		protected internal string GetSubjectName(X509Certificate2 cert)
		{
			string result = DateValue.FormatDate(PacketCodec.GetExpiryDate(cert, 612, 539), StringDecryptor.DecodeString4(748154620));
			return result;
		}

		/// <summary>
		/// Lists each extension in the certificate's own order, as a pair of its OID value and its
		/// raw encoded bytes. It returns an empty list when there are no extensions.
		/// </summary>
		protected internal ObjectList GetExtensions(X509Certificate2 cert)
		{
			ObjectList list = new ObjectList();

			for (X509ExtensionEnumerator extEnum = DocumentNode.GetExtensionEnumerator(ExtensionAccessor.GetExtensions(cert, 325, 381), 436, 396); extEnum.MoveNext();)
			{
			  X509Extension extension = XteaCryptoTransform.GetCurrentExtension(extEnum, 1, 111);
			  list.Add(new NamedPayload(nsoftware.Sys.Internal.Public.RasDialFunc.GetOidValue(nsoftware.Sys.Internal.Public.CertMgrLib.GetOid(extension, 93, 55), 983, 1021), extension.RawData));
			}

			return list;
		}

		/// <summary>
		/// Falls back to the subject when the friendly name is empty, so the result is never an
		/// empty friendly name.
		/// </summary>
		protected internal string GetFriendlyName(X509Certificate2 cert)
		{
			string result;
			if(StringLengthHelper.GetLength(NameAccessor.GetFriendlyName(cert, 680, 755), 650, 655) <= 0)
			  result = AsyncResultQueue.GetSubject(cert, 177, 214);
			else
			  result = cert.FriendlyName;
			return result;
		}

		/// <summary>
		/// Uses the last certificate whose friendly name or subject equals name. An RSA key becomes
		/// a PKCS#1 RSAPrivateKey with version 0 and all CRT values, wrapped in a private key info
		/// with the rsaEncryption OID. A DSA key puts P, Q and G into the algorithm parameters and
		/// only X into the key content. The encoding is protected with a fixed label and turned
		/// into text. It returns NullMarker when nothing matches or the key is neither RSA nor DSA.
		/// </summary>
		public string GetPrivateKeyXml(string name, string password)
		{
			X509Certificate2 found = null;

			for (X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(store, 441, 433), 703, 698); EncryptorBase.AdvanceCertificate(certEnum, 1017, 983);)
			{
			X509Certificate2 cert = KeySizeHelper.GetCurrent(certEnum, 775, 798);

			if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, NameAccessor.GetFriendlyName(cert, 205, 150), 848, 795)
			  || nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, AsyncResultQueue.GetSubject(cert, 406, 497), 818, 889))
			  found = cert;
			}

			if(found == null)
			  return NullMarker;

			// Get the RSA object ...
			if (PeldeLix.PowerShellServer.Commands.SSHOutputObject.GetPrivateKey(found, 428, 461) is RSA)
			{
				// Exports with private values included (true), which requires the key to be
				// exportable.
				RSAParameters rsaParams = HeaderStage.ExportRsaParameters((RSA)PeldeLix.PowerShellServer.Commands.SSHOutputObject.GetPrivateKey(found, 817, 848), true, 410, 465);

				// PKCS#1 private key
				SettingsRecord rsaKey = new SettingsRecord();
				((IntegerElement)rsaKey.Version).Value = 0;
				rsaKey.Modulus.Content = new Descriptor(1, rsaParams.Modulus).ToByteArray();
				rsaKey.PublicExponent.Content = new Descriptor(1, rsaParams.Exponent).ToByteArray();
				rsaKey.PrivateExponent.Content = new Descriptor(1, rsaParams.D).ToByteArray();
				rsaKey.Prime1.Content = new Descriptor(1, rsaParams.P).ToByteArray();
				rsaKey.Prime2.Content = new Descriptor(1, rsaParams.Q).ToByteArray();
				rsaKey.Exponent1.Content = new Descriptor(1, rsaParams.DP).ToByteArray();
				rsaKey.Exponent2.Content = new Descriptor(1, rsaParams.DQ).ToByteArray();
				rsaKey.Coefficient.Content = new Descriptor(1, rsaParams.InverseQ).ToByteArray();
				((Asn1Element)rsaKey.OtherPrimeInfos).LengthKnown = false;

				// Wrap it into a private key info
				EnvelopeWriter keyInfo = new EnvelopeWriter();
				((IntegerElement)keyInfo.Version).Value = 0;
				((DecoderBase)keyInfo.Algorithm).ObjectId.Value = FieldNames.RsaEncryption;
				keyInfo.PrivateKey.Content = rsaKey.GetEncoded();
				((Asn1Element)keyInfo.Attributes).LengthKnown = false;

				return BinaryCodec.ToText(BinaryCodec.Protect(keyInfo.GetEncoded(), StringDecryptor.DecodeString2(838501801)));
			}
			else if(PeldeLix.PowerShellServer.Commands.SSHOutputObject.GetPrivateKey(found, 942, 975) is DSA)
			{
				// DSA ...
				DSAParameters dsaParams = TreeNode.ExportDsaParameters((DSACryptoServiceProvider)PeldeLix.PowerShellServer.Commands.SSHOutputObject.GetPrivateKey(found, 14, 111), true, 305, 307);

				DescriptorReader dsaKey = new DescriptorReader();
				dsaKey.PrimeP.Content = new Descriptor(1, dsaParams.P).ToByteArray();
				dsaKey.PrimeQ.Content = new Descriptor(1, dsaParams.Q).ToByteArray();
				dsaKey.Generator.Content = new Descriptor(1, dsaParams.G).ToByteArray();

				BufferFinalizer privateValue = new BufferFinalizer();
				privateValue.Content = new Descriptor(1, dsaParams.X).ToByteArray();

				EnvelopeWriter keyInfo = new EnvelopeWriter();
				((IntegerElement)keyInfo.Version).Value = 0;
				((DecoderBase)keyInfo.Algorithm).ObjectId.Value = FieldNames.DsaEncryption;
				keyInfo.Algorithm.Parameters.SetLengthKnown(true);
				keyInfo.Algorithm.Parameters = dsaKey;
				keyInfo.PrivateKey.Content = privateValue.GetEncoded();
				((Asn1Element)keyInfo.Attributes).LengthKnown = false;

				return BinaryCodec.ToText(BinaryCodec.Protect(keyInfo.GetEncoded(), StringDecryptor.DecryptText(226261292)));
			}

			return NullMarker;
		}

		/// <summary>
		/// Same friendly-name-or-subject rule as the other lookups. It returns false when no
		/// certificate matches.
		/// </summary>
		public bool HasPrivateKey(string name)
		{
			X509Certificate2 found = null;

			for (X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(store, 378, 370), 211, 214); certEnum.MoveNext();)
			{
			X509Certificate2 cert = KeySizeHelper.GetCurrent(certEnum, 818, 811);

			if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, NameAccessor.GetFriendlyName(cert, 874, 817), 667, 720)
			  || nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, AsyncResultQueue.GetSubject(cert, 340, 307), 853, 798))
			  found = cert;
			}

			return found != null ? found.HasPrivateKey : false;
		}

		/// <summary>
		/// Return the key container name of the given cert
		/// </summary>
		public string GetKeyContainerName(string name)
		{
			// The private key is used when there is one, otherwise the public key. Either way it
			// must be a CSP-backed key for the cast to ICspAsymmetricAlgorithm to succeed.
			X509Certificate2 found = null;

			for (X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(store, 373, 381), 300, 297); EncryptorBase.AdvanceCertificate(certEnum, 13, 35);)
			{
			X509Certificate2 cert = KeySizeHelper.GetCurrent(certEnum, 315, 290);

			if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, NameAccessor.GetFriendlyName(cert, 37, 126), 956, 1015)
			  || nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, AsyncResultQueue.GetSubject(cert, 1, 102), 578, 521))
			  found = cert;
			}
			return found != null ? ((ICspAsymmetricAlgorithm)(found.HasPrivateKey ? found.PrivateKey : found.PublicKey.Key)).CspKeyContainerInfo.KeyContainerName : NullMarker;
		}

		/// <summary>
		/// Matches like the last three rules of BuildCertificateInfo, but the byte rule compares
		/// publicKeyData with the certificate's encoded public key value. The result is a
		/// SubjectPublicKeyInfo for an RSA or DSA key, protected with a fixed label and turned into
		/// text. It returns NullMarker when there is no match or the algorithm is neither RSA nor
		/// DSA.
		/// </summary>
		public string GetPublicKeyBlob(string subject, byte[] publicKeyData)
		{
			X509Certificate2 found = null;

			// search cert with subject/key ...
			for (X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(store, 645, 653), 57, 60); EncryptorBase.AdvanceCertificate(certEnum, 553, 519); )
			{
				X509Certificate2 cert = KeySizeHelper.GetCurrent(certEnum, 373, 364);

				// First, check for subject name
				if (nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(subject, AsyncResultQueue.GetSubject(cert, 624, 535), 29, 86))
				{
					found = cert;
					continue;
				}

				if (found == null && CertificateBuilder.MatchesAnySegment(subject, AsyncResultQueue.GetSubject(cert, 633, 542)))
				{
					found = cert;
					continue;
				}

				if (BinaryCodec.SameBytesCheck(publicKeyData, EncodedDataAccessor.GetRawData(ContextCache.GetEncodedKeyValue(CryptBlockReader.GetPublicKey(cert, 244, 180), 692, 740), 120, 49)))
					found = cert;
			}

			if (found == null)
				return NullMarker;

			if (nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(nsoftware.Sys.Internal.Public.RasDialFunc.GetOidValue(NamedPayload.GetPublicKeyOid(CryptBlockReader.GetPublicKey(found, 81, 17), 229, 131), 909, 935), FieldNames.RsaEncryption, 925, 982))
			{
				byte[] keyBytes = FrameCodec.GetPublicKeyBytes(found, 444, 500);
				// One extra leading byte, left as zero, is the DER BIT STRING count of unused
				// bits. So a key of n bytes becomes n+1 bytes of content.
				byte[] bits = new byte[keyBytes.Length + 1];
				NetworkHelpers.CopyArray(keyBytes, 0, bits, 1, keyBytes.Length, 716, 687);

				FramedStage keyInfo = new FramedStage();
				keyInfo.Reader.ObjectId.Value = FieldNames.RsaEncryption;
				keyInfo.Trailer.Content = bits;

				return BinaryCodec.ToText(BinaryCodec.Protect(keyInfo.GetEncoded(), StringDecryptor.Decode(1153487851)));
			}
			else if (nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(nsoftware.Sys.Internal.Public.RasDialFunc.GetOidValue(NamedPayload.GetPublicKeyOid(CryptBlockReader.GetPublicKey(found, 410, 474), 961, 935), 844, 870), FieldNames.DsaEncryption, 426, 481))
			{
				// Algorithm parameters (sequence 0x30)
				Asn1Element parameters = new Asn1Element();
				// Tag 48 is 0x30, a DER SEQUENCE. The DSA parameters are decoded as one before
				// they are placed in the algorithm identifier.
				parameters.SetTag(48);
				parameters.Decode(CryptBlockReader.GetPublicKey(found, 239, 175).EncodedParameters.RawData);

				byte[] keyBytes = found.GetPublicKey();
				// Same unused-bits byte as in the RSA branch.
				byte[] bits = new byte[keyBytes.Length + 1];
				Array.Copy(keyBytes, 0, bits, 1, keyBytes.Length);

				FramedStage keyInfo = new FramedStage();
				keyInfo.Reader.ObjectId.Value = FieldNames.DsaEncryption;
				keyInfo.Reader.Parameters.LengthKnown = true;
				keyInfo.Reader.Parameters.Tag = 48;
				keyInfo.Reader.Parameters = parameters;
				keyInfo.Trailer.Content = bits;

				return BinaryCodec.ToText(BinaryCodec.Protect(keyInfo.GetEncoded(), StringDecryptor.DecryptText(226261293)));
			}

			return NullMarker;
		}
        
		/// <summary>
		/// The key algorithm OID is mapped to one of two CryptoSession tokens for RSA and DSA. Any
		/// other algorithm gets a fixed default string.
		/// </summary>
		protected internal string GetKeyAlgorithmOid(X509Certificate2 cert)
		{
			string result;
			string algorithm = KeyAlgorithmReader.ReadKeyAlgorithm(cert, 439, 461);
			
			if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(algorithm, FieldNames.RsaEncryption, 276, 351))
			{
			  result = CryptoSession.FirstToken;
			}
			else if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(algorithm, FieldNames.DsaEncryption, 1014, 957))
			{
			  result = CryptoSession.SecondToken;
			}
			else
			{
			  // default
			  result = StringDecryptor.DecodeString(1698793354);
			}
			
			return result;
		}

		/// <summary>
		/// Three known signature OIDs map to fixed strings. Any other algorithm returns its raw
		/// dotted OID value.
		/// </summary>
		protected internal string GetSignatureAlgorithm(X509Certificate2 cert)
		{
			string result;
			if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(nsoftware.Sys.Internal.Public.RasDialFunc.GetOidValue(nsoftware.Sys.Internal.Public.RasDialFunc.GetSignatureAlgorithm(cert, 792, 798), 229, 207), FieldNames.PrimarySignature, 999, 940))
			  result = StringDecryptor.Decode(1153487848);
			else if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(nsoftware.Sys.Internal.Public.RasDialFunc.GetOidValue(nsoftware.Sys.Internal.Public.RasDialFunc.GetSignatureAlgorithm(cert, 309, 307), 146, 184), FieldNames.Sha1WithRsa, 811, 864))
			  result = StringDecryptor.DecryptString3(1537393869);
			else if(nsoftware.Sys.Internal.Public.RasDialFunc.GetSignatureAlgorithm(cert, 179, 181).Value.Equals(FieldNames.AlternateSignature))
			  result = StringDecryptor.GetText(1768585128);
			else
			  result = cert.SignatureAlgorithm.Value;
			return result;
		}

		/// <summary>
		/// Certificate versions 1, 2 and 3 each map to their own fixed string. Any other version
		/// falls to the default.
		/// </summary>
		protected internal string GetKeyType(X509Certificate2 cert)
		{
			string result;
			switch(NetworkHelpers.GetCertificateVersion(cert, 680, 653))
			{
			  case 1:
				result = StringDecryptor.DecryptString(1421193925);
				break;
			  case 2:
				result = StringDecryptor.DecodeString4(748154368);
				break;
			  case 3:
				result = StringDecryptor.DecryptString3(1537393868);
				break;
			  default:
				result = StringDecryptor.DecodeString2(838501840);
				break;
			}
			return result;
		}

		/// <summary>
		/// Reads the store's certificate count on every pass and fetches the collection again for
		/// each index. Each certificate's bytes are protected with a fixed label and parsed into a
		/// CryptoSession. The collector then receives those bytes along with the host name, secret,
		/// issuer and flag taken from that session.
		/// </summary>
		public void EnumerateCertificates(CertStoreCollector collector)
		{
			for (int i = 0; i < store.Certificates.Count; i++)
			{
				byte[] data = BinaryCodec.Protect(NetworkHelpers.GetCertificateData(SettingsRecord.GetItem(CipherFactory.GetCertificates(store, 779, 771), i, 835, 848), 117, 45), StringDecryptor.Decode(1153487847));
				CryptoSession session = new CryptoSession(data);

				// Make data
				collector.LogCertificateFlag(data, session.GetHostName(), session.GetSecret(), session.GetIssuer(), session.CheckFlag());
			}
		}

		/// <summary>
		/// Finds the last certificate whose friendly name or subject equals name and builds a
		/// decoder from its private key. For RSA it uses all eight private and CRT values, and for
		/// DSA it uses X, P, Q and G. It returns null when nothing matches or the key is neither
		/// RSA nor DSA. The key must be exportable, because the parameters are exported with
		/// private values.
		/// </summary>
		public Handle CreatePublicKeyInfo(string name, string password)
		{
			X509Certificate2 found = null;

			for (X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(store, 476, 468), 189, 184); EncryptorBase.AdvanceCertificate(certEnum, 816, 798);)
			{
				X509Certificate2 cert = KeySizeHelper.GetCurrent(certEnum, 551, 574);

				if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, NameAccessor.GetFriendlyName(cert, 770, 857), 88, 19)
				  || nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, AsyncResultQueue.GetSubject(cert, 824, 863), 265, 322))
				  found = cert;
			}

			if(found == null)
				return null;

			CipherInput keyData;
			CipherFactory factory;

			if(PeldeLix.PowerShellServer.Commands.SSHOutputObject.GetPrivateKey(found, 310, 343) is RSA)
			{
				RSAParameters rsaParams = HeaderStage.ExportRsaParameters((RSA)PeldeLix.PowerShellServer.Commands.SSHOutputObject.GetPrivateKey(found, 289, 320), true, 163, 232);

				// Build the RSA key
				keyData = new ExtendedPathSet(new Descriptor(1, rsaParams.Modulus), new Descriptor(1, rsaParams.Exponent), new Descriptor(1, rsaParams.D), new Descriptor(1, rsaParams.P), new Descriptor(1, rsaParams.Q), new Descriptor(1, rsaParams.DP), new Descriptor(1, rsaParams.DQ), new Descriptor(1, rsaParams.InverseQ));

				factory = CipherFactory.FromName(StringDecryptor.DecryptString(1421193924));
				return factory.CreateDecoder(keyData);
			}
			else if(PeldeLix.PowerShellServer.Commands.SSHOutputObject.GetPrivateKey(found, 114, 19) is DSA)
			{
				DSAParameters dsaParams = ((DSA)PeldeLix.PowerShellServer.Commands.SSHOutputObject.GetPrivateKey(found, 828, 861)).ExportParameters(true);

				// Build the DSA key
				keyData = new PathQuartet(new Descriptor(1, dsaParams.X), new Descriptor(1, dsaParams.P), new Descriptor(1, dsaParams.Q), new Descriptor(1, dsaParams.G));

				factory = CipherFactory.FromName(StringDecryptor.DecodeString4(748154369));
				return factory.CreateDecoder(keyData);
			}

			return null;
		}

		/// <summary>
		/// Uses the same subject, partial-subject and public-key-bytes rules as GetPublicKeyBlob,
		/// but builds an encoder from public values only. For RSA those are modulus and exponent,
		/// and for DSA they are Y, P, Q and G. It returns null unless the public key object is an
		/// RSA or DSA CryptoServiceProvider.
		/// </summary>
		public Certificate2 CreatePrivateKeyInfo(string subject, byte[] publicKeyData)
		{
			X509Certificate2 found = null;

			// search cert with subject/key ...
			for (X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(store, 669, 661), 673, 676); EncryptorBase.AdvanceCertificate(certEnum, 657, 703); )
			{
				X509Certificate2 cert = KeySizeHelper.GetCurrent(certEnum, 688, 681);

				// First, check for subject name
				if (nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(subject, AsyncResultQueue.GetSubject(cert, 175, 200), 116, 63))
				{
					found = cert;
					continue;
				}

				if (found == null && CertificateBuilder.MatchesAnySegment(subject, AsyncResultQueue.GetSubject(cert, 695, 720)))
				{
					found = cert;
					continue;
				}

				if (BinaryCodec.SameBytesCheck(publicKeyData, EncodedDataAccessor.GetRawData(ContextCache.GetEncodedKeyValue(CryptBlockReader.GetPublicKey(cert, 586, 522), 198, 150), 430, 487)))
					found = cert;
			}

			if (found == null)
				return null;

			CipherInput keyData;
			CipherFactory factory;

			if (CommandSettings.GetPublicKeyAlgorithm(CryptBlockReader.GetPublicKey(found, 537, 601), 769, 837) is RSACryptoServiceProvider)
			{
				RSAParameters rsaParams = HeaderStage.ExportRsaParameters((RSACryptoServiceProvider)CommandSettings.GetPublicKeyAlgorithm(CryptBlockReader.GetPublicKey(found, 483, 419), 613, 545), false, 560, 635);

				// Use modulus and exponent
				keyData = new KeyPair(new Descriptor(1, rsaParams.Modulus), new Descriptor(1, rsaParams.Exponent));

				factory = CipherFactory.FromName(StringDecryptor.DecryptString(1421193924));
				return factory.CreateEncoder(keyData);
			}
			else if (CommandSettings.GetPublicKeyAlgorithm(CryptBlockReader.GetPublicKey(found, 824, 888), 627, 567) is DSACryptoServiceProvider)
			{
				DSAParameters dsaParams = ((DSACryptoServiceProvider)found.PublicKey.Key).ExportParameters(false);

				keyData = new KeyQuartet(new Descriptor(1, dsaParams.Y), new Descriptor(1, dsaParams.P), new Descriptor(1, dsaParams.Q), new Descriptor(1, dsaParams.G));

				factory = CipherFactory.FromName(StringDecryptor.DecryptString3(1537393859));
				return factory.CreateEncoder(keyData);
			}

			return null;
		}
        
		public IntPtr GetHandle()
		{
			// No handle is exposed. This method always throws CodecException with code 702.
			throw new CodecException(702, StringDecryptor.DecryptString(1421193927));
		}

		public void SetHandle(IntPtr handle)
		{
			// Setting a handle always throws CodecException with code 702 as well.
			throw new CodecException(702, StringDecryptor.DecodeString(1698793454));
		}

		public int GetVersion()
		{
			// This method always returns -1.
			int ret = -1;
			return ret;
		}

		/// <summary>
		/// The first element is the matched certificate, and CollectChain appends its issuers after
		/// it. With no match the method returns an empty array. The leaf's subject is recorded as
		/// visited first, so a chain that leads back to it stops there.
		/// </summary>
		public CryptoSession[] FindCertificates(string name)
		{
			X509Certificate2 found = null;
			ObjectList chain = new ObjectList();

			for (X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(store, 159, 151), 537, 540); EncryptorBase.AdvanceCertificate(certEnum, 733, 755);)
			{
				X509Certificate2 cert = KeySizeHelper.GetCurrent(certEnum, 506, 483);

				if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, NameAccessor.GetFriendlyName(cert, 606, 517), 307, 376)
				  || nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(name, AsyncResultQueue.GetSubject(cert, 704, 679), 429, 486))
					found = cert;
			}

			if(found != null)
			{
				byte[] data = BinaryCodec.Protect(NetworkHelpers.GetCertificateData(found, 516, 604), StringDecryptor.Decode(1153487847));

				chain.Add(new CryptoSession(data));
				chainSubjects.Clear();
				chainSubjects.Add(found.Subject);
				this.CollectChain(found.Subject, found.Issuer, chain);
			}
			return (CryptoSession[])chain.ToArray(typeof(CryptoSession));
		}

		/// <summary>
		/// Stops when subject equals issuer (a self-signed certificate) or when the issuer was
		/// already visited. Current-user stores are searched first, then local-machine stores. The
		/// first certificate whose subject equals the issuer is appended, its store is closed, and
		/// the walk recurses on that certificate. Example: a leaf issued by CA, where CA is
		/// self-signed, gives chain [leaf, CA], and the second call returns at once. If no store
		/// holds the issuer, the chain simply ends.
		/// </summary>
		private void CollectChain(string subject, string issuer, ObjectList chain)
		{
			if(nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(subject, issuer, 860, 791) || chainSubjects.Contains(issuer))
				return;
			// Marked as visited before the search, so a cycle cannot cause endless recursion.
			chainSubjects.Add(issuer);

			CertStoreCollector collector = new CertStoreCollector(null, new global::System.Object());
			string[] userStores = BinaryCodec.SplitString(collector.EnumerateCurrentUserStores(), StringDecryptor.Decode(1153487849), true, false);

			for(int i=0;i<userStores.Length;i++)
			{
				X509Store userStore = new X509Store(userStores[i], StoreLocation.CurrentUser);
				KeyEncoderFactory.OpenStore(userStore, OpenFlags.ReadOnly, 522, 628);

				for(X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(userStore, 16, 24), 671, 666); EncryptorBase.AdvanceCertificate(certEnum, 942, 896);)
				{
					X509Certificate2 cert = KeySizeHelper.GetCurrent(certEnum, 151, 142);
            
					if(!nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(issuer, AsyncResultQueue.GetSubject(cert, 650, 749), 7, 76))
						continue;

					byte[] data = BinaryCodec.Protect(NetworkHelpers.GetCertificateData(cert, 90, 2), StringDecryptor.DecodeString2(838501812));
					// The store is closed before the recursive call, because the return right
					// after skips the close at the end of the loop.
					HmacVariantB.CloseCertStore(userStore, 632, 615);

					ListHelper.AddItem(chain, new CryptoSession(data), 643, 683);
					this.CollectChain(AsyncResultQueue.GetSubject(cert, 484, 387), PeldeLix.PowerShellServer.Commands.PowerShellServer.GetIssuer(cert, 249, 139), chain);
					return;
				}
				HmacVariantB.CloseCertStore(userStore, 46, 49);
			}

			string[] machineStores = BinaryCodec.SplitString(collector.EnumerateLocalMachineStores(), StringDecryptor.DecodeString(1698793462), true, false);

			for(int i=0;i<machineStores.Length;i++)
			{
				X509Store machineStore = new X509Store(machineStores[i], StoreLocation.LocalMachine);
				KeyEncoderFactory.OpenStore(machineStore, OpenFlags.ReadOnly, 555, 597);

				for(X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(machineStore, 14, 6), 121, 124); certEnum.MoveNext();)
				{
					X509Certificate2 cert = KeySizeHelper.GetCurrent(certEnum, 106, 115);

					// Here the comparison is String.Equals, which is ordinal, while the user-store
					// loop compares through the AreEqual helper.
					if(!issuer.Equals(AsyncResultQueue.GetSubject(cert, 275, 372)))
						continue;

					byte[] data = BinaryCodec.Protect(cert.RawData, StringDecryptor.DecodeString4(748154609));
					machineStore.Close();

					chain.Add(new CryptoSession(data));
					this.CollectChain(cert.Subject, cert.Issuer, chain);
					return;
				}
				machineStore.Close();
			}
		}
        
		/// <summary>
		/// Builds certificate data from the arguments and the stored password, then loads it with
		/// an exportable, persisted key set. An empty password is passed as null. The store is
		/// reopened read-write for the add and closed afterwards.
		/// </summary>
		public void WriteEntryToStore(string name, int keyLength, int validDays, CryptoSession session, SessionSettings entrySettings, ObjectList options, string label, int flags)
		{
			byte[] data = CertificateBuilder.CreateSignature(name, keyLength, storePassword, validDays, session, entrySettings, options, flags);

			X509Certificate2 cert = null;
			if(StringLengthHelper.GetLength(storePassword, 519, 514) <= 0)
				cert = new X509Certificate2(data, (string)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			else
				cert = new X509Certificate2(data, storePassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

			KeyEncoderFactory.OpenStore(store, OpenFlags.ReadWrite, 332, 306);

			StringPredicate.AddCertificate(store, cert, 511, 466);

			store.Close();
		}

		/// <summary>
		/// Export the certificate by subject name
		/// </summary>
		public void ExportToFile(string fileName, string password)
		{
			X509Certificate2 cert = null;

			KeyEncoderFactory.OpenStore(store, OpenFlags.ReadWrite, 668, 738);

			for (X509Certificate2Enumerator certEnum = StringTokenizer.GetCertEnumerator(CipherFactory.GetCertificates(store, 132, 140), 167, 162); certEnum.MoveNext(); ) {
				cert = KeySizeHelper.GetCurrent(certEnum, 82, 75);
			
				if(!nsoftware.Sys.Internal.Public.SSLSockFilter.AreEqual(subjectFilter, StringDecryptor.DecodeString4(748154497), 891, 816)
				  && !CertificateBuilder.MatchesAnySegment(subjectFilter, AsyncResultQueue.GetSubject(cert, 436, 467)))
					continue;

				System.IO.File.WriteAllBytes(fileName, cert.Export(X509ContentType.Pfx, StringLengthHelper.GetLength(password, 266, 271) == 0 ? null : password));
			}

			store.Close();
		}

		/// <summary>
		/// Loads the file at the resolved path with an exportable, persisted key (an empty password
		/// means none), adds it to the store, and closes the store.
		/// </summary>
		public void ImportCertificate(string fileName, string password, string name, int flags)
		{
			KeyEncoderFactory.OpenStore(store, OpenFlags.ReadWrite, 877, 787);
			X509Certificate2 certObj = new X509Certificate2(PathAccessor.ResolvePath(fileName, 521, 537), StringLengthHelper.GetLength(password, 1002, 1007) == 0 ? null : password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

			store.Add(certObj);
			store.Close();
		}

		/// <summary>
		/// Identical to WriteEntryToStore, from building the data through to closing the store.
		/// </summary>
		public void WriteEntryToStoreAlt(string name, int keyLength, int validDays, CryptoSession session, SessionSettings entrySettings, ObjectList options, string label, int flags)
		{
			byte[] data = CertificateBuilder.CreateSignature(name, keyLength, storePassword, validDays, session, entrySettings, options, flags);

			X509Certificate2 cert = null;
			if(StringLengthHelper.GetLength(storePassword, 854, 851) <= 0)
				cert = new X509Certificate2(data, (string)null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			else
				cert = new X509Certificate2(data, storePassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

			KeyEncoderFactory.OpenStore(store, OpenFlags.ReadWrite, 922, 996);

			// Import with exportable key
			StringPredicate.AddCertificate(store, cert, 762, 727);
			
			store.Close();
		}

		/// <summary>
		/// The request is unprotected with a fixed key and decoded. A certificate is then built
		/// with version value 2, which X.509 uses for v3. It gets an 8-byte serial, SHA-1 with RSA
		/// as the signature algorithm, subjectFilter as the issuer, validity from now to now plus
		/// validDays, and the request's subject and public key. BuildCertificateInfo must have run
		/// before this, because settings, subjectFilter and keyBlob are read here.
		/// </summary>
		public string ExportPrivateKey(byte[] request, long serialNumber, int validDays)
		{
			byte[] requestData = BinaryCodec.UnprotectWithKey(request, StringDecryptor.DecryptText(226261290));
			CertificationRequest certRequest = new CertificationRequest();
			certRequest.Decode(requestData);

			IntegerElement version = new IntegerElement();
			version.Value = 2;

			// Build the certificate
			SessionCodec cert = new SessionCodec();
			cert.Codec.Buffer.Element = version;
			cert.Codec.Header.Content = new Descriptor(1, BinaryCodec.LongToEightBytes(serialNumber)).ToByteArray();
			cert.Codec.Payload.ObjectId.Value = FieldNames.Sha1WithRsa;
			cert.Codec.Checksum.Element = CertificateBuilder.ParseElements(subjectFilter);
			cert.Codec.Footer.NotBefore.Text = CertificateBuilder.FormatTimestamp(ListHelper.GetCurrentTime(393, 390));

			StringElement notAfter = cert.Codec.Footer.NotAfter;
			// The current time is read a second time, so NotAfter is counted from a moment
			// slightly later than NotBefore.
			DateTime now = ListHelper.GetCurrentTime(1005, 994);
			notAfter.Text = CertificateBuilder.FormatTimestamp(ArrayCopier.AddDays(ref now, validDays, 940, 991));

			cert.Codec.Timestamp = certRequest.Info.Subject;
			cert.Codec.Trailer.Reader.ObjectId.Value = FieldNames.RsaEncryption;
			cert.Codec.Trailer.Trailer = certRequest.Info.PublicKeyInfo.Trailer;

			cert.HeaderWriter.ObjectId.Value = FieldNames.Sha1WithRsa;

			IPathPair privateKey = (IPathPair)this.CreatePublicKeyInfo(settings.GetKey(), storePassword);
			IKeyPair publicKey = (IKeyPair)this.CreatePrivateKeyInfo(subjectFilter, keyBlob);

			// Returns null only when both lookups fail. If just one succeeds, the code goes on
			// with it.
			if(privateKey == null && publicKey == null)
				return null;

			RSAParameters rsaParams = new RSAParameters();

			// The public modulus and exponent are used only when a public key blob can be produced
			// for the saved subject and bytes.
			if(StringLengthHelper.GetLength(this.GetPublicKeyBlob(subjectFilter, keyBlob), 340, 337) > 0)
			{
				rsaParams.Modulus = ToBytes(publicKey.GetModulus());
				rsaParams.Exponent = ToBytes(publicKey.GetExponent());
			}

			// When the private key is present, its modulus replaces the public one and D is set.
			// The CRT values are filled in only when the key object exposes them.
			if(this.HasPrivateKey(settings.GetKey()))
			{
				rsaParams.Modulus = ToBytes(privateKey.GetModulus());
				rsaParams.D = ToBytes(privateKey.GetPrivateExponent());

				if(privateKey is IPathSet)
				{
					IPathSet crtKey = (IPathSet)privateKey;
					rsaParams.Exponent = ToBytes(crtKey.GetPublicExponent());
					rsaParams.P = ToBytes(crtKey.GetPrimeP());
					rsaParams.Q = ToBytes(crtKey.GetPrimeQ());
					rsaParams.DP = ToBytes(crtKey.GetExponentP());
					rsaParams.DQ = ToBytes(crtKey.GetExponentQ());
					rsaParams.InverseQ = ToBytes(crtKey.GetCoefficient());
				}
			}

			// Sign the certificate
			CustomRsa rsa = new CustomRsa();
			FileReadStream.ImportRsaParameters(rsa, rsaParams, 377, 274);
			// Signs the encoded certificate body with a SHA-1 hash.
			byte[] signature = rsa.EncryptWithHash(cert.Codec.GetEncoded(), new Sha1Hash());

			// A null or empty signature, or one whose first byte is zero, is stored unchanged. Any
			// other signature gets a leading zero byte. Example: a 256-byte signature starting
			// with 0x5A becomes 257 bytes.
			if(signature == null || signature.Length <= 0 || signature[0] == 0)
			{
				cert.TrailerWriter.Content = signature;
			}
			else
			{
				byte[] bits = new byte[signature.Length + 1];
				ArrayCopier.Copy(signature, 0, bits, 1, signature.Length);
				cert.TrailerWriter.Content = bits;
			}

			// Return string
			return BinaryCodec.ToText(BinaryCodec.Protect(cert.GetEncoded(), StringDecryptor.DecodeString4(748154609)));
		}

		/// <summary>
		/// Checks that the named key container is accessible and throws CodecException with code
		/// 221 if it is not. It then opens that container's RSA key for keyNumber, unprotects the
		/// certificate data with a fixed key, attaches the key to the certificate, and adds the
		/// certificate to the store before closing it.
		/// </summary>
		public void ImportKeyContainer(byte[] data, string containerName, string providerName, int keyNumber)
		{
			CspKeyContainerInfo containerInfo = new CspKeyContainerInfo(new CspParameters(1, providerName, containerName));
			if(!InteropHelpers.IsAccessible(containerInfo, 591, 566))
				throw new CodecException(221, StringDecryptor.DecodeString3(1452862158));

			CspParameters cspParams = new CspParameters(1, providerName, containerName);
			cspParams.KeyNumber = keyNumber;
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams);

			byte[] certData = BinaryCodec.UnprotectWithKey(data, StringDecryptor.DecryptText(226261291));

			X509Certificate2 cert = new X509Certificate2(certData);
			DecoderBase.AssignPrivateKey(cert, rsa, 214, 197);

			KeyEncoderFactory.OpenStore(store, OpenFlags.ReadWrite, 184, 198);
			store.Add(cert);
			store.Close();
		}

		/// <summary>
		/// Passes null through, so optional key parts that are missing stay null in RSAParameters.
		/// </summary>
		private static byte[] ToBytes(Descriptor value)
		{
			byte[] result;
			if (value == null) {
				result = null;
			} else {
				result = value.ToByteArray();
			}
			return result;
		}

		/// <summary>
		/// Set the key of the given symmetric algorithm
		/// </summary>
		/// <param name="algorithm">symmetric algorithm</param>
		/// <param name="key">key</param>
		internal static void ApplyKey(SymmetricAlgorithm algorithm, byte[] key, int check1, int check2)
		{
			// Setting Key on a SymmetricAlgorithm throws a CryptographicException when the key
			// length is not one the algorithm supports.
			algorithm.Key = key;
		}
	}
}

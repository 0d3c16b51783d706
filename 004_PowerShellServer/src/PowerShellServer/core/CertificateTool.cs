/*
 * Drives certificate, store and key-container operations from settings that callers change through
 * GetConfigProperty or the setters. Store-based operations get an IServerApi from CreateStore,
 * which picks a class by ConnectionBase.UsePlatformSecurity and storeType and opens it with
 * storeType, storeBytes and storeProvider; each caller closes it in a finally block. Key
 * operations run either through native handles from CertContextFactory and CertChainApi, released
 * in finally blocks, or through the managed CSP classes. Listing methods start a fresh
 * StringWriter in output, write tab-separated lines through the Write methods, which also forward
 * each record to the optional ICertificateCallback, and return the text.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace PowerShellServer.core
{
	internal class CertificateTool : ConnectionBase
	{
		private const string SystemCertificatesKey = "Software\\Microsoft\\SystemCertificates";

		public const int DefaultKeyLength = 1024;

		/// <summary>
		/// Bound to OnStoreEnumerated once in the constructor and handed to native store
		/// enumeration by both store-listing methods.
		/// </summary>
		private event CertContextFactory.StoreEnumCallback storeEnumCallback;

		private Certificate certificate = new Certificate();

		private ObjectList storeNames = new ObjectList();

		/// <summary>
		/// Passed to the store import calls and exposed as CertKeyLength; InitializeDefaults leaves
		/// it alone, unlike keyBits.
		/// </summary>
		private int keyLength = 1024;

		/// <summary>
		/// Exposed as ImportCertAction and passed to ImportPfxFile; InitializeDefaults does not
		/// touch it.
		/// </summary>
		private int importAction = 3;

		/// <summary>
		/// SetKeyType accepts only 1 or 2 and InitializeDefaults sets 1, so this 0 is replaced
		/// before the constructor returns. It is the key spec for the native calls and the
		/// KeyNumber on the managed path.
		/// </summary>
		private int keyType = 0;

		private int publicExponent = 0;

		/// <summary>
		/// Chooses the IServerApi class in CreateStore when platform security is off, and is passed
		/// to OpenStore in every case.
		/// </summary>
		private int storeType = 0;

		private int validityDays = 365;

		/// <summary>
		/// Only the native branch of CreateKeySet reads it; the managed branch uses the provider's
		/// default key size.
		/// </summary>
		private int keyBits = 1024;

		private string comment = "";

		private string subject = "";

		private string encodedSubject = "";

		private string distinguishedName = "";

		private string storeProvider = ConnectionBase.EmptyText;

		private string keyName = "";

		private string friendlyName = "";

		private string providerName = "Microsoft Base Cryptographic Provider v1.0";

		/// <summary>
		/// Store name bytes given to OpenStore and to the Certificate built after an import;
		/// InitializeDefaults restores the MY default.
		/// </summary>
		private byte[] storeBytes = ByteUtilities.f("MY");

		/// <summary>
		/// Filled by splitting the CertificateOutputFormat option on "|": element 0 names the
		/// export format and, for SSH2PublicKey, element 1 is the line length.
		/// </summary>
		private string[] outputFormat = new string[] { "" };

		/// <summary>
		/// Null until a listing method creates a writer; the Write methods write to it without a
		/// check, so they throw if called before one of those methods.
		/// </summary>
		private StringWriter output = null;

		/// <summary>
		/// Set only when the owner passed to the constructor implements ICertificateCallback; the
		/// Write methods and Report check it for null first.
		/// </summary>
		private ICertificateCallback callback = null;

		internal CertificateTool(object owner, object settings) : base(settings)
		{
			if (owner is ICertificateCallback)
			{
				this.callback = (ICertificateCallback)owner;
			}
			this.storeEnumCallback = new CertContextFactory.StoreEnumCallback(this.OnStoreEnumerated);
			// InitializeDefaults runs last so its values override the field initializers, for
			// example keyType 0 becomes 1 and publicExponent 0 becomes 65537.
			this.InitializeDefaults();
		}

		private string DecodeText(byte[] data)
		{
			return ByteUtilities.f(ByteUtilities.a(8, data));
		}

		internal ObjectList GetStoreNames()
		{
			return this.storeNames;
		}

		internal Certificate GetCertificate()
		{
			return this.certificate;
		}

		internal void SetCertificate(Certificate value)
		{
			this.certificate = value;
			// storeNames is only replaced for a non-null certificate, so clearing the certificate
			// keeps the previous store names for later AddToStore and ImportToStore calls.
			if (value != null)
			{
				this.storeNames = value.x();
			}
		}

		internal void SetStoreType(int value)
		{
			this.storeType = value;
		}

		internal int GetStoreType()
		{
			return this.storeType;
		}

		internal void SetStoreBytes(byte[] value)
		{
			// A null array throws here before ByteUtilities.k is reached.
			this.SetStoreBytesRange(value, 0, value.Length);
		}

		internal void SetStoreBytesRange(byte[] value, int offset, int length)
		{
			this.storeBytes = ByteUtilities.k(value, offset, length);
		}

		internal byte[] GetStoreBytes()
		{
			return this.storeBytes;
		}

		internal void SetStoreProvider(string value)
		{
			this.storeProvider = value;
		}

		internal string GetStoreProvider()
		{
			return this.storeProvider;
		}

		internal int GetValidityDays()
		{
			return this.validityDays;
		}

		internal void IntToText(int value)
		{
			// Despite its name this sets validityDays, which the store import calls and
			// DecodeCertificate pass on.
			this.validityDays = value;
		}

		internal int GetKeyLength()
		{
			return this.keyLength;
		}

		internal void SetKeyLength(int value)
		{
			this.keyLength = value;
		}

		internal int GetKeyType()
		{
			return this.keyType;
		}

		internal void SetKeyType(int value)
		{
			// Any other value throws ServerException 202 and leaves keyType unchanged.
			if (value == 2 || value == 1)
			{
				this.keyType = value;
				return;
			}
			throw new ServerException(202, "KeyType must be either 1 or 2.");
		}

		internal string GetProviderName()
		{
			return this.providerName;
		}

		internal void SetProviderName(string value)
		{
			this.providerName = value;
		}

		internal int GetPublicExponent()
		{
			return this.publicExponent;
		}

		internal void SetPublicExponent(int value)
		{
			this.publicExponent = value;
		}

		internal void SetSubject(string value)
		{
			this.subject = ((value != null) ? value : "");
		}

		internal void SetKeyBits(int value)
		{
			this.keyBits = value;
		}

		internal void SetEncodedSubject(string value)
		{
			if (value == null)
			{
				value = "";
			}
			// Null becomes an empty string first so ByteUtilities.d never receives null.
			this.encodedSubject = ByteUtilities.d(8, value);
		}

		internal void SetDistinguishedName(string value)
		{
			this.distinguishedName = ((value != null) ? value : "");
		}

		protected internal override string GetConfigProperty(AuthOptions option)
		{
			// Each branch follows one pattern: when option.b() is true it returns the current
			// value as text, otherwise it stores option.g() or option.c() and the method ends by
			// returning ConnectionBase.EmptyText.
			if (option.a("CertValidityTime"))
			{
				if (option.b())
				{
					return ConnectionBase.EmptyText + this.GetValidityDays();
				}
				this.IntToText(option.g());
			}
			else if (option.a("CertKeyLength"))
			{
				if (option.b())
				{
					return ConnectionBase.EmptyText + this.GetKeyLength();
				}
				this.SetKeyLength(option.g());
			}
			else if (option.a("CSP"))
			{
				if (option.b())
				{
					return this.GetProviderName();
				}
				this.SetProviderName(option.c());
			}
			else if (option.a("CertKeyType"))
			{
				if (option.b())
				{
					return "" + this.GetKeyType();
				}
				// Goes through SetKeyType, so a value other than 1 or 2 throws instead of being
				// stored.
				this.SetKeyType(option.g());
			}
			else if (option.a("CertFriendlyName"))
			{
				// Read-only: a set request, or a read with no certificate, stores nothing and
				// returns ConnectionBase.EmptyText.
				if (option.b() && this.certificate != null)
				{
					return this.certificate.ah();
				}
			}
			else if (option.a("CertificateOutputFormat"))
			{
				if (option.b())
				{
					return ByteUtilities.a(this.outputFormat, "|");
				}
				// Splitting on "|" means a value such as "SSH2PublicKey|64" selects the
				// SSH2PublicKey format with line length 64 in ExportCertificateFile.
				this.outputFormat = ByteUtilities.a(option.c(), "|", true);
			}
			else if (option.a("CertComment"))
			{
				if (option.b())
				{
					return this.comment;
				}
				this.comment = option.c();
			}
			else
			{
				// ImportCertAction is the last name checked; any other name falls through to
				// base.GetConfigProperty.
				if (!option.a("ImportCertAction"))
				{
					return base.GetConfigProperty(option);
				}
				if (option.b())
				{
					return "" + this.importAction;
				}
				this.importAction = option.g();
			}
			return ConnectionBase.EmptyText;
		}

		internal void LoadCertificate(string value)
		{
			this.SetCertificate(new Certificate(value));
		}

		internal void ExportCertificateFile(string fileName)
		{
			if (this.certificate == null)
			{
				string message = "A certificate must be specified prior to this operation.";
				throw new ServerException(272, message);
			}
			string text = "";
			// Only the first format element picks the output; an empty element, which is the
			// initial value, takes the PEM branch.
			if (this.outputFormat.Length > 0)
			{
				text = this.outputFormat[0];
			}
			byte[] array = ConnectionBase.EmptyBytes;
			// Both SSH formats share one packet: the algorithm name followed by key values chosen
			// by certificate.ab(), where 1 writes "ssh-rsa" and two values and 2 writes "ssh-dss"
			// and four.
			if (text == "OpenSSHPublicKey" || text == "SSH2PublicKey")
			{
				ByteWriter packet = new ByteWriter();
				if (this.certificate.ab() == 1)
				{
					packet.b("ssh-rsa");
					IOutputSession rsaKey = (IOutputSession)this.certificate.ap();
					packet.a(rsaKey.GetOutputSession().q());
					packet.a(rsaKey.b0().q());
				}
				else if (this.certificate.ab() == 2)
				{
					packet.b("ssh-dss");
					IConsoleSession dsaKey = (IConsoleSession)this.certificate.ap();
					packet.a(dsaKey.cc().at().q());
					packet.a(dsaKey.cc().au().q());
					packet.a(dsaKey.cc().av().q());
					packet.a(dsaKey.GetSession().q());
				}
				if (text == "SSH2PublicKey")
				{
					int lineLength = 72;
					if (this.outputFormat.Length > 1)
					{
						// int.Parse throws FormatException if the second element is not a number;
						// without a second element lineLength stays 72.
						lineLength = int.Parse(this.outputFormat[1]);
					}
					array = ByteUtilities.a(packet.e(), "SSH2 PUBLIC KEY", 4, lineLength, this.comment);
				}
				else
				{
					string text2 = "";
					if (this.certificate.ab() == 1)
					{
						text2 = "ssh-rsa ";
					}
					else if (this.certificate.ab() == 2)
					{
						text2 = "ssh-dss ";
					}
					// CRLF pairs are stripped so the encoded packet stays on one line, giving text
					// such as "ssh-rsa <encoded> comment", with the comment added only when
					// non-empty.
					text2 += ByteUtilities.f(ByteUtilities.l(packet.e())).Replace("\r\n", "");
					if (this.comment.Length > 0)
					{
						text2 = text2 + " " + this.comment;
					}
					array = ByteUtilities.f(text2);
				}
			}
			else if (text == "PEM" || text == "")
			{
				array = this.certificate.c();
			}
			else
			{
				string message = string.Format("CertificateOutputFormat \"{0}\" not supported.", this.outputFormat);
				throw new ServerException(202, message);
			}
			RecordWriter writer = null;
			try
			{
				// Only ServerException is translated: failing to open leaves writer null and
				// becomes 303, a failure during ee becomes 305; er() releases the writer whenever
				// it was created.
				writer = new RecordWriter(fileName, false);
				writer.ee(array);
			}
			catch (ServerException)
			{
				if (writer == null)
				{
					throw new ServerException(303, "Can't open certificate file.");
				}
				throw new ServerException(305, "Can't read from certificate file.");
			}
			finally
			{
				if (writer != null)
				{
					writer.er();
				}
			}
		}

		internal void AddToStore(string name, int flags)
		{
			IServerApi store = this.CreateStore();
			try
			{
				// The store is closed even when the import throws; certificate.z() is passed only
				// when a certificate is loaded.
				store.ImportGeneratedCertificate(name, flags, this.validityDays, null, (this.certificate == null) ? null : this.certificate.z(), this.GetStoreNames(), this.providerName, this.keyLength);
			}
			finally
			{
				store.CloseStore();
			}
			// Reached only after a successful import; it assigns the field directly, bypassing
			// SetCertificate, so storeNames is not refreshed from the new certificate.
			this.certificate = new Certificate(this.storeType, this.storeBytes, this.storeProvider, name);
		}

		internal void ImportToStore(string name, int flags)
		{
			IServerApi store = this.CreateStore();
			try
			{
				// Same open, call and close pattern as AddToStore, but the loaded Certificate
				// object itself is passed instead of certificate.z().
				store.AddGeneratedCertificate(name, flags, this.validityDays, this.certificate, null, this.GetStoreNames(), this.providerName, this.keyLength);
			}
			finally
			{
				store.CloseStore();
			}
			this.certificate = new Certificate(this.storeType, this.storeBytes, this.storeProvider, name);
		}

		internal void DeleteCertificate()
		{
			if (this.certificate == null)
			{
				string message = "A certificate must be specified prior to this operation.";
				throw new ServerException(272, message);
			}
			// SetCertificate(null) afterwards keeps storeNames, as it does for any null
			// certificate.
			this.certificate.h();
			this.SetCertificate(null);
		}

		internal void AddCertificateProperty(string fileName, string password, string subjectName)
		{
			IServerApi store = this.CreateStore();
			try
			{
				store.ImportPfxFile(fileName, password, subjectName, this.importAction);
			}
			finally
			{
				store.CloseStore();
			}
		}

		internal void SetCertificateProperty(string fileName, string password)
		{
			// Uses the store from the current certificate instead of CreateStore, so the store
			// fields do not apply; a null certificate throws NullReferenceException.
			IServerApi store = this.certificate.af();
			store.ExportPfx(fileName, password);
		}

		internal void CreateKeySet(string containerName)
		{
			if (ConnectionBase.UsePlatformSecurity)
			{
				IntPtr zero = IntPtr.Zero;
				IntPtr zero2 = IntPtr.Zero;
				try
				{
					// The first attempt uses flag value 0 and the second flag value 8; only when
					// both fail does the last error message go into ServerException 221.
					if (!CertContextFactory.b1(ref zero, containerName, this.providerName, 1U, 0U))
					{
						if (!CertContextFactory.b1(ref zero, containerName, this.providerName, 1U, 8U))
						{
							string text = string.Format("Could not create new keyset: {0}", NativeMethods.GetLastErrorMessage());
							throw new ServerException(221, text);
						}
					}
					// A successful lookup of an existing key under keyType aborts with 221 rather
					// than replacing it.
					if (CertContextFactory.b7(zero, this.keyType, ref zero2))
					{
						string text = "Could not generate key: a key with that name already exists.";
						throw new ServerException(221, text);
					}
					// keyBits sits in the upper 16 bits with 1 in the lowest: for 1024 the value
					// is 1024 << 16 | 1 = 67108865 (0x04000001).
					if (!CertContextFactory.b3(zero, this.keyType, (uint)(this.keyBits << 16 | 1), ref zero2))
					{
						string str = NativeMethods.GetLastErrorMessage();
						throw new ServerException(222, "Could not generate key: " + str);
					}
				}
				finally
				{
					// Both handles are released even when an error was thrown, and only if they
					// were obtained.
					if (zero != IntPtr.Zero)
					{
						CertContextFactory.b2(zero, 0U);
					}
					if (zero2 != IntPtr.Zero)
					{
						CertContextFactory.b4(zero2);
					}
				}
				return;
			}
			CspKeyContainerInfo cspKeyContainerInfo = new CspKeyContainerInfo(new CspParameters(1, this.providerName, containerName));
			// The managed path refuses a container that is already accessible; constructing
			// RSACryptoServiceProvider with these CspParameters then creates and persists the key,
			// so the unused variable is the whole effect.
			if (cspKeyContainerInfo.Accessible)
			{
				string message = "Could not generate key: a key with that name already exists.";
				throw new ServerException(221, message);
			}
			CspParameters cspParameters = new CspParameters(1, this.providerName, containerName);
			cspParameters.KeyNumber = this.keyType;
			RSACryptoServiceProvider rsacryptoServiceProvider = new RSACryptoServiceProvider(cspParameters);
		}

		internal void DeleteKeySet(string containerName)
		{
			if (ConnectionBase.UsePlatformSecurity)
			{
				IntPtr zero = IntPtr.Zero;
				try
				{
					// Flag value 16 is used here in place of the creation flags; failure gives
					// ServerException 221 with no system message.
					if (!CertContextFactory.b1(ref zero, containerName, this.providerName, 1U, 16U))
					{
						throw new ServerException(221, "Could not delete keyset.");
					}
				}
				finally
				{
					if (zero != IntPtr.Zero)
					{
						CertContextFactory.b2(zero, 0U);
					}
				}
				return;
			}
			RSACryptoServiceProvider rsacryptoServiceProvider = new RSACryptoServiceProvider(new CspParameters(1, this.providerName, containerName));
			// With PersistKeyInCsp false, Clear removes the container's key from the provider.
			rsacryptoServiceProvider.PersistKeyInCsp = false;
			rsacryptoServiceProvider.Clear();
		}

		internal string CreateCertificateRequest(string subjectName, string containerName)
		{
			if (ConnectionBase.UsePlatformSecurity)
			{
				ByteBuffer buffer = new ByteBuffer();
				SubjectEncoder encoder = new SubjectEncoder();
				KeyContainer container = new KeyContainer();
				try
				{
					// Any failure to open the container or its key, not just a missing one, leads
					// to CreateKeySet and a single retry; errors from the retry propagate.
					container.AcquireContext(this.providerName, containerName);
					container.GetUserKey(this.keyType);
				}
				catch
				{
					this.CreateKeySet(containerName);
					container.AcquireContext(this.providerName, containerName);
					container.GetUserKey(this.keyType);
				}
				try
				{
					// Subject parsing errors are rewrapped as ServerException 283, keeping the
					// inner exception.
					encoder.a(subjectName);
				}
				catch (CertificateException ex)
				{
					throw new ServerException(ex, 283, ex.Message);
				}
				RequestParams requestParams = default(RequestParams);
				requestParams.b = encoder.a();
				requestParams.d = 0;
				requestParams.a = 0;
				int num = 1000;
				try
				{
					// The value 1000 is passed as the first argument and the result is written
					// into requestParams.c.
					CertChainApi.a(num, container.GetProviderHandle(), this.keyType, ref requestParams.c);
				}
				catch (CertificateException ex2)
				{
					throw new ServerException(ex2, 283, ex2.Message);
				}
				// The standard sha1WithRSAEncryption object identifier, null-terminated for the
				// native call.
				byte[] bytes = ByteUtilities.f("1.2.840.113549.1.1.5" + Convert.ToChar(0));
				num = 2000;
				// A 2000-byte buffer is offered, num is passed by reference, and the array is then
				// cut to the returned num.
				byte[] array = new byte[num];
				try
				{
					CertChainApi.a(container.GetProviderHandle(), this.keyType, bytes, requestParams, array, ref num);
				}
				catch (CertificateException ex3)
				{
					throw new ServerException(ex3, ConnectionBase.ErrorCode285, ex3.Message);
				}
				array = ByteUtilities.k(array, 0, num);
				// The DER request is wrapped with the NEW CERTIFICATE REQUEST label before being
				// turned into a string.
				buffer.Append(ByteUtilities.c(array, "NEW CERTIFICATE REQUEST"));
				return ByteUtilities.f(buffer.ToArray());
			}
			CspKeyContainerInfo cspKeyContainerInfo = new CspKeyContainerInfo(new CspParameters(1, this.providerName, containerName));
			// Unlike the native path, the managed path does not create a missing key; it throws
			// 221 instead.
			if (!cspKeyContainerInfo.Accessible)
			{
				string message = "Could not find key: a key with that name does not exist.";
				throw new ServerException(221, message);
			}
			CspParameters cspParameters = new CspParameters(1, this.providerName, containerName);
			cspParameters.KeyNumber = this.keyType;
			RSACryptoServiceProvider rsacryptoServiceProvider = new RSACryptoServiceProvider(cspParameters);
			RSAParameters rsaparameters = rsacryptoServiceProvider.ExportParameters(false);
			RsaPublicKeySequence publicKey = new RsaPublicKeySequence();
			publicKey.ModulusValue.Content = new BigInteger(1, rsaparameters.Modulus).q();
			publicKey.ExponentValue.Content = new BigInteger(1, rsaparameters.Exponent).q();
			byte[] array2 = publicKey.GetBytes();
			// A leading zero byte is added because a DER BIT STRING starts with the count of
			// unused bits; a 140-byte key sequence becomes 141 bytes with byte 0 set to 0.
			byte[] array3 = new byte[array2.Length + 1];
			Array.Copy(array2, 0, array3, 1, array2.Length);
			CertificationRequest request = new CertificationRequest();
			request.RequestInfo.Subject.WrappedRdnSequence = Base64Util.EncodeDistinguishedName(subjectName);
			request.RequestInfo.SubjectPublicKeyInfo.AlgorithmIdentifier.OuterHeader.ObjectId = ObjectIdentifiers.RsaEncryptionOid;
			request.RequestInfo.SubjectPublicKeyInfo.PublicKeyBits.Content = array3;
			request.SignatureAlgorithm.OuterHeader.ObjectId = ObjectIdentifiers.Sha1WithRsaOid;
			// Only RequestInfo is signed, with a Sha1Hash instance matching the Sha1WithRsaOid set
			// above; the signature gets the same leading zero byte, so a 128-byte signature is
			// stored as 129 bytes.
			array2 = rsacryptoServiceProvider.SignData(request.RequestInfo.GetBytes(), new Sha1Hash());
			byte[] array4 = new byte[array2.Length + 1];
			Array.Copy(array2, 0, array4, 1, array2.Length);
			request.Signature.Content = array4;
			array2 = request.GetBytes();
			return ByteUtilities.f(ByteUtilities.c(array2, "NEW CERTIFICATE REQUEST"));
		}

		internal string DecodeCertificate(byte[] data, long serialNumber)
		{
			// Uses the current certificate's store and the current validityDays; a null
			// certificate throws NullReferenceException.
			IServerApi store = this.certificate.af();
			return store.CreateCertificateRequest(data, serialNumber, this.validityDays);
		}

		internal void ImportPrivateKey(byte[] data, string containerName)
		{
			IServerApi store = this.CreateStore();
			try
			{
				// keyType and providerName go with the data; the store is closed even if
				// installation fails.
				store.InstallPrivateKey(data, containerName, this.providerName, this.keyType);
			}
			finally
			{
				store.CloseStore();
			}
		}

		internal string ListCertificates()
		{
			if (ConnectionBase.UsePlatformSecurity)
			{
				// Only the native path is supported; otherwise ErrorCode702 is thrown naming the
				// framework.
				uint num = 4026531840U;
				uint num2 = 1U;
				byte[] array = new byte[1000];
				// The length offered is one short of the buffer and is reset after each call, so
				// the last byte stays zero for ReadNullTerminated.
				int num3 = array.Length - 1;
				this.output = new StringWriter();
				KeyContainer container = new KeyContainer();
				container.AcquireContext(this.providerName, null, num);
				string text = "";
				// num2 is 1 only for the first call and 0 afterwards; each pass first calls
				// ThrowPendingErrors so an error stored by a callback stops the loop.
				while (CertContextFactory.b5(container.GetProviderHandle(), 2U, array, ref num3, num2))
				{
					this.ThrowPendingErrors();
					num2 = 0U;
					text = this.ReadNullTerminated(array);
					num3 = array.Length - 1;
					KeyContainer keyContainer = new KeyContainer();
					try
					{
						keyContainer.AcquireContext(this.providerName, text, 0U);
						this.WriteKeyProperty(keyContainer, 1, text);
						this.WriteKeyProperty(keyContainer, 2, text);
					}
					catch
					{
						// Any failure opening a container or reading its keys writes a record with
						// key spec 0, an empty algorithm and length 0; if spec 1 was written
						// before spec 2 failed, the container gets both records.
						this.WriteStoreRecord(text, 0, "", 0);
					}
				}
				return this.output.ToString();
			}
			throw new ServerException(ConnectionBase.ErrorCode702, "Functionality not available on " + EnvironmentInfo.GetFrameworkName() + ".");
		}

		private string ReadNullTerminated(byte[] data)
		{
			byte[] array = data;
			byte[] array2 = new byte[1];
			// Searches for the first zero byte and decodes only the bytes before it.
			int num = ByteBuffer.IndexOf(array, array2);
			return ByteUtilities.e(data, 0, num);
		}

		internal void WriteKeyProperty(KeyContainer container, int keySpec, string name)
		{
			// Containers without a key for keySpec write nothing; when a property query fails its
			// value stays "" or 0 but the record is still written.
			if (container.TryGetUserKey(keySpec) && container.GetKeyHandle() != IntPtr.Zero)
			{
				int length = 0;
				byte[] array = new byte[1000];
				int num = array.Length;
				string algorithm = "";
				if (CertContextFactory.b6(container.GetKeyHandle(), 7U, array, ref num, 0U))
				{
					algorithm = NameText.a(CertContextFactory.a(3U, array, 0));
				}
				if (CertContextFactory.b6(container.GetKeyHandle(), 9U, array, ref num, 0U))
				{
					// Reads the first four bytes of the second result as an Int32 in machine byte
					// order.
					length = BitConverter.ToInt32(array, 0);
				}
				this.WriteStoreRecord(name, keySpec, algorithm, length);
			}
		}

		internal void ResetState()
		{
			this.InitializeDefaults();
		}

		/// <summary>
		/// Resets the certificate, store, key-type and subject fields; keyLength, validityDays,
		/// providerName, importAction, outputFormat and comment keep their values.
		/// </summary>
		private void InitializeDefaults()
		{
			this.friendlyName = ConnectionBase.EmptyText;
			this.publicExponent = 65537;
			this.keyType = 1;
			this.SetCertificate(null);
			this.storeType = 0;
			this.storeBytes = ByteUtilities.f("MY");
			this.storeProvider = ConnectionBase.EmptyText;
			this.keyName = ConnectionBase.EmptyText;
			this.subject = ConnectionBase.EmptyText;
			this.keyBits = 1024;
			// The encoded subject is seeded from the current tick count, so each reset gives a
			// different value.
			this.SetEncodedSubject("" + DateTime.Now.Ticks);
		}

		internal string ListCurrentUserStores()
		{
			this.output = new StringWriter();
			if (ConnectionBase.UsePlatformSecurity)
			{
				// ThrowPendingErrors gets the first chance to throw, so an exception stored during
				// the callback takes precedence over the generic 279 error.
				if (!CertContextFactory.a(ConnectionBase.MaxBufferSize, IntPtr.Zero, IntPtr.Zero, this.storeEnumCallback))
				{
					this.ThrowPendingErrors();
					string message = string.Format("Error enumerating certificate stores: {0}", NativeMethods.GetLastErrorMessage());
					throw new ServerException(279, message);
				}
			}
			else
			{
				// Without platform security the store names are the subkeys under
				// SystemCertificates in the current user hive.
				this.ListRegistryStores(Registry.CurrentUser);
			}
			return this.output.ToString();
		}

		internal string ListLocalMachineStores()
		{
			this.output = new StringWriter();
			if (ConnectionBase.UsePlatformSecurity)
			{
				// Same as ListCurrentUserStores but with flag value 131072 and the local machine
				// hive.
				if (!CertContextFactory.a(131072, IntPtr.Zero, IntPtr.Zero, this.storeEnumCallback))
				{
					this.ThrowPendingErrors();
					string message = string.Format("Error enumerating certificate stores: {0}", NativeMethods.GetLastErrorMessage());
					throw new ServerException(279, message);
				}
			}
			else
			{
				this.ListRegistryStores(Registry.LocalMachine);
			}
			return this.output.ToString();
		}

		private void ListRegistryStores(RegistryKey root)
		{
			RegistryKey registryKey = root.OpenSubKey(SystemCertificatesKey);
			if (registryKey == null)
			{
				// A missing key writes nothing, so the caller returns an empty string.
				return;
			}
			foreach (string text in registryKey.GetSubKeyNames())
			{
				// Each subkey name passes through ByteUtilities.h before it is written and
				// forwarded to the callback.
				string text2 = ByteUtilities.h(text);
				this.WriteLine(text2);
			}
		}

		private string NormalizeCommaList(string value)
		{
			return ByteUtilities.a(ByteUtilities.a(value, ",", true, false), ",");
		}

		internal string ExportStoreContents()
		{
			this.output = new StringWriter();
			IServerApi store = this.CreateStore();
			try
			{
				// output is reset before this instance is handed to the store, and read only after
				// the store has been closed.
				store.ForEachCertificate(this);
			}
			finally
			{
				store.CloseStore();
			}
			return this.output.ToString();
		}

		private IServerApi CreateStore()
		{
			IServerApi store = null;
			if (ConnectionBase.UsePlatformSecurity)
			{
				// Platform security overrides storeType; otherwise 0 and 1 use CertificateStore, 6
				// and above CertificateStoreBase, 2 and 3 ServiceStore, and 4, 5 or negative
				// values throw 271.
				store = new WindowsCertStore();
			}
			else if (this.storeType == 0 || this.storeType == 1)
			{
				store = new CertificateStore();
			}
			else if (this.storeType >= 6)
			{
				store = new CertificateStoreBase();
			}
			else if (this.storeType == 3 || this.storeType == 2)
			{
				store = new ServiceStore();
			}
			else
			{
				string message = "Store type not supported.";
				throw new ServerException(271, message);
			}
			// The returned store is already open; callers must call CloseStore.
			store.OpenStore(this.storeType, this.storeBytes, this.storeProvider);
			return store;
		}

		internal string ListCertificateChain()
		{
			if (this.certificate == null)
			{
				string message = "A certificate must be specified prior to this operation.";
				throw new ServerException(272, message);
			}
			this.output = new StringWriter();
			int num = 0;
			int num2 = 0;
			if (ConnectionBase.UsePlatformSecurity)
			{
				IntPtr zero = IntPtr.Zero;
				IntPtr intPtr = this.certificate.l();
				// Chain counts stay 0 when platform security is off or the certificate has no
				// native handle.
				if (intPtr != IntPtr.Zero)
				{
					try
					{
						zero = CertChainApi.j(intPtr);
						StoreCounts counts = CertChainApi.b(zero);
						num = counts.a;
						num2 = counts.b;
					}
					catch (CertificateException ex)
					{
						// A CertificateException while building or reading the chain becomes 274;
						// the chain handle is freed either way.
						throw new ServerException(ex, 274, ex.Message);
					}
					finally
					{
						if (zero != IntPtr.Zero)
						{
							CertContextFactory.b(zero);
						}
					}
				}
			}
			// Every certificate from certificate.n() gets the same two counts.
			foreach (Certificate cert in this.certificate.n())
			{
				this.WriteDetailedRecord(cert.c(), cert.u(), cert.e(), cert.ae(), num, num2);
			}
			return this.output.ToString();
		}

		private bool OnStoreEnumerated(IntPtr storeName, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr argument)
		{
			this.WriteLine(Marshal.PtrToStringUni(storeName));
			// Returns false once PendingError is set, so a stored error can end the enumeration
			// and then surface through ThrowPendingErrors in the caller.
			return this.PendingError == null;
		}

		internal virtual void WriteDetailedRecord(byte[] encoded, string subjectName, string issuer, string serialNumber, int errorStatus, int infoStatus)
		{
			if (this.callback != null)
			{
				this.callback.e0(encoded, subjectName, issuer, serialNumber, errorStatus, infoStatus);
			}
			// Fields 3 and 4 are hexadecimal: an errorStatus of 32 prints as 20.
			this.output.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[]
			{
				subjectName,
				issuer,
				serialNumber,
				errorStatus,
				infoStatus
			});
		}

		internal virtual void WriteFlagRecord(byte[] encoded, string subjectName, string issuer, string serialNumber, bool hasPrivateKey)
		{
			if (this.callback != null)
			{
				this.callback.e1(encoded, subjectName, issuer, serialNumber, hasPrivateKey);
			}
			// hasPrivateKey prints as True or False.
			this.output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[]
			{
				subjectName,
				issuer,
				serialNumber,
				hasPrivateKey
			});
		}

		internal virtual void WriteStoreRecord(string containerName, int keySpec, string algorithm, int length)
		{
			if (this.callback != null)
			{
				this.callback.e3(containerName, keySpec, algorithm, length);
			}
			// keySpec prints in decimal, 0 for the failure records from ListCertificates.
			this.output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[]
			{
				containerName,
				keySpec,
				algorithm,
				length
			});
		}

		public override void Report(int code, string message)
		{
			// Reports go only to the callback; nothing is added to output.
			if (this.callback != null)
			{
				this.callback.e2(code, message);
			}
		}

		internal virtual void WriteLine(string text)
		{
			if (this.callback != null)
			{
				this.callback.e4(text);
			}
			// The callback sees the line before output does; output must already exist.
			this.output.WriteLine(text);
		}
	}
}

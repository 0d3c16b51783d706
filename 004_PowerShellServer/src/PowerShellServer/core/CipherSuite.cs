/*
 * Describes TLS-style cipher suites, each pairing a key-exchange kind, a MAC hash and a block
 * cipher, and keeps a static registry of them keyed by suite code. The static suite fields at the
 * end register themselves in SuitesByCode and DefaultSuites while the class initializes.
 * GetSuiteCodes turns a cipher list string into codes to offer. SelectSuites picks the first
 * offered code that fits the list and the certificate, and FindByCode hands out an initialized
 * clone. A clone needs SetKeyAndIv and SetMacKey before Encrypt, Decrypt or ComputeMac, and it
 * caches its own encryptor and decryptor.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace PowerShellServer.core
{
	/// <summary>
	/// Instances built with register true act as shared templates in the static registry. Clone
	/// makes an unregistered copy that carries its own cipher, MAC and cached transforms.
	/// </summary>
	internal class CipherSuite
	{
		/// <summary>
		/// This form registers the new suite, and every static suite field below uses it.
		/// </summary>
		public CipherSuite(string name, int code, int keyExchange, int macAlgorithm, string cipherName, int keyBits, int versionValue, int fixedLength) : this(name, code, keyExchange, macAlgorithm, cipherName, keyBits, versionValue, fixedLength, true)
		{
		}

		public CipherSuite(string name, int code, int keyExchange, int macAlgorithm, string cipherName, int keyBits, int versionValue, int fixedLength, bool register)
		{
			this.name = name;
			this.code = code;
			this.keyExchange = keyExchange;
			this.macAlgorithm = macAlgorithm;
			this.versionValue = versionValue;
			this.fixedLength = fixedLength;
			this.cipherName = cipherName;
			// The key size is stored in bytes: 256 bits gives 32, 192 gives 24 and 40 gives 5.
			// Clone multiplies it back by 8 to rebuild the same bit count.
			this.keySize = keyBits / 8;
			if (register)
			{
				PlatformUtil.SetDictionaryValue(CipherSuite.SuitesByCode, code, this);
				// 16711680 masks bits 16 to 23 of the code. Every code shown here is below 65536,
				// so for example 61 & 16711680 = 0, and each registered suite joins DefaultSuites
				// in declaration order.
				if ((code & 16711680) == 0)
				{
					CipherSuite.DefaultSuites.Add(this);
				}
			}
		}

		/// <summary>
		/// Must run before anything that touches cipher or mac, such as GetBlockSize, GetHashSize,
		/// Encrypt or ComputeMac. Registered instances never call it; only Clone does.
		/// </summary>
		public void Initialize()
		{
			this.cipher = CryptoHelper.f(this.cipherName);
			// A null from CryptoHelper.f means the named cipher is unavailable, so the suite
			// cannot be used.
			if (this.cipher == null)
			{
				throw new CryptographicException("Cipher Algorithm '" + this.cipherName + "' not supported");
			}
			CryptoHelper.a(this.cipher, CipherMode.CBC);
			CryptoHelper.a(this.cipher, PaddingMode.None);
			this.mac = this.CreateHash();
		}

		public string GetCipherName()
		{
			return this.cipherName;
		}

		public int GetHashSize()
		{
			return CryptoHelper.b(this.mac) / 8;
		}

		public int GetBlockSize()
		{
			return this.cipher.BlockSize;
		}

		public int GetKeySize()
		{
			return this.keySize;
		}

		/// <summary>
		/// Export suites report 8 bytes when the cipher is DES and 16 otherwise. Every export suite
		/// shown uses DES, so they all give 8, against a stored key size of 5.
		/// </summary>
		public int GetEffectiveKeySize()
		{
			if (this.IsExport())
			{
				return this.cipherName.Equals("DES") ? 8 : 16;
			}
			return this.GetKeySize();
		}

		public int GetIvLength()
		{
			// BlockSize is in bits, so AES (128) gives a 16-byte IV and DES or 3DES (64) gives 8.
			return this.GetBlockSize() / 8;
		}

		public int GetKeyExchange()
		{
			return this.keyExchange;
		}

		/// <summary>
		/// Maps kinds 1-2 to RSA, 3-4 to DH, 5-8 to DH Ephemeral and 9-10 to DH Anonymous; 0 or any
		/// other value yields null.
		/// </summary>
		public string GetKeyExchangeAlgorithm()
		{
			int keyExchange = this.GetKeyExchange();
			switch (keyExchange)
			{
			case 1:
			case 2:
				return "RSA";
			case 3:
			case 4:
				return "DH";
			case 5:
			case 6:
			case 7:
			case 8:
				return "DH Ephemeral";
			default:
				if (keyExchange != 9 && keyExchange != 10)
				{
					return null;
				}
				return "DH Anonymous";
			}
		}

		/// <summary>
		/// The key and IV must be set before the first GetEncryptor or GetDecryptor call.
		/// CreateEncryptor and CreateDecryptor capture the algorithm's key and IV at the moment the
		/// transform is made.
		/// </summary>
		public void SetKeyAndIv(byte[] key, byte[] iv)
		{
			CryptoHelper.b(this.cipher, iv);
			CryptoHelper.a(this.cipher, key);
		}

		public void SetMacKey(byte[] key)
		{
			CryptoHelper.a(this.mac, key);
			// The caller's array itself is kept, not a copy, so later changes to it show through
			// GetMacKey.
			this.macKey = key;
		}

		public byte[] GetMacKey()
		{
			return this.macKey;
		}

		/// <summary>
		/// The encryptor is created once and reused, so CBC chaining state carries from one Encrypt
		/// call to the next. A new key therefore needs a new instance, such as a fresh Clone.
		/// </summary>
		public ICryptoTransform GetEncryptor()
		{
			if (this.encryptor == null)
			{
				this.encryptor = this.cipher.CreateEncryptor();
			}
			return this.encryptor;
		}

		public ICryptoTransform GetDecryptor()
		{
			if (this.decryptor == null)
			{
				this.decryptor = this.cipher.CreateDecryptor();
			}
			return this.decryptor;
		}

		/// <summary>
		/// MD5 (macAlgorithm 1) gets the 48-byte pad, while SHA1 and SHA256 both get the 40-byte
		/// one.
		/// </summary>
		public byte[] GetInnerPad()
		{
			if (this.macAlgorithm == 1)
			{
				return CipherSuite.Ssl3InnerPadMd5;
			}
			return CipherSuite.Ssl3InnerPadSha;
		}

		public byte[] GetOuterPad()
		{
			if (this.macAlgorithm == 1)
			{
				return CipherSuite.Ssl3OuterPadMd5;
			}
			return CipherSuite.Ssl3OuterPadSha;
		}

		public string GetHashName()
		{
			switch (this.macAlgorithm)
			{
			case 1:
				return "MD5";
			case 2:
				return "SHA1";
			case 3:
				return "SHA256";
			default:
				return null;
			}
		}

		public byte[] ComputeMac(byte[] data)
		{
			return this.mac.ComputeHash(data);
		}

		/// <summary>
		/// Output is written back into the input array, so the caller's buffer is overwritten and
		/// returned. TransformBlock works on whole blocks, so data should already be a multiple of
		/// GetIvLength() bytes.
		/// </summary>
		public byte[] Encrypt(byte[] data)
		{
			ICryptoTransform cryptoTransform = this.GetEncryptor();
			byte[] array = data;
			int count = cryptoTransform.TransformBlock(data, 0, data.Length, array, 0);
			return array;
		}

		/// <summary>
		/// Uses the same in-place pattern as Encrypt, with the cached decryptor.
		/// </summary>
		public byte[] Decrypt(byte[] data)
		{
			ICryptoTransform cryptoTransform = this.GetDecryptor();
			byte[] array = data;
			int count = cryptoTransform.TransformBlock(data, 0, data.Length, array, 0);
			return array;
		}

		public int GetSuiteCode()
		{
			return this.code;
		}

		public bool IsAnonymous()
		{
			return this.keyExchange == 9 || this.keyExchange == 10;
		}

		/// <summary>
		/// Kinds 1, 2, 4, 7 and 8 count as RSA-key suites, which SelectSuites matches with
		/// certificate type 1.
		/// </summary>
		public bool UsesRsaKey()
		{
			return this.keyExchange == 1 || this.keyExchange == 2 || this.keyExchange == 4 || this.keyExchange == 7 || this.keyExchange == 8;
		}

		/// <summary>
		/// Kinds 3, 5 and 6 pair with certificate type 2 in SelectSuites. The anonymous kinds 9 and
		/// 10 fall in neither group.
		/// </summary>
		public bool UsesDssKey()
		{
			return this.keyExchange == 3 || this.keyExchange == 5 || this.keyExchange == 6;
		}

		public bool IsExport()
		{
			return this.keyExchange == 2 || this.keyExchange == 8 || this.keyExchange == 6 || this.keyExchange == 10;
		}

		/// <summary>
		/// Looks for the upper-cased suite name among the entries ByteUtilities.a returns for the
		/// list. For example, TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA is searched for as
		/// TLS_DH_ANON_EXPORT_WITH_DES40_CBC_SHA.
		/// </summary>
		public bool MatchesCipherList(string cipherList)
		{
			return Array.IndexOf(ByteUtilities.a(cipherList, ";", true), this.ToString().ToUpper()) >= 0;
		}

		/// <summary>
		/// Suites with macAlgorithm 3 (SHA256) pass only at version values of 771 or higher; all
		/// other suites pass at any version.
		/// </summary>
		public bool IsVersionSupported(int version)
		{
			return version >= 771 || this.macAlgorithm != 3;
		}

		/// <summary>
		/// Only version 771 gets the stored value, which is 1 for every suite shown; any other
		/// version gets 0.
		/// </summary>
		public int GetValueForVersion(int version)
		{
			if (version == 771)
			{
				return this.versionValue;
			}
			return 0;
		}

		public int GetFixedLength()
		{
			return this.fixedLength;
		}

		/// <summary>
		/// A '*' anywhere in the list returns every default suite in declaration order, with no
		/// version check. Otherwise each listed name is looked up exactly, and unknown or
		/// version-incompatible names are dropped, so the result can be empty.
		/// </summary>
		public static int[] GetSuiteCodes(string cipherList, int version)
		{
			ObjectList suites = CipherSuite.DefaultSuites;
			if (cipherList.IndexOf("*") == -1)
			{
				string[] names = ByteUtilities.a(cipherList, ";", true);
				suites = new ObjectList();
				for (int i = 0; i < names.Length; i++)
				{
					CipherSuite suite = CipherSuite.FindByName(names[i]);
					if (suite != null && suite.IsVersionSupported(version))
					{
						suites.Add(suite);
					}
				}
			}
			int[] codes = new int[suites.CountItems()];
			for (int j = 0; j < codes.Length; j++)
			{
				codes[j] = ((CipherSuite)suites.ItemAt(j)).code;
			}
			return codes;
		}

		/// <summary>
		/// Returns an initialized clone so each caller gets its own cipher, MAC and transforms. An
		/// unknown code gives null, and Initialize may throw if the cipher is unavailable.
		/// </summary>
		public static CipherSuite FindByCode(int code)
		{
			CipherSuite suite = (CipherSuite)PlatformUtil.GetDictionaryValue(CipherSuite.SuitesByCode, code);
			if (suite != null)
			{
				return suite.Clone();
			}
			return null;
		}

		/// <summary>
		/// Walks codes in the given order and returns the first match, so the order of codes sets
		/// preference. Unlike FindByCode, it returns the shared registered instance, not a clone.
		/// </summary>
		public static CipherSuite SelectSuites(int[] codes, Certificate certificate, string cipherList, bool excludeAnonymous)
		{
			bool matchAll = cipherList.IndexOf("*") >= 0;
			ObjectList candidates = new ObjectList();
			for (int i = 0; i < codes.Length; i++)
			{
				CipherSuite suite = (CipherSuite)PlatformUtil.GetDictionaryValue(CipherSuite.SuitesByCode, codes[i]);
				if (suite != null && (matchAll || suite.MatchesCipherList(cipherList)))
				{
					// Anonymous suites are taken without a certificate. When excludeAnonymous is
					// set they fall to the certificate branch, where neither key check accepts
					// them, so they are skipped.
					if (suite.IsAnonymous() && !excludeAnonymous)
					{
						candidates.Add(suite);
					}
					else if (certificate != null)
					{
						// Certificate type 1 accepts RSA-key suites and type 2 accepts DSS-key
						// suites. With no certificate, only anonymous suites can be chosen.
						if (certificate.ab() == 1 && suite.UsesRsaKey())
						{
							candidates.Add(suite);
						}
						else if (certificate.ab() == 2 && suite.UsesDssKey())
						{
							candidates.Add(suite);
						}
					}
				}
			}
			if (candidates.CountItems() > 0)
			{
				return (CipherSuite)candidates.ItemAt(0);
			}
			return null;
		}

		public override string ToString()
		{
			return this.name;
		}

		/// <summary>
		/// register is false, so the copy neither replaces the registry entry nor joins
		/// DefaultSuites again. keySize * 8 restores the bit count, e.g. 5 * 8 = 40.
		/// </summary>
		public CipherSuite Clone()
		{
			CipherSuite suite = new CipherSuite(this.name, this.code, this.keyExchange, this.macAlgorithm, this.cipherName, this.keySize * 8, this.versionValue, this.fixedLength, false);
			suite.Initialize();
			return suite;
		}

		/// <summary>
		/// MAC numbering is 1 for HMAC-MD5, 2 for HMAC-SHA1 and 3 for HmacWithKey. Any other value
		/// leaves mac null, and ComputeMac then throws.
		/// </summary>
		private KeyedHash CreateHash()
		{
			switch (this.macAlgorithm)
			{
			case 1:
				return new HmacMd5();
			case 2:
				return new HmacSha1();
			case 3:
				return new HmacWithKey();
			default:
				return null;
			}
		}

		/// <summary>
		/// Makes a case-sensitive exact match against stored names, searching DefaultSuites only;
		/// the first match wins.
		/// </summary>
		private static CipherSuite FindByName(string name)
		{
			for (int i = 0; i < CipherSuite.DefaultSuites.CountItems(); i++)
			{
				CipherSuite suite = (CipherSuite)CipherSuite.DefaultSuites.ItemAt(i);
				if (name.Equals(suite.name))
				{
					return suite;
				}
			}
			return null;
		}

		public const int KeyExchangeNone = 0;

		public const int KeyExchangeRsa = 1;

		public const int KeyExchangeRsaExport = 2;

		public const int KeyExchangeDhDss = 3;

		public const int KeyExchangeDhRsa = 4;

		public const int KeyExchangeDheDss = 5;

		public const int KeyExchangeDheDssExport = 6;

		public const int KeyExchangeDheRsa = 7;

		public const int KeyExchangeDheRsaExport = 8;

		public const int KeyExchangeDhAnon = 9;

		public const int KeyExchangeDhAnonExport = 10;

		public const int CipherNone = 0;

		public const int CipherRc4 = 1;

		public const int CipherRc2 = 2;

		public const int CipherDes = 3;

		public const int CipherTripleDes = 4;

		public const int CipherAes = 5;

		public const int Tls12Version = 12;

		public const int MacMd5 = 1;

		private string name;

		private int code;

		private int keyExchange;

		private int macAlgorithm;

		private int versionValue;

		private int fixedLength;

		private string cipherName;

		private int keySize;

		private KeyedHash mac;

		private byte[] macKey;

		private SymmetricAlgorithm cipher;

		private ICryptoTransform encryptor;

		private ICryptoTransform decryptor;

		/// <summary>
		/// Must stay declared above the suite fields. Static initializers run in textual order, and
		/// each suite constructor writes into this table and into DefaultSuites.
		/// </summary>
		private static Hashtable SuitesByCode = new Hashtable();

		/// <summary>
		/// Holds registered suites in declaration order. GetSuiteCodes returns this order for '*',
		/// and FindByName searches it.
		/// </summary>
		private static ObjectList DefaultSuites = new ObjectList();

		/// <summary>
		/// The MD5 inner pad is 48 bytes of 54; the SHA variant holds 40.
		/// </summary>
		public static byte[] Ssl3InnerPadMd5 = new byte[]
		{
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54
		};

		public static byte[] Ssl3InnerPadSha = new byte[]
		{
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54,
			54
		};

		/// <summary>
		/// The outer pads use byte 92, again 48 bytes for MD5 and 40 for SHA.
		/// </summary>
		public static byte[] Ssl3OuterPadMd5 = new byte[]
		{
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92
		};

		public static byte[] Ssl3OuterPadSha = new byte[]
		{
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92,
			92
		};

		/// <summary>
		/// The arguments are name, code, key-exchange kind, MAC kind, cipher name, key bits,
		/// version value and fixed length. Declaration order sets the default offer order: AES-256
		/// with SHA256 first, 40-bit export DES last.
		/// </summary>
		internal static CipherSuite RsaWithAes256CbcSha256 = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA256", 61, 1, 3, "AES", 256, 1, 12);

		internal static CipherSuite DheRsaWithAes256CbcSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA256", 107, 7, 3, "AES", 256, 1, 12);

		internal static CipherSuite DheDssWithAes256CbcSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA256", 106, 5, 3, "AES", 256, 1, 12);

		internal static CipherSuite DhAnonWithAes256CbcSha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA256", 109, 9, 3, "AES", 256, 1, 12);

		internal static CipherSuite RsaWithAes256CbcSha = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA", 53, 1, 2, "AES", 256, 1, 12);

		internal static CipherSuite DheRsaWithAes256CbcSha = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA", 57, 7, 2, "AES", 256, 1, 12);

		internal static CipherSuite DheDssWithAes256CbcSha = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA", 56, 5, 2, "AES", 256, 1, 12);

		internal static CipherSuite DhAnonWithAes256CbcSha = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA", 58, 9, 2, "AES", 256, 1, 12);

		internal static CipherSuite RsaWithAes128CbcSha256 = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA256", 60, 1, 3, "AES", 128, 1, 12);

		internal static CipherSuite DheRsaWithAes128CbcSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA256", 103, 7, 3, "AES", 128, 1, 12);

		internal static CipherSuite DheDssWithAes128CbcSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA256", 64, 5, 3, "AES", 128, 1, 12);

		internal static CipherSuite DhAnonWithAes128CbcSha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA256", 108, 9, 3, "AES", 128, 1, 12);

		internal static CipherSuite RsaWithAes128CbcSha = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA", 47, 1, 2, "AES", 128, 1, 12);

		internal static CipherSuite DheRsaWithAes128CbcSha = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA", 51, 7, 2, "AES", 128, 1, 12);

		internal static CipherSuite DheDssWithAes128CbcSha = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA", 50, 5, 2, "AES", 128, 1, 12);

		internal static CipherSuite DhAnonWithAes128CbcSha = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA", 52, 9, 2, "AES", 128, 1, 12);

		internal static CipherSuite RsaWith3DesEdeCbcSha = new CipherSuite("TLS_RSA_WITH_3DES_EDE_CBC_SHA", 10, 1, 2, "3DES", 192, 1, 12);

		internal static CipherSuite DheRsaWith3DesEdeCbcSha = new CipherSuite("TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", 22, 7, 2, "3DES", 192, 1, 12);

		internal static CipherSuite DheDssWith3DesEdeCbcSha = new CipherSuite("TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA", 19, 5, 2, "3DES", 192, 1, 12);

		internal static CipherSuite DhAnonWith3DesEdeCbcSha = new CipherSuite("TLS_DH_ANON_WITH_3DES_EDE_CBC_SHA", 27, 9, 2, "3DES", 192, 1, 12);

		internal static CipherSuite RsaWithDesCbcSha = new CipherSuite("TLS_RSA_WITH_DES_CBC_SHA", 9, 1, 2, "DES", 64, 1, 12);

		internal static CipherSuite DheRsaWithDesCbcSha = new CipherSuite("TLS_DHE_RSA_WITH_DES_CBC_SHA", 21, 7, 2, "DES", 64, 1, 12);

		internal static CipherSuite DheDssWithDesCbcSha = new CipherSuite("TLS_DHE_DSS_WITH_DES_CBC_SHA", 18, 5, 2, "DES", 64, 1, 12);

		internal static CipherSuite DhAnonWithDesCbcSha = new CipherSuite("TLS_DH_ANON_WITH_DES_CBC_SHA", 26, 9, 2, "DES", 64, 1, 12);

		/// <summary>
		/// Export suites use 40-bit keys, which gives a stored key size of 5 bytes.
		/// </summary>
		internal static CipherSuite RsaExportWithDes40CbcSha = new CipherSuite("TLS_RSA_EXPORT_WITH_DES40_CBC_SHA", 8, 2, 2, "DES", 40, 1, 12);

		internal static CipherSuite DhAnonExportWithDes40CbcSha = new CipherSuite("TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA", 25, 10, 2, "DES", 40, 1, 12);

		internal static CipherSuite DheDssExportWithDes40CbcSha = new CipherSuite("TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA", 17, 6, 2, "DES", 40, 1, 12);

		internal static CipherSuite DheRsaExportWithDes40CbcSha = new CipherSuite("TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA", 20, 8, 2, "DES", 40, 1, 12);
	}
}

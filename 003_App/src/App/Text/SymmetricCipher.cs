/*
 * Describes symmetric cipher suites. Each instance holds a code, a mode kind, a MAC kind, an
 * algorithm name and size values. The registering constructor stores every new instance in the
 * static Registry, and some of them in Instances. FindInstance and Select look ciphers up in
 * Registry by code, and FindCodes turns a name list into codes. A usable instance needs
 * Initialize, which Clone calls, before SetKeyIv, SetMacKey, ComputeMac, Encrypt or Decrypt,
 * because those use the algorithm and mac objects it creates.
 */
using System.Collections;
using System.Security.Cryptography;

using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	/// <summary>
	/// Cipher Suite
	/// </summary>
	internal sealed class SymmetricCipher
	{
		/// <summary>
		/// Static and shared by every instance. Only the constructor writes it, when z is true.
		/// FindInstance and Select read it with a boxed code.
		/// </summary>
		private static Hashtable Registry = new Hashtable();
		/// <summary>
		/// The constructor passes a cipher here only when bits 16–23 of its code are clear.
		/// FindByName and the default path of FindCodes read only this list.
		/// </summary>
		private static ObjectList Instances = new ObjectList();
		private string name;
		private int code;
		private int kind;
		private int macKind;
		private int versionSize;
		private int ivLength;
		private string algorithmName;
		/// <summary>
		/// Holds ks divided by 8, so ks is in bits, e.g. 128 gives 16. Clone multiplies it back by
		/// 8.
		/// </summary>
		private int keyBytes;
		private KeyedHmacBase mac;
		private byte[] macKey;
		private SymmetricAlgorithm algorithm;
		private ICryptoTransform encryptor;
		private ICryptoTransform decryptor;

		/// <summary>
		/// GetIv and GetKey choose between these by macKind: 1 picks the First pair, and any other
		/// value picks the Second.
		/// </summary>
		public static byte[] FirstVector;
		public static byte[] SecondVector;
		public static byte[] FirstSalt;
		public static byte[] SecondSalt;

		internal static SymmetricCipher PresetA;
		internal static SymmetricCipher PresetB;
		internal static SymmetricCipher PresetC;
		internal static SymmetricCipher PresetD;
		internal static SymmetricCipher PresetE;
		internal static SymmetricCipher PresetF;
		internal static SymmetricCipher PresetG;
		internal static SymmetricCipher PresetH;
		internal static SymmetricCipher PresetI;
		internal static SymmetricCipher PresetJ;
		internal static SymmetricCipher PresetK;
		internal static SymmetricCipher PresetL;
		internal static SymmetricCipher PresetM;
		internal static SymmetricCipher PresetN;
		internal static SymmetricCipher PresetO;
		internal static SymmetricCipher PresetP;
		internal static SymmetricCipher PresetQ;
		internal static SymmetricCipher PresetR;
		internal static SymmetricCipher PresetS;
		internal static SymmetricCipher PresetT;
		internal static SymmetricCipher PresetU;
		internal static SymmetricCipher PresetV;
		internal static SymmetricCipher PresetW;
		internal static SymmetricCipher PresetX;
		internal static SymmetricCipher PresetY;
		internal static SymmetricCipher PresetZ;
		internal static SymmetricCipher PresetAa;
		internal static SymmetricCipher PresetAb;

		/// <summary>
		/// Registering form: passes z = true so the new cipher is stored in the static tables.
		/// </summary>
		public SymmetricCipher(string n, int hn, int ka, int cse, string hb, int ks, int br, int caml)
			: this(n, hn, ka, cse, hb, ks, br, caml, true)
		{
			;
		}
		public SymmetricCipher(string n, int hn, int ka, int cse, string hb, int ks, int br, int caml, bool z)
		{
			name = n;
			code = hn;
			kind = ka;
			macKind = cse;
			versionSize = br;
			ivLength = caml;
			algorithmName = hb;
			keyBytes = ks / 8;
			if (z)
			{
				HashtableAccessor.r(SymmetricCipher.Registry, (object)hn, this);
				// The mask tests bits 16–23 of hn. For example 0x00002F passes, while 0x01002F
				// goes only to Registry, so name lookups never see it.
				if ((hn & 0xFF0000u) == 0u)
				{
					ListHelper.X(Instances, this, 257, 297);
				}
			}
		}
		/// <summary>
		/// Until this runs, algorithm and mac are null. CBC with no padding means Encrypt and
		/// Decrypt input must be a whole number of blocks. Throws CryptographicException when no
		/// algorithm is created for algorithmName.
		/// </summary>
		public void Initialize()
		{
			algorithm = CryptoUtil.CreateSymmetricAlgorithm(algorithmName);
			if (algorithm == null)
			{
				throw new CryptographicException(HelperElement.Concatenate(StringDecryptor.DecodeString4(748154415), algorithmName, StringDecryptor.Decode(1153487827), 551, 556));
			}
			CryptoUtil.SetCipherMode(algorithm, CipherMode.CBC);
			CryptoUtil.SetPaddingMode(algorithm, PaddingMode.None);
			mac = this.CreateMac();
		}
		public string GetAlgorithmName()
		{
			return algorithmName;
		}
		public int GetHashSize()
		{
			// Turns the MAC's bit size into bytes, e.g. 256 gives 32.
			return CryptoUtil.GetHashSize((HashAlgorithm)mac) / 8;
		}
		public int GetKeySize()
		{
			return Md4Hash.GetBlockSize(algorithm, 899, 921);
		}
		public int GetBlockBytes()
		{
			return keyBytes;
		}
		public int GetPaddingBytes()
		{
			// For authenticated kinds, returns 8 when SSLSockFilter.Q holds for algorithmName and
			// the decoded string, and 16 otherwise. Every other kind returns keyBytes.
			if (this.IsAuthenticated())
			{
				if (!SSLSockFilter.Q(algorithmName, StringDecryptor.Decode(1153487824), 326, 269))
				{
					return 16;
				}
				return 8;
			}
			return GetBlockBytes();
		}
		public int GetKeyBytes()
		{
			return GetKeySize() / 8;
		}
		public int GetKind()
		{
			return kind;
		}
		public string GetModeName()
		{
			// Maps kinds 1–2, 3–4, 5–8 and 9–10 to four mode names. Any other kind gives null.
			switch (GetKind())
			{
			case 1:
			case 2:
				return StringDecryptor.Decode(1153487825);
			case 3:
			case 4:
				return StringDecryptor.DecryptString2(2062723091);
			case 5:
			case 6:
			case 7:
			case 8:
				return StringDecryptor.DecryptText(226261492);
			case 9:
			case 10:
				return StringDecryptor.GetText(1768585114);
			default:
				return null;
			}
		}
		public void SetKeyIv(byte[] iv, byte[] key)
		{
			CryptoUtil.SetKey(algorithm, key);
			CryptoUtil.SetIV(algorithm, iv);
		}
		public void SetMacKey(byte[] k)
		{
			CryptoUtil.SetHashKey((KeyedHashAlgorithm)mac, k);
			macKey = k;
		}
		public byte[] GetMacKey()
		{
			return macKey;
		}
		public ICryptoTransform GetEncryptor()
		{
			// Created on first use and then cached, so every later Encrypt reuses this same
			// transform object; GetDecryptor works the same way.
			if (encryptor == null)
			{
				encryptor = ConnectionSettings.CreateEncryptor(algorithm, 187, 226);
			}
			return encryptor;
		}
		public ICryptoTransform GetDecryptor()
		{
			if (decryptor == null)
			{
				decryptor = HashHelper.o(algorithm, 303, 337);
			}
			return decryptor;
		}
		public byte[] GetIv()
		{
			if (macKind == 1)
			{
				return FirstVector;
			}
			return SecondVector;
		}
		public byte[] GetKey()
		{
			if (macKind != 1)
			{
				return SecondSalt;
			}
			return FirstSalt;
		}
		public string GetFamilyName()
		{
			switch (macKind)
			{
			case 1:
				return StringDecryptor.Decode(1153487838);
			case 2:
				return StringDecryptor.DecryptString2(2062723220);
			case 3:
				return StringDecryptor.DecryptText(226261359);
			default:
				return null;
			}
		}
		public byte[] ComputeMac(byte[] data)
		{
			return AesHelper.Q(mac, data, 830, 771);
		}
		/// <summary>
		/// The output is written back into the input array, and that array is returned, so the
		/// caller's plaintext buffer is overwritten.
		/// </summary>
		public byte[] Encrypt(byte[] data)
		{
			ICryptoTransform transform = this.GetEncryptor();
			byte[] k = data;
			transform.TransformBlock(data, 0, data.Length, k, 0);
			return k;
		}
		public byte[] Decrypt(byte[] data)
		{
			ICryptoTransform transform = this.GetDecryptor();
			byte[] k = data;
			transform.TransformBlock(data, 0, data.Length, k, 0);
			return k;
		}
		public int GetCipherCode()
		{
			return code;
		}
		/// <summary>
		/// Kind groups: stream is 9 and 10; alternate is 1, 2, 4, 7 and 8; counter is 3, 5 and 6;
		/// authenticated is 2, 6, 8 and 10. A kind can be in two groups, e.g. 8 is both alternate
		/// and authenticated.
		/// </summary>
		public bool IsStreamCipher()
		{
			if (kind == 9)
			{
				return true;
			}
			return kind == 10;
		}
		public bool IsAlternate()
		{
			if (kind == 1 || kind == 2 || kind == 4 || kind == 7)
			{
				return true;
			}
			return kind == 8;
		}
		public bool IsCounterMode()
		{
			if (kind == 3 || kind == 5)
			{
				return true;
			}
			return kind == 6;
		}
		public bool IsAuthenticated()
		{
			if (kind == 2 || kind == 8 || kind == 6)
			{
				return true;
			}
			return kind == 10;
		}
		public bool MatchesName(string k)
		{
			// Splits k on a decoded separator and drops empty pieces. Array.IndexOf compares
			// exactly and is case-sensitive, so a piece matches only if it equals this cipher's
			// upper-cased text.
			return System.Array.IndexOf(BinaryCodec.SplitStringIgnoreEmpty(k, StringDecryptor.DecodeString2(838501871), true), EnvironmentProbe.ToUpperCase(NetworkHelpers.ToText(this, 109, 0), 943, 946)) >= 0;
		}
		public bool SupportsVersion(int version)
		{
			// Ciphers with macKind 3 are accepted only at version 771 or above; all others are
			// accepted at any version. For example, version 770 with macKind 3 gives false.
			if (version >= 771)
			{
				return true;
			}
			return macKind != 3;
		}
		public int GetSizeFor(int version)
		{
			// Only exactly 771 returns versionSize. Any other version, including 772, gives 0.
			if (version == 771)
			{
				return versionSize;
			}
			return 0;
		}
		public int GetIvLength()
		{
			return ivLength;
		}
		public static int[] FindCodes(string text, int version)
		{
			ObjectList list = Instances;
			// When text lacks the decoded marker, a new list is built from the names in text,
			// skipping unknown names and those SupportsVersion rejects. When the marker is
			// present, all of Instances is used with no version check.
			if (SMIMECryptProv.IndexOfText(text, StringDecryptor.DecryptString(1421193917), 18, 27) == -1)
			{
				string[] names = BinaryCodec.SplitStringIgnoreEmpty(text, StringDecryptor.DecodeString2(838501871), true);
				list = new ObjectList();
				for (int i = 0; i < names.Length; i++)
				{
					SymmetricCipher cipher = FindByName(names[i]);
					if (cipher != null && cipher.SupportsVersion(version))
					{
						ListHelper.X(list, cipher, 41, 1);
					}
				}
			}
			int[] codes = new int[list.CountItems()];
			for (int i = 0; i < codes.Length; i++)
			{
				codes[i] = ((SymmetricCipher)list.GetElement(i)).code;
			}
			return codes;
		}
		/// <summary>
		/// Returns an initialized clone, so keys set by the caller stay off the registered
		/// instance. An unknown code gives null.
		/// </summary>
		public static SymmetricCipher FindInstance(int k)
		{
			SymmetricCipher cipher = (SymmetricCipher)HashtableAccessor.H(SymmetricCipher.Registry, (object)k);
			if (cipher == null)
			{
				return null;
			}
			return cipher.Clone();
		}
		public static SymmetricCipher Select(int[] codes, CryptoSession session, string filter, bool filterStream)
		{
			// matchAll is true when filter contains the decoded marker, which skips MatchesName.
			bool matchAll = SMIMECryptProv.IndexOfText(filter, StringDecryptor.DecryptString3(1537393718), 346, 339) >= 0;
			ObjectList list = new ObjectList();
			for (int i = 0; i < codes.Length; i++)
			{
				SymmetricCipher cipher = (SymmetricCipher)HashtableAccessor.H(SymmetricCipher.Registry, (object)codes[i]);
				if (cipher == null)
				{
					continue;
				}
				if (!matchAll && !cipher.MatchesName(filter))
				{
					continue;
				}
				// Stream ciphers are accepted without a session unless filterStream is set. In
				// that case they fall through to the status checks, and since kinds 9 and 10 are
				// neither alternate nor counter, they are never accepted there.
				if (cipher.IsStreamCipher() && !filterStream)
				{
					ListHelper.X(list, cipher, 112, 88);
					continue;
				}
				if (session == null)
				{
					continue;
				}
				// Status 1 accepts alternate kinds and status 2 accepts counter kinds. A null
				// session accepts no cipher that is not a stream cipher.
				if (session.GetStatus() == 1 && cipher.IsAlternate())
				{
					ListHelper.X(list, cipher, 972, 996);
					continue;
				}
				if (session.GetStatus() == 2 && cipher.IsCounterMode())
				{
					ListHelper.X(list, cipher, 177, 153);
				}
			}
			// Returns list element 0, which is the registered object itself, not an initialized
			// clone like the one FindInstance returns.
			if (list.CountItems() > 0)
			{
				return (SymmetricCipher)list.GetElement(0);
			}
			return null;
		}
		public override string ToString()
		{
			return name;
		}
		/// <summary>
		/// Passes z = false, so the copy is not registered, and turns keyBytes back into bits.
		/// Keys, the MAC key and cached transforms are not carried over.
		/// </summary>
		public SymmetricCipher Clone()
		{
			SymmetricCipher k = new SymmetricCipher(name, code, kind, macKind, algorithmName, keyBytes * 8, versionSize, ivLength, false);
			k.Initialize();
			return k;
		}
		private KeyedHmacBase CreateMac()
		{
			KeyedHmacBase k;
			// macKind values 1–3 pick the three HMAC variants; any other value leaves mac null.
			switch (macKind)
			{
			case 1:
				k = new HmacVariantA();
				break;
			case 2:
				k = new HmacVariantB();
				break;
			case 3:
				k = new HmacVariantC();
				break;
			default:
				k = null;
				break;
			}
			return k;
		}
		private static SymmetricCipher FindByName(string k)
		{
			// Scans Instances only, so ciphers with bits 16–23 of their code set are never found
			// by name. The first cipher for which SSLSockFilter.Q(k, name) holds is returned.
			for (int i = 0; i < Instances.CountItems(); i++)
			{
				SymmetricCipher cipher = (SymmetricCipher)Instances.GetElement(i);
				if (SSLSockFilter.Q(k, cipher.name, 391, 460))
				{
					return cipher;
				}
			}
			return null;
		}
	}
}

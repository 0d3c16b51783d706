/*
 * Holds one side's negotiated TLS/SSL session state and performs the key, signature and
 * pseudo-random derivations it needs. The protocol version picks between an SSL 3.0 hash
 * construction, a split-secret XOR of two HMAC expansions, and a single HMAC expansion chosen
 * through PrfAlgorithm. IsServer decides which of ReadCipher and WriteCipher receives each
 * direction's keys and which label block is local. RSA or DSA parameters are pulled from LocalKey
 * and RemoteKey on demand; a process-wide 512-size RSA key is generated once and used when
 * HasLargeRsaKey holds. InitializeCipher should run once the version and ReadCipher.Engine are
 * set, since derivations branch on PrfAlgorithm.
 */
using System;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	internal sealed class TlsSecurityParameters
	{
		/// <summary>
		/// Compared as a 16-bit wire value: 768 (0x0300) means SSL 3.0, 769 and up TLS 1.0 or
		/// later, 770 and up TLS 1.1 or later.
		/// </summary>
		public short ProtocolVersion;
		public short CompressionMethod;
		public byte[] ClientRandom;
		public byte[] ServerRandom;
		public byte[] MasterSecret;
		public byte[] SessionId;
		public CryptoSession LocalKey;

		private RSAParameters rsaParameters;

		public HashBase Transport;

		public bool IsServer = true;

		public bool IsClient = false;

		public CryptoSession RemoteKey = null;

		/// <summary>
		/// Set by InitializeCipher; 0 selects the two-half XOR construction and the two-hash verify
		/// data, 1 selects a single HMAC expansion, any other value makes ComputeVerifyData throw.
		/// </summary>
		public int PrfAlgorithm = 0;

		private bool hasRsaParameters = false;

		public HashSession ReadCipher = new HashSession();

		public HashSession WriteCipher = new HashSession();

		/// <summary>
		/// Generated at most once per process under sharedRsaLock; shared by every instance through
		/// GetSharedRsaParameters.
		/// </summary>
		private static RSAParameters sharedRsaParameters;

		private static object sharedRsaLock = new object();

		private static bool sharedRsaInitialized = false;

		public bool IsSsl3()
		{
			return this.ProtocolVersion == 768;
		}

		public bool IsTls10OrLater()
		{
			return (int)this.ProtocolVersion >= 769;
		}

		public bool IsTls11OrLater()
		{
			return (int)this.ProtocolVersion >= 770;
		}

		public bool HasPendingWriteState()
		{
			return this.WriteCipher.IsStarted();
		}

		public bool HasPendingReadState()
		{
			return this.ReadCipher.IsStarted();
		}

		public void SetRsaParameters(RSAParameters parameters)
		{
			this.rsaParameters = parameters;
			this.hasRsaParameters = true;
		}

		/// <summary>
		/// Checks run in order: a set Transport answers first, then export mode with a large or
		/// missing local key gives 512, else the server reads RemoteKey and the client LocalKey.
		/// Any exception while reading parameters yields 0 rather than propagating.
		/// </summary>
		public int GetRsaKeySize()
		{
			if (this.Transport != null)
			{
				return this.Transport.GetMessageLength();
			}
			if (this.HasLargeRsaKey())
			{
				return 512;
			}
			try
			{
				RSAParameters parms;
				if (this.IsServer)
				{
					parms = this.GetPublicRsaParameters(this.RemoteKey);
				}
				else
				{
					parms = this.GetPrivateRsaParameters(this.LocalKey);
				}
				return new Descriptor(parms.Modulus).L();
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Roles are mirrored: a server puts these values into WriteCipher, a client into
		/// ReadCipher, so the same call on both ends fills matching directions.
		/// </summary>
		public void UpdateWriteState(byte[] first, byte[] second)
		{
			if (!this.IsServer)
			{
				this.ReadCipher.WriteBlock(first, second);
			}
			else
			{
				this.WriteCipher.WriteBlock(first, second);
			}
		}

		public void UpdateReadState(byte[] first, byte[] second)
		{
			if (!this.IsServer)
			{
				this.WriteCipher.WriteBlock(first, second);
			}
			else
			{
				this.ReadCipher.WriteBlock(first, second);
			}
		}

		/// <summary>
		/// The server keeps first for writing and second for reading, the client the reverse, so
		/// one shared pair ends up crossed between peers.
		/// </summary>
		public void ExchangeStates(byte[] first, byte[] second)
		{
			if (!this.IsServer)
			{
				this.ReadCipher.Write(first);
				this.WriteCipher.Write(second);
			}
			else
			{
				this.ReadCipher.Write(second);
				this.WriteCipher.Write(first);
			}
		}

		public void InitializeCipher()
		{
			this.PrfAlgorithm = this.ReadCipher.Engine.GetValueForVersion((int)this.ProtocolVersion);
		}

		/// <summary>
		/// PrfAlgorithm 0 concatenates two hash results over the same data; 1 uses one hash;
		/// anything else throws CodecException 276.
		/// </summary>
		public byte[] ComputeVerifyData(byte[] data)
		{
			switch (this.PrfAlgorithm)
			{
				case 0:
					return RecordParser.ConcatTwo(AesHelper.Q(CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecryptText(226261407)), data, 962, 1023), AesHelper.Q(CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecodeString2(838501773)), data, 962, 1023));
				case 1:
					return AesHelper.Q(CryptoUtil.CreateHashAlgorithm(StringDecryptor.DecryptString3(1537393676)), data, 89, 100);
				default:
					throw new CodecException(276, StringDecryptor.Decode(1153487778));
			}
		}

		/// <summary>
		/// Picks the local or the peer's label: for SSL 3.0 the server's local label is EighthBlock
		/// and the client's NinthBlock, otherwise SecondBlock and ThirdBlock; isLocal false returns
		/// the other side's block.
		/// </summary>
		public byte[] GetLabelBytes(bool isLocal)
		{
			if (isLocal)
			{
				if (this.IsSsl3())
				{
					return this.IsServer ? RecordParser.EighthBlock : RecordParser.NinthBlock;
				}
				return this.IsServer ? RecordParser.SecondBlock : RecordParser.ThirdBlock;
			}
			if (this.IsSsl3())
			{
				return this.IsServer ? RecordParser.NinthBlock : RecordParser.EighthBlock;
			}
			return this.IsServer ? RecordParser.ThirdBlock : RecordParser.SecondBlock;
		}

		/// <summary>
		/// Client random always comes before server random, whichever role this instance has.
		/// </summary>
		public CacheItem CreateKeyMaterial()
		{
			return new CacheItem(this.ClientRandom, this.ServerRandom);
		}

		/// <summary>
		/// Copies negotiated values but not Transport, IsServer, ReadCipher or WriteCipher, so the
		/// target keeps its own role and cipher states; arrays and keys are shared by reference.
		/// </summary>
		public void CopyFrom(TlsSecurityParameters other)
		{
			this.MasterSecret = other.MasterSecret;
			this.SessionId = other.SessionId;
			this.CompressionMethod = other.CompressionMethod;
			this.ClientRandom = other.ClientRandom;
			this.IsClient = other.IsClient;
			this.ServerRandom = other.ServerRandom;
			this.LocalKey = other.LocalKey;
			this.RemoteKey = other.RemoteKey;
			this.rsaParameters = other.rsaParameters;
			this.hasRsaParameters = other.hasRsaParameters;
			this.ProtocolVersion = other.ProtocolVersion;
			this.PrfAlgorithm = other.PrfAlgorithm;
		}

		/// <summary>
		/// Only export engines can answer true. With no LocalKey the answer is true, and a
		/// CryptographicException while reading the private key also counts as true, so callers
		/// fall back to the shared key.
		/// </summary>
		public bool HasLargeRsaKey()
		{
			if (!this.ReadCipher.Engine.IsExport())
			{
				return false;
			}
			if (this.LocalKey == null)
			{
				return true;
			}
			try
			{
				RSAParameters parms = this.GetPrivateRsaParameters(this.LocalKey);
				return new Descriptor(parms.Modulus).L() > 512;
			}
			catch (CryptographicException)
			{
				return true;
			}
		}

		/// <summary>
		/// Double-checked locking: the flag is tested again inside the lock so two racing threads
		/// cannot both generate the key.
		/// </summary>
		public static RSAParameters GetSharedRsaParameters()
		{
			if (!TlsSecurityParameters.sharedRsaInitialized)
			{
				object obj = TlsSecurityParameters.sharedRsaLock;
				lock (obj)
				{
					if (!TlsSecurityParameters.sharedRsaInitialized)
					{
						RSA rsa = (RSA)CryptoUtil.CreateAsymmetricAlgorithm(StringDecryptor.DecodeString3(1452862045));
						CryptoUtil.SetKeySize(rsa, 512);
						TlsSecurityParameters.sharedRsaParameters = HeaderStage.ExportRsaParameters(rsa, true, 532, 607);
						TlsSecurityParameters.sharedRsaInitialized = true;
					}
				}
			}
			return TlsSecurityParameters.sharedRsaParameters;
		}

		/// <summary>
		/// An empty first seed part means second is used alone; otherwise the seed is first
		/// followed by second.
		/// </summary>
		public byte[] ComputeKeyBlock(byte[] secret, byte[] first, byte[] second, int length)
		{
			byte[] array;
			if (first.Length > 0)
			{
				array = RecordParser.ConcatTwo(first, second);
			}
			else
			{
				array = second;
			}
			return this.ComputePrfOutput(secret, array, length);
		}

		/// <summary>
		/// SSL 3.0 is tested before PrfAlgorithm, so an SSL 3.0 session always takes the hash
		/// construction whatever PrfAlgorithm holds.
		/// </summary>
		public byte[] ComputePrfOutput(byte[] secret, byte[] seed, int length)
		{
			if (this.IsSsl3())
			{
				return this.ComputeTlsPrf(secret, seed, length);
			}
			if (this.PrfAlgorithm == 1)
			{
				return this.ComputeHmacPrf(secret, seed, length);
			}
			return this.ComputeTls10Prf(secret, seed, length);
		}

		public byte[] ComputeHmacPrf(byte[] secret, byte[] seed, int length)
		{
			KeyedHmacBase pad = new HmacVariantC(secret);
			return this.ComputePHash(pad, seed, length);
		}

		/// <summary>
		/// The secret is split into a leading and a trailing slice, each sized by MathHelper.Q of
		/// half the length; each keys its own HMAC expansion over the same seed, and the two
		/// outputs are XORed byte by byte, so the result is exactly length bytes.
		/// </summary>
		public byte[] ComputeTls10Prf(byte[] secret, byte[] seed, int length)
		{
			int num = secret.Length;
			int num2 = (int)MathHelper.Q((double)num / 2.0, 432, 449);
			byte[] array = new byte[num2];
			byte[] array2 = new byte[num2];
			ArrayCopier.d(secret, 0, array, 0, num2);
			ArrayCopier.d(secret, num - num2, array2, 0, num2);
			KeyedHmacBase pad = new HmacVariantA(array);
			KeyedHmacBase pad2 = new HmacVariantB(array2);
			byte[] array3 = this.ComputePHash(pad, seed, length);
			byte[] array4 = this.ComputePHash(pad2, seed, length);
			byte[] array5 = new byte[array3.Length];
			for (int i = 0; i < array5.Length; i++)
			{
				array5[i] = (byte)(array3[i] ^ array4[i]);
			}
			return array5;
		}

		/// <summary>
		/// Round n fills the first n bytes of the pad with the letter byte (65 for round 1, then
		/// 66, 67 and so on), hashes pad, secret and seed with the inner hash, then hashes secret
		/// and that digest with the outer hash. Each outer digest is appended until length bytes
		/// are filled; the last copy is clipped by Math.Min.
		/// </summary>
		public byte[] ComputeTlsPrf(byte[] secret, byte[] seed, int length)
		{
			HashAlgorithm outerHash = HashFactory.a(StringDecryptor.GetText(1768584977), 256, 376);
			HashAlgorithm innerHash = HashFactory.a(StringDecryptor.DecodeString2(838501773), 525, 629);
			byte b = 65;
			byte[] array = new byte[length];
			byte[] array2 = new byte[100];
			int num = 1;
			int num2 = array.Length;
			int offset = 0;
			while (num2 > 0)
			{
				for (int i = 0; i < num; i++)
				{
					array2[i] = b;
				}
				HashHelperBase.J(innerHash, 155, 218);
				HashHelper.X(innerHash, array2, 0, num, array2, 0, 350, 308);
				HashHelper.X(innerHash, secret, 0, secret.Length, secret, 0, 161, 203);
				RecordSession.FinalizeHash(innerHash, seed, 0, seed.Length, 647, 702);
				byte[] array3 = CryptoUtil.GetHashValue(innerHash);
				HashHelperBase.J(outerHash, 1006, 943);
				HashHelper.X(outerHash, secret, 0, secret.Length, secret, 0, 841, 803);
				RecordSession.FinalizeHash(outerHash, array3, 0, array3.Length, 553, 528);
				byte[] array4 = CryptoUtil.GetHashValue(outerHash);
				ArrayCopier.d(array4, 0, array, offset, Math.Min(array4.Length, num2));
				num2 -= array4.Length;
				offset += array4.Length;
				num++;
				b += 1;
			}
			return array;
		}

		/// <summary>
		/// Chains A(0)=seed, A(i)=HMAC(A(i-1)); each block is HMAC(A(i) followed by seed), built in
		/// array3 whose prefix holds A(i). For length 48 with 20-byte blocks, the rounds copy 20,
		/// 20 and 8 bytes.
		/// </summary>
		public byte[] ComputePHash(KeyedHmacBase hmac, byte[] seed, int length)
		{
			byte[] array = new byte[length];
			byte[] array2 = seed;
			int num = (int)KeySizeHelper.r(hmac, 723, 665) / 8;
			byte[] array3 = new byte[num + seed.Length];
			ArrayCopier.d(seed, 0, array3, num, seed.Length);
			int num2 = length;
			int i = 0;
			while (num2 > 0)
			{
				byte[] array4 = (byte[])Collection2.J(AesHelper.Q(hmac, array2, 425, 404), 255, 140);
				ArrayCopier.d(array4, 0, array3, 0, array4.Length);
				byte[] array5 = (byte[])Collection2.J(AesHelper.Q(hmac, array3, 593, 620), 195, 176);
				int num3 = CSystemTime.SmallerOf(array5.Length, num2, 883, 871);
				ArrayCopier.d(array5, 0, array, i, num3);
				i += num3;
				num2 -= num3;
				array2 = array4;
			}
			return array;
		}

		/// <summary>
		/// RemoteKey must report status 1 or this throws CodecException 278.
		/// </summary>
		public void WriteEncryptedSecret(byte[] secret, PacketBuffer buffer)
		{
			CryptoSession key = this.RemoteKey;
			if (key.GetStatus() != 1)
			{
				throw new CodecException(278, StringDecryptor.DecryptString2(2062723078));
			}
			byte[] array = CryptoUtil.EncryptPkcs1(this.GetPublicRsaParameters(key), secret);
			int num = array.Length;
			// A single leading zero byte of the ciphertext is dropped: a 129-byte result starting
			// with 0 writes 128 bytes from offset 1.
			if (array[0] == 0)
			{
				num--;
			}
			// Only TLS 1.0 and later prefix the ciphertext with a two-byte length; SSL 3.0 writes
			// it bare.
			if (this.IsTls10OrLater())
			{
				buffer.WriteUInt16(num);
			}
			buffer.WriteData(array, array.Length - num, num);
		}

		/// <summary>
		/// LocalKey must report status 1. Export sessions with a large or missing local key use the
		/// shared 512-size key instead of the certificate key; one leading zero is removed from the
		/// result.
		/// </summary>
		public byte[] DecryptWithLocalKey(byte[] data)
		{
			CryptoSession key = this.LocalKey;
			if (key.GetStatus() != 1)
			{
				throw new CodecException(278, StringDecryptor.DecryptString(1421193731));
			}
			RSAParameters parms;
			if (this.HasLargeRsaKey())
			{
				parms = TlsSecurityParameters.GetSharedRsaParameters();
			}
			else
			{
				parms = this.GetPrivateRsaParameters(key);
			}
			return TlsSecurityParameters.StripLeadingZero(CryptoUtil.EncryptOaep(parms, data, false));
		}

		public bool VerifyServerSignature(byte[] signature, byte[] data)
		{
			return this.VerifySignatureData(this.RemoteKey, signature, data);
		}

		/// <summary>
		/// Status 1 means RSA parameters are used; any other status parses the BER signature,
		/// strips one leading zero from each of its first two elements and concatenates them for
		/// DSA verification, which requires status 2 or throws.
		/// </summary>
		public bool VerifySignatureData(CryptoSession key, byte[] data, byte[] signature)
		{
			if (key.GetStatus() == 1)
			{
				return CryptoUtil.VerifyHash(this.GetPublicRsaParameters(key), signature, data, StringDecryptor.Decode(1153487779));
			}
			BerCodec oH = new BerCodec(signature);
			oH.TrimToPayload();
			byte[] array = RecordParser.ConcatTwo(TlsSecurityParameters.StripLeadingZero(oH.ReadElement()), TlsSecurityParameters.StripLeadingZero(oH.ReadElement()));
			return CryptoUtil.VerifyHash(this.GetPublicDsaParameters(key), array, data, StringDecryptor.Decode(1153487776));
		}

		/// <summary>
		/// For DSA the raw signature is split into its first 20 bytes and the rest, each written as
		/// a BER element inside a sequence, mirroring the parsing in VerifySignatureData.
		/// </summary>
		public byte[] ComputeSignature(byte[] data)
		{
			CryptoSession key = this.LocalKey;
			if (key.GetStatus() == 1)
			{
				return TlsSecurityParameters.StripLeadingZero(CryptoUtil.SignHash(this.GetPrivateRsaParameters(key), data, StringDecryptor.DecodeString4(748154418)));
			}
			byte[] array = CryptoUtil.SignHash(this.GetPrivateDsaParameters(key), data, StringDecryptor.DecodeString(1698793444));
			byte[] array2 = new byte[20];
			byte[] array3 = new byte[array.Length - array2.Length];
			ArrayCopier.d(array, 0, array2, 0, array2.Length);
			ArrayCopier.d(array, array2.Length, array3, 0, array3.Length);
			BerCodec oH = new BerCodec();
			oH.SetSequenceMode();
			oH.WriteBytes(array2, 2);
			oH.WriteBytes(array3, 2);
			return oH.ReadBlockData();
		}

		/// <summary>
		/// Removes at most one zero byte; an empty array throws IndexOutOfRangeException and null
		/// throws NullReferenceException.
		/// </summary>
		public static byte[] StripLeadingZero(byte[] data)
		{
			if (data[0] == 0)
			{
				byte[] array = new byte[data.Length - 1];
				ArrayCopier.d(data, 1, array, 0, array.Length);
				return array;
			}
			return data;
		}

		/// <summary>
		/// Modulus and D are always filled; exponent, primes and CRT values are added only when the
		/// record is also an IPathSet.
		/// </summary>
		private RSAParameters GetPrivateRsaParameters(CryptoSession key)
		{
			if (key == null)
			{
				throw new CodecException(278, StringDecryptor.Decode(1153487777));
			}
			RSAParameters p = default(RSAParameters);
			IPathPair pair = (IPathPair)key.GetRecord();
			p.Modulus = this.ToUnsignedBytes(pair.b());
			p.D = this.ToUnsignedBytes(pair.w());
			if (!(pair is IPathSet))
			{
				return p;
			}
			IPathSet set = (IPathSet)pair;
			p.Exponent = this.ToUnsignedBytes(set.u());
			p.P = this.ToUnsignedBytes(set.L());
			p.Q = this.ToUnsignedBytes(set.H());
			p.DP = this.ToUnsignedBytes(set.C());
			p.DQ = this.ToUnsignedBytes(set.T());
			p.InverseQ = this.ToUnsignedBytes(set.E());
			return p;
		}

		/// <summary>
		/// Parameters given to SetRsaParameters take precedence over the key's own values once the
		/// status check passes; a null key result yields an empty structure.
		/// </summary>
		private RSAParameters GetPublicRsaParameters(CryptoSession key)
		{
			if (key == null || key.GetStatus() != 1)
			{
				throw new CodecException(278, StringDecryptor.DecryptText(226261404));
			}
			if (this.hasRsaParameters)
			{
				return this.rsaParameters;
			}
			IKeyPair pair = (IKeyPair)key.GetResult();
			RSAParameters result = default(RSAParameters);
			if (pair == null)
			{
				return result;
			}
			result.Modulus = this.ToUnsignedBytes(pair.b());
			result.Exponent = this.ToUnsignedBytes(pair.p());
			return result;
		}

		/// <summary>
		/// No status check here; a null record yields an empty structure and a missing key set
		/// leaves P, G and Q unset.
		/// </summary>
		private DSAParameters GetPrivateDsaParameters(CryptoSession key)
		{
			if (key == null)
			{
				throw new CodecException(278, StringDecryptor.DecodeString3(1452862098));
			}
			IDecodedEntry entry = (IDecodedEntry)key.GetRecord();
			DSAParameters r = default(DSAParameters);
			IKeySet set = null;
			if (entry != null)
			{
				r.X = this.ToUnsignedBytes(entry.g());
				set = entry.K();
				if (set != null)
				{
					r.P = this.ToUnsignedBytes(set.I());
					r.G = this.ToUnsignedBytes(set.v());
					r.Q = this.ToUnsignedBytes(set.N());
				}
			}
			return r;
		}

		/// <summary>
		/// Throws unless the key exists, reports status 2 and returns a non-null entry.
		/// </summary>
		private DSAParameters GetPublicDsaParameters(CryptoSession key)
		{
			IEncodedEntry entry = null;
			if (key != null && key.GetStatus() == 2)
			{
				entry = (IEncodedEntry)key.GetResult();
			}
			if (entry == null)
			{
				throw new CodecException(278, StringDecryptor.DecodeString3(1452862099));
			}
			DSAParameters result = default(DSAParameters);
			result.Y = this.ToUnsignedBytes(entry.m());
			IKeySet set = entry.K();
			if (set != null)
			{
				result.P = this.ToUnsignedBytes(set.I());
				result.G = this.ToUnsignedBytes(set.v());
				result.Q = this.ToUnsignedBytes(set.N());
			}
			return result;
		}

		/// <summary>
		/// Null passes through as null so optional parameter fields stay unset.
		/// </summary>
		private byte[] ToUnsignedBytes(Descriptor value)
		{
			byte[] result;
			if (value == null)
			{
				result = null;
			}
			else
			{
				result = new Descriptor(1, value.C()).C();
			}
			return result;
		}
	}
}

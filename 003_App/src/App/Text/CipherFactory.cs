namespace App.Text {
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

internal abstract class CipherFactory {
	protected string SuiteName = null;

	public abstract Certificate2 CreateEncoder(CipherInput input);
	public abstract Handle CreateDecoder(CipherInput input);

	protected CipherFactory(string suiteName) { SuiteName = suiteName; }
	public static CipherFactory FromName(string name) { return FromNameAndHost(name, null); }
	public static CipherFactory FromNameAndHost(string name, string suiteName) {
		if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(name, StringDecryptor.DecryptString2(2062723263), 549, 622)) {
			return new KeyEncoderFactory(suiteName);
		} else if (nsoftware.Sys.Internal.Public.SSLSockFilter.Q(name, StringDecryptor.DecryptText(226261350), 616, 547)) {
			return new TransformFactory(suiteName);
		} else {
			throw new Exception(StringDecryptor.GetText(1768584986) +
				suiteName);
		}
	}

	internal static AddressFamily GetAddressFamily(IPAddress address, int token1, int token2) {
		return address.AddressFamily;
	}
	internal static string NormalizePath(string path, int token1, int token2) {
		if ((token2 ^ token1) == 43)
			return path.Trim();
		return Path.GetFullPath(path);
	}
	internal static X509Certificate2Collection GetCertificates(
		X509Store store,
		int token1,
		int token2) { return store.Certificates; }
}

internal sealed class KeyPair : CipherInput {
	private Descriptor publicKey = null;
	private Descriptor privateKey = null;
	public KeyPair(Descriptor publicKey, Descriptor privateKey) {
		this.publicKey = publicKey;
		this.privateKey = privateKey;
	}

	public Descriptor GetPublicKey() { return this.publicKey; }
	public Descriptor GetPrivateKey() { return this.privateKey; }

	internal static bool IsBlankChar(char value, int token1, int token2) { return Char.IsWhiteSpace(value); }
}

internal class PathPair : CipherInput {
	private Descriptor source = null;
	private Descriptor target = null;
	public PathPair(Descriptor source, Descriptor target) {
		this.source = source;
		this.target = target;
	}

	public Descriptor GetSource() { return this.source; }
	public Descriptor GetTarget() { return this.target; }

	internal static string GetDirectory(string path, int token1, int token2) {
		return Path.GetDirectoryName(path);
	}
}

internal sealed class ExtendedPathSet : PathPair {
	private Descriptor source = null, target = null, third = null, fourth = null, fifth = null, sixth = null;

	public ExtendedPathSet(
		Descriptor baseSource,
		Descriptor source,
		Descriptor baseTarget,
		Descriptor target,
		Descriptor third,
		Descriptor fourth,
		Descriptor fifth,
		Descriptor sixth) : base(baseSource, baseTarget) {
		this.source = source;
		this.target = target;
		this.third = third;
		this.fourth = fourth;
		this.fifth = fifth;
		this.sixth = sixth;
	}

	public Descriptor GetSource() { return this.source; }
	public Descriptor GetTarget() { return this.target; }
	public Descriptor GetThird() { return this.third; }
	public Descriptor GetFourth() { return this.fourth; }
	public Descriptor GetFifth() { return this.fifth; }
	public Descriptor GetSixth() { return this.sixth; }

	internal static void CopyBytes(
		byte[] source,
		int startIndex,
		IntPtr destination,
		int length,
		int token1,
		int token2) { Marshal.Copy(source, startIndex, destination, length); }
	internal static int SendBytes(
		Socket socket,
		byte[] buffer,
		int offset,
		int size,
		SocketFlags flags,
		int token1,
		int token2) { return socket.Send(buffer, offset, size, flags); }
}

internal sealed class KeyEncoderFactory : CipherFactory {
	internal KeyEncoderFactory() : base(null) { }
	internal KeyEncoderFactory(string suiteName) : base(suiteName) { }
	public override Certificate2 CreateEncoder(CipherInput input) {
		if (!(input is KeyPair)) {
			throw new Exception(StringDecryptor.DecodeString4(748154567));
		}

		return new KeyBlobEncoder((KeyPair)input);
	}

	public override Handle CreateDecoder(CipherInput input) {
		if (input is PathPair) {
			if (input is ExtendedPathSet) {
				return new PathSetEncoder((ExtendedPathSet)input);
			}
			return new PathRefEncoder((PathPair)input);
		} else {
			throw new Exception(StringDecryptor.Decode(1153487711));
		}
	}

	internal static void OpenStore(X509Store store, OpenFlags flags, int token1, int token2) { store.Open(flags); }

	private sealed class KeyBlobEncoder : IKeyPair, Certificate2, IKeyInfo, IKeyHolder {
		private Descriptor first = null;
		private Descriptor second = null;
		internal KeyBlobEncoder(KeyPair keyPair) {
			this.first = keyPair.GetPublicKey();
			this.second = keyPair.GetPrivateKey();
		}

		public Descriptor GetSecondKey() { return this.second; }
		public Descriptor GetFirstKey() { return this.first; }
		public byte[] ToBytes() {
			BerCodec codec = new BerCodec();
			codec.WriteObjectIdText(StringDecryptor.DecodeString3(1452862078));
			codec.WriteNull();
			byte[] algorithm = codec.ReadBlockData();
			codec = new BerCodec();
			codec.WriteBytes(this.first.C(), 2);
			codec.WriteBytes(this.second.C(), 2);
			codec.SetSequenceMode();
			byte[] body = codec.ReadBlockData();
			byte[] bitString = new byte[body.Length + 1];
			NetworkHelpers.CopyArray(body, 0, bitString, 1, body.Length, 549, 582);
			bitString[0] = 0;
			codec = new BerCodec();
			codec.WriteBytes(algorithm, 48);
			codec.WriteBytes(bitString, 3);
			codec.SetSequenceMode();
			return codec.ReadBlockData();
		}

		public override int GetHashCode() { return base.GetHashCode(); }
		public override bool Equals(object obj) {
			if (!(obj is IKeyPair)) { return false; }
			IKeyPair other = (IKeyPair)obj;
			return (BufferFinalizer.J(other.b(), this.first, 616, 633) &&
					BufferFinalizer.J(other.p(), this.second, 436, 421));
		}
	}

	private sealed class PathRefEncoder : IPathPair, Handle, IKeyInfo, IKeyHolder {
		private Descriptor first = null;
		private Descriptor second = null;
		internal PathRefEncoder(PathPair pair) {
			this.first = pair.GetSource();
			this.second = pair.GetTarget();
		}

		public Descriptor GetSecond() { return this.second; }
		public Descriptor GetFirst() { return this.first; }
		public byte[] ToBytes() { return null; }

		public override int GetHashCode() { return base.GetHashCode(); }
		public override bool Equals(object obj) {
			if (!(obj is IPathPair)) { return false; }
			IPathPair other = (IPathPair)obj;
			return (BufferFinalizer.J(other.b(), this.first, 549, 564) &&
					BufferFinalizer.J(other.w(), this.second, 616, 633));
		}
	}

	private sealed class PathSetEncoder : IPathSet, IPathPair, Handle, IKeyInfo, IKeyHolder {
		private Descriptor first = null, second = null, third = null, fourth = null, fifth = null, sixth = null, seventh = null,
				eighth = null;
		internal PathSetEncoder(ExtendedPathSet set) {
			this.first = ((PathPair)set).GetSource();
			this.second = ((PathPair)set).GetTarget();
			this.third = set.GetSource();
			this.fourth = set.GetTarget();
			this.fifth = set.GetThird();
			this.sixth = set.GetFourth();
			this.seventh = set.GetFifth();
			this.eighth = set.GetSixth();
		}

		public Descriptor GetThird() { return this.third; }
		public Descriptor GetFourth() { return this.fourth; }
		public Descriptor GetFifth() { return this.fifth; }
		public Descriptor GetSixth() { return this.sixth; }
		public Descriptor GetSeventh() { return this.seventh; }
		public Descriptor GetEighth() { return this.eighth; }

		public Descriptor GetSecond() { return this.second; }
		public Descriptor GetFirst() { return this.first; }
		public byte[] ToBytes() {
			BerCodec codec = new BerCodec();
			codec.WriteObjectIdText(StringDecryptor.DecodeString4(748154566));
			codec.WriteNull();
			byte[] algorithm = codec.ReadBlockData();
			codec = new BerCodec();
			codec.WriteInt(0);
			codec.WriteBytes(this.first.C(), 2);
			codec.WriteBytes(this.third.C(), 2);
			codec.WriteBytes(this.second.C(), 2);
			codec.WriteBytes(this.fourth.C(), 2);
			codec.WriteBytes(this.fifth.C(), 2);
			codec.WriteBytes(this.sixth.C(), 2);
			codec.WriteBytes(this.seventh.C(), 2);
			codec.WriteBytes(this.eighth.C(), 2);
			codec.SetSequenceMode();
			byte[] body = codec.ReadBlockData();
			codec = new BerCodec();
			codec.WriteInt(0);
			codec.WriteBytes(algorithm, 48);
			codec.WriteBytes(body, 4);
			codec.SetSequenceMode();
			return codec.ReadBlockData();
		}

		public override int GetHashCode() { return base.GetHashCode(); }
		public override bool Equals(object obj) {
			if (!(obj is IPathSet)) { return false; }
			IPathSet other = (IPathSet)obj;
			return (BufferFinalizer.J(other.b(), this.first, 549, 564) &&
					BufferFinalizer.J(other.u(), this.third, 616, 633) &&
					BufferFinalizer.J(other.w(), this.second, 436, 421) &&
					BufferFinalizer.J(other.L(), this.fourth, 915, 898) &&
					BufferFinalizer.J(other.H(), this.fifth, 892, 877) &&
					BufferFinalizer.J(other.C(), this.sixth, 709, 724) && other.T().Equals(this.seventh) &&
					other.E().Equals(this.eighth));
		}
	}
}

internal sealed class KeyQuartet : CipherInput {
	private Descriptor first = null;
	private Descriptor second = null;
	private Descriptor third = null;
	private Descriptor fourth = null;
	public KeyQuartet(Descriptor first, Descriptor second, Descriptor third, Descriptor fourth) {
		this.first = first;
		this.second = second;
		this.third = third;
		this.fourth = fourth;
	}

	public Descriptor GetFirst() { return this.first; }
	public Descriptor GetSecond() { return this.second; }
	public Descriptor GetThird() { return this.third; }
	public Descriptor GetFourth() { return this.fourth; }
}

internal sealed class PathQuartet : CipherInput {
	private Descriptor first = null;
	private Descriptor second = null;
	private Descriptor third = null;
	private Descriptor fourth = null;
	public PathQuartet(Descriptor first, Descriptor second, Descriptor third, Descriptor fourth) {
		this.first = first;
		this.second = second;
		this.third = third;
		this.fourth = fourth;
	}

	public Descriptor GetFirst() { return this.first; }
	public Descriptor GetSecond() { return this.second; }
	public Descriptor GetThird() { return this.third; }
	public Descriptor GetFourth() { return this.fourth; }
}
}

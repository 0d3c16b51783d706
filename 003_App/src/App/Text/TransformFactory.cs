namespace App.Text
{
	/// <summary>
	/// The DSA key factory ("DSA" in CipherFactory.FromName): a public key from a KeyQuartet (y, p, q, g), a private key
	/// from a PathQuartet (x, p, q, g), each DER-encoded as a SubjectPublicKeyInfo or PrivateKeyInfo.
	/// </summary>
	internal partial class TransformFactory : CipherFactory
	{
		internal TransformFactory(string suiteName) : base(suiteName)
		{
		}

		public override Certificate2 CreateEncoder(CipherInput input)
		{
			KeyQuartet quartet = input as KeyQuartet;
			if (quartet == null)
			{
				throw new System.Exception("A DSA public key needs y, p, q and g.");
			}
			return new DsaPublicKey(quartet.GetFirst(), new DsaDomain(quartet.GetSecond(), quartet.GetThird(), quartet.GetFourth()));
		}

		public override Handle CreateDecoder(CipherInput input)
		{
			PathQuartet quartet = input as PathQuartet;
			if (quartet == null)
			{
				throw new System.Exception("A DSA private key needs x, p, q and g.");
			}
			return new DsaPrivateKey(quartet.GetFirst(), new DsaDomain(quartet.GetSecond(), quartet.GetThird(), quartet.GetFourth()));
		}

		/// <summary>the content of the AlgorithmIdentifier: the id-dsa OID and the Dss-Parms sequence</summary>
		private static byte[] Algorithm(DsaDomain domain)
		{
			BerCodec codec = new BerCodec();
			codec.WriteBytes(domain.I().ToByteArray(), 2);
			codec.WriteBytes(domain.N().ToByteArray(), 2);
			codec.WriteBytes(domain.v().ToByteArray(), 2);
			codec.SetSequenceMode();
			byte[] parameters = codec.ReadBlockData();
			EnvironmentProbe block = new EnvironmentProbe();
			block.Buffer = parameters;
			codec = new BerCodec();
			codec.WriteObjectIdText("1.2.840.10040.4.1");
			codec.WriteBlock(block);
			return codec.ReadBlockData();
		}

		private sealed class DsaDomain : IKeySet
		{
			private Descriptor p, q, g;

			internal DsaDomain(Descriptor p, Descriptor q, Descriptor g)
			{
				this.p = p;
				this.q = q;
				this.g = g;
			}

			public Descriptor I() { return p; }
			public Descriptor N() { return q; }
			public Descriptor v() { return g; }
		}

		private sealed class DsaPublicKey : IEncodedEntry, Certificate2, IKeyInfo, IKeyHolder
		{
			private Descriptor y;
			private DsaDomain domain;

			internal DsaPublicKey(Descriptor y, DsaDomain domain)
			{
				this.y = y;
				this.domain = domain;
			}

			public Descriptor m() { return y; }
			public IKeySet K() { return domain; }

			public byte[] ToBytes()
			{
				BerCodec codec = new BerCodec();
				codec.WriteBytes(y.ToByteArray(), 2);
				byte[] value = codec.ReadBlockData();
				byte[] bits = new byte[value.Length + 1];
				System.Array.Copy(value, 0, bits, 1, value.Length);
				codec = new BerCodec();
				codec.WriteBytes(Algorithm(domain), 48);
				codec.WriteBytes(bits, 3);
				codec.SetSequenceMode();
				return codec.ReadBlockData();
			}
		}

		private sealed class DsaPrivateKey : IDecodedEntry, Handle, IKeyInfo, IKeyHolder
		{
			private Descriptor x;
			private DsaDomain domain;

			internal DsaPrivateKey(Descriptor x, DsaDomain domain)
			{
				this.x = x;
				this.domain = domain;
			}

			public Descriptor g() { return x; }
			public IKeySet K() { return domain; }

			public byte[] ToBytes()
			{
				BerCodec codec = new BerCodec();
				codec.WriteBytes(x.ToByteArray(), 2);
				byte[] value = codec.ReadBlockData();
				codec = new BerCodec();
				codec.WriteInt(0);
				codec.WriteBytes(Algorithm(domain), 48);
				codec.WriteBytes(value, 4);
				codec.SetSequenceMode();
				return codec.ReadBlockData();
			}
		}
	}
}

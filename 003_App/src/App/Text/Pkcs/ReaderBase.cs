using System.Collections;

namespace App.Text
{
	/// <summary>
	/// A key read from a key file (RecordStore.OpenReader): its kind (GetMode: 1 RSA, 2 DSA), private key (GetRoot) and
	/// public key (GetCursor), made by the RSA and DSA key factories.
	/// </summary>
	internal abstract class ReaderBase
	{
		protected internal int mode = 0;
		protected internal Handle root = null;
		protected internal Certificate2 cursor = null;
		protected internal string name = ComponentBase.NullMarker;

		public int GetMode()
		{
			return mode;
		}

		public Handle GetRoot()
		{
			return root;
		}

		public Certificate2 GetCursor()
		{
			return cursor;
		}

		/// <summary>The INTEGERs of a DER SEQUENCE, each as a number.</summary>
		protected internal static Descriptor[] ReadIntegers(byte[] data)
		{
			ElementSet sequence = new ElementSet(48, delegate { return new NullElement(); });
			sequence.Decode(data);
			Descriptor[] values = new Descriptor[sequence.JQ()];
			for (int index = 0; index < values.Length; index++)
			{
				values[index] = new Descriptor(1, sequence.L(index).Content);
			}
			return values;
		}

		protected internal void SetRsa(Descriptor n, Descriptor e, Descriptor d, Descriptor p, Descriptor q, Descriptor dp, Descriptor dq, Descriptor qInv)
		{
			mode = 1;
			CipherFactory factory = CipherFactory.FromName("RSA");
			cursor = factory.CreateEncoder(new KeyPair(n, e));
			if (d != null)
			{
				root = factory.CreateDecoder(new ExtendedPathSet(n, e, d, p, q, dp, dq, qInv));
			}
		}

		protected internal void SetDsa(Descriptor p, Descriptor q, Descriptor g, Descriptor y, Descriptor x)
		{
			mode = 2;
			CipherFactory factory = CipherFactory.FromName("DSA");
			cursor = factory.CreateEncoder(new KeyQuartet(y, p, q, g));
			if (x != null)
			{
				root = factory.CreateDecoder(new PathQuartet(x, p, q, g));
			}
		}

		/// <summary>A PKCS#8 PrivateKeyInfo (as 004's stores export a key), or null when data is another structure.</summary>
		protected internal static EnvelopeWriter ReadPrivateKeyInfo(byte[] data)
		{
			EnvelopeWriter info = new EnvelopeWriter();
			try
			{
				info.Decode(data);
			}
			catch (CodecException)
			{
				return null;
			}
			return info.abf.IsLengthKnown() && info.abg.IsLengthKnown() ? info : null;
		}

		/// <summary>
		/// An RSA key in PKCS#1 DER: RSAPrivateKey (version, n, e, d, p, q, dP, dQ, qInv) or RSAPublicKey (n, e); or the
		/// RSAPrivateKey in a PKCS#8 PrivateKeyInfo.
		/// </summary>
		protected internal void ReadRsa(byte[] data)
		{
			EnvelopeWriter info = ReadPrivateKeyInfo(data);
			if (info != null)
			{
				data = info.abg.Content;
			}
			Descriptor[] v = ReadIntegers(data);
			if (v.Length >= 9)
			{
				SetRsa(v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8]);
			}
			else if (v.Length == 2)
			{
				SetRsa(v[0], v[1], null, null, null, null, null, null);
			}
			else
			{
				throw new CodecException(271, StringDecryptor.Decode(1153487641));
			}
		}

		/// <summary>
		/// A DSA key in DER: the OpenSSL private key (0, p, q, g, y, x) or the public one (y, p, q, g); or a PKCS#8
		/// PrivateKeyInfo (x, with p, q, g in the algorithm's parameters; y = g^x mod p).
		/// </summary>
		protected internal void ReadDsa(byte[] data)
		{
			EnvelopeWriter info = ReadPrivateKeyInfo(data);
			if (info != null)
			{
				DescriptorReader domain = new DescriptorReader();
				domain.C(info.abf.abo.JJ());
				BufferFinalizer privateValue = new BufferFinalizer();
				privateValue.Decode(info.abg.Content);
				Descriptor p = new Descriptor(1, domain.J.Content);
				Descriptor x = new Descriptor(1, privateValue.Content);
				Descriptor g = new Descriptor(1, domain.adt.Content);
				SetDsa(p, new Descriptor(1, domain.X.Content), g, new Descriptor(1, g.b(x, p).q()), x);
				return;
			}
			Descriptor[] v = ReadIntegers(data);
			if (v.Length >= 6)
			{
				SetDsa(v[1], v[2], v[3], v[4], v[5]);
			}
			else if (v.Length == 4)
			{
				SetDsa(v[1], v[2], v[3], v[0], null);
			}
			else
			{
				throw new CodecException(271, StringDecryptor.Decode(1153487641));
			}
		}
	}
}

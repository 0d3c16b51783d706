/*
 * Pairs a name with a byte payload and adds two static helpers, one reversing a whole array in
 * place and one returning a public key's OID; both helpers ignore their integer arguments.
 */
namespace App.Text
{
	using System;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;


	internal sealed class NamedPayload : CloneableBase
	{
		private string name = StringDecryptor.DecodeString3(1452862072);
		private byte[] payload = new byte[0];


		public NamedPayload(string name, byte[] payload)
		{
			this.name = name;
			this.payload = payload;
		}


		public string GetName()
		{
			string result = this.name;
			return result;
		}

		public byte[] GetPayload()
		{
			byte[] result = this.payload;
			return result;
		}

		public void SetPayload(byte[] value)
		{
			payload = BinaryCodec.CopyBytes(value);
		}

		public override object Clone()
		{
			// MemberwiseClone is shallow, so the clone shares this instance's payload array until
			// SetPayload assigns a new one.
			object copy = this.MemberwiseClone();
			return copy;
		}


		internal static void ReverseInPlace(Array array, int first, int second)
		{
			Array.Reverse(array);
		}

		internal static Oid GetPublicKeyOid(PublicKey key, int first, int second)
		{
			return key.Oid;
		}
	}

}

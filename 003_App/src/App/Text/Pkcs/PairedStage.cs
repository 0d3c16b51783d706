namespace App.Text
{
	/// <summary>A PKCS#1 RSAPublicKey: modulus (Primary) and public exponent (Secondary).</summary>
	internal sealed class PairedStage : StructuredElement
	{
		internal NullElement Primary = new NullElement();
		internal NullElement Secondary = new NullElement();

		public PairedStage()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { Primary, Secondary };
		}
	}
}

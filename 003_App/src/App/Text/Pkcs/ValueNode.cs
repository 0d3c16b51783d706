namespace App.Text
{
	/// <summary>The DER certificate of a PKCS#12 certificate bag: an OCTET STRING.</summary>
	internal sealed class ValueNode : Asn1Element
	{
		public ValueNode()
		{
			Tag = 4;
		}
	}
}

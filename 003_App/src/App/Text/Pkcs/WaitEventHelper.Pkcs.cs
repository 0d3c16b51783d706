namespace App.Text
{
	/// <summary>The values of a PKCS#12 bag attribute (ShortWriter): a SET (Q).</summary>
	partial class WaitEventHelper : StructuredElement
	{
		internal ElementSet Q = new ElementSet(49, delegate { return new StructuredElement(true); });
	}
}

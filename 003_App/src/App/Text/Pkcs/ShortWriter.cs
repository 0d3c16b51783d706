namespace App.Text
{
	/// <summary>A PKCS#12 bag attribute: its type (G) and values (WaitEventHelper.Q).</summary>
	internal sealed class ShortWriter : WaitEventHelper
	{
		internal HeaderRecord G = new HeaderRecord();

		public ShortWriter()
		{
			Tag = 48;
		}

		protected internal override Asn1Element[] Fields()
		{
			return new Asn1Element[] { G, Q };
		}
	}
}

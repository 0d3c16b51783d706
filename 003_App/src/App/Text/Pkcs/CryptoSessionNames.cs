namespace App.Text
{
	/// <summary>The short names Certificate gives CryptoSession's members.</summary>
	internal static class CryptoSessionNames
	{
		/// <summary>The encoding of a certificate's Store and Encoded texts: one character a byte.</summary>
		internal static string s(this CryptoSession session)
		{
			return "iso-8859-1";
		}
	}
}

using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The client library's compiled regular expression: 004's RegexPattern, whose Match (also Jw) gives its matches.
	/// </summary>
	internal class AlgorithmInfo : RegexPattern
	{
		public AlgorithmInfo(string pattern, int options) : base(pattern, options)
		{
		}

		public CertificateStore Match(string text)
		{
			return new CertificateStore(Matcher(text));
		}

		public CertificateStore Jw(string text)
		{
			return Match(text);
		}
	}
}

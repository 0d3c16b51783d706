using System.Text.RegularExpressions;
using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The client library's compiled regular expression: 004's RegexPattern, whose Match (also Jw) gives the first match.
	/// </summary>
	internal class AlgorithmInfo : RegexPattern
	{
		private Regex regex;

		public AlgorithmInfo(string pattern, int options) : base(pattern, options)
		{
			regex = new Regex(pattern, (RegexOptions)options);
		}

		public CertificateStore Match(string text)
		{
			return new CertificateStore(regex.Match(text));
		}

		public CertificateStore Jw(string text)
		{
			return Match(text);
		}
	}
}

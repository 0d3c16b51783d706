using System.Text.RegularExpressions;

namespace App.Text
{
	/// <summary>
	/// A match of AlgorithmInfo: whether it succeeded (Succeeded, Jm), the next match (Js) and its groups' text (GetGroup, Jp).
	/// </summary>
	internal class CertificateStore
	{
		private Match match;

		internal CertificateStore(Match match)
		{
			this.match = match;
		}

		public bool Succeeded()
		{
			return match.Success;
		}

		public bool Jm()
		{
			return match.Success;
		}

		public string GetGroup(int index)
		{
			return match.Groups[index].Value;
		}

		/// <summary>Moves to the next match; whether there is one.</summary>
		public bool Js()
		{
			match = match.NextMatch();
			return match.Success;
		}

		public string Jp(int index)
		{
			return match.Groups[index].Value;
		}
	}
}

using PowerShellServer.core;

namespace App.Text
{
	/// <summary>
	/// The matches of an AlgorithmInfo: 004's RegexMatchCursor under the names 003 uses: whether there is a match
	/// (Succeeded, Jm), the next match (Js) and the current match's groups' text (GetGroup, Jp).
	/// </summary>
	internal class CertificateStore
	{
		private RegexMatchCursor cursor;

		internal CertificateStore(RegexMatchCursor cursor)
		{
			this.cursor = cursor;
		}

		public bool Succeeded()
		{
			return cursor.HasMatch();
		}

		public bool Jm()
		{
			return cursor.HasMatch();
		}

		public string GetGroup(int index)
		{
			return cursor.GetGroupValue(index);
		}

		/// <summary>Moves to the next match; whether there is one.</summary>
		public bool Js()
		{
			return cursor.MoveNext();
		}

		public string Jp(int index)
		{
			return cursor.GetGroupValue(index);
		}
	}
}

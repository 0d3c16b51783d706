/*
 * Steps through a precomputed MatchCollection over one text and remembers where the previous match
 * ended, so the text between matches can be copied. It builds replaced strings with Match.Result.
 * Reset rewinds to the first match and records in hasMatch whether any match exists. MoveNext
 * advances, and the group and replacement getters need a current match.
 */
using System.Text.RegularExpressions;

namespace PowerShellServer.core
{
	internal class RegexMatchCursor
	{
		private MatchCollection matches = null;
		private int matchIndex = 0;
		private Match currentMatch = null;
		private int matchStart = 0;
		private int matchEnd = 0;
		private int previousEnd = 0;
		/// <summary>
		/// Set only by Reset, so HasMatch and HasCurrentMatch tell whether the collection had any
		/// match, not whether MoveNext still has one.
		/// </summary>
		private bool hasMatch = false;
		private string text = "";

		public RegexMatchCursor(string text, MatchCollection matches)
		{
			this.text = text;
			this.matches = matches;
			this.Reset();
		}

		public bool HasMatch()
		{
			return this.hasMatch;
		}

		public bool MoveNext()
		{
			bool found = false;
			if(matches != null){
				found = matchIndex < matches.Count;
				if(found){
					currentMatch = matches[matchIndex++];
					previousEnd = matchEnd;
					matchStart = currentMatch.Index;
					matchEnd = matchStart + currentMatch.Length;
				} else {
					currentMatch = null;
				}
			}
			return found;
		}

		public bool HasCurrentMatch()
		{
			return this.hasMatch;
		}

		public bool IsGroupEmpty(int group)
		{
			string value = this.GetGroupValue(group);
			return value == null || value.Length == 0;
		}

		public string GetGroupValue(int group)
		{
			return currentMatch.Groups[group].Value;
		}

		public void Reset()
		{
			matchIndex = 0;
			currentMatch = null;
			matchStart = 0;
			matchEnd = 0;
			previousEnd = 0;
			this.hasMatch = this.MoveNext();
		}

		public string GetTextBetweenMatches()
		{
			return ByteUtilities.Substring(this.text, previousEnd, matchStart);
		}

		public void AppendReplacement(TextBuilder builder, string replacement)
		{
			builder.AppendString(currentMatch.Result(replacement));
		}

		public string Replace(string replacement)
		{
			TextBuilder builder = new TextBuilder();
			this.AppendReplacement(builder, replacement);
			return builder.ToText();
		}

		public string GetRemainingText()
		{
			return ByteUtilities.Substring(this.text, matchEnd);
		}

		/// <summary>
		/// Example: text a1b2c, matches of \d and replacement &lt;$0&gt; give
		/// a&lt;1&gt;b&lt;2&gt;c. With no match, matchEnd stays 0 and the whole text is copied. The
		/// cursor is rewound afterwards.
		/// </summary>
		public void AppendAllReplacements(TextBuilder builder, string replacement)
		{
			this.Reset();
			if(this.hasMatch){
				do {
					builder.AppendString(this.GetTextBetweenMatches());
					this.AppendReplacement(builder, replacement);
				} while(this.MoveNext());
			}
			builder.AppendString(this.GetRemainingText());
			this.Reset();
		}

		public string ReplaceAll(string replacement)
		{
			TextBuilder builder = new TextBuilder();
			this.AppendAllReplacements(builder, replacement);
			return builder.ToText();
		}
	}
}

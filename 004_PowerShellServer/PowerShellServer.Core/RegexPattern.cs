using System.Text.RegularExpressions;

namespace PowerShellServer.core
{
    /// <summary>
    /// A compiled regular expression (wraps System.Text.RegularExpressions.Regex)
    /// </summary>
    internal class RegexPattern
    {
        private Regex regex;

        public RegexPattern(string pattern) : this(pattern, 0)
        {
        }

        public RegexPattern(string pattern, int options)
        {
            regex = new Regex(pattern, (RegexOptions)options);
        }

        /// <summary>True if the text matches</summary>
        public bool a(string text)
        {
            return regex.IsMatch(text);
        }

        public RegexMatchCursor Matcher(string text)
        {
            return new RegexMatchCursor(text, regex.Matches(text));
        }

        /// <summary>Replaces every match of the pattern in the text</summary>
        public static string a(string text, string pattern, string replacement)
        {
            return Regex.Replace(text, pattern, replacement);
        }
    }
}

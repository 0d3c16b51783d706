/*
 * Matches a string against a glob-style pattern. In the pattern, '*' matches any run of
 * characters, '?' matches one character, '[...]' matches one character from a set of characters or
 * ranges, and a backslash makes the next character literal. Each public entry point hands its
 * arrays to MatchesWildcardFromCase, which walks the string and the pattern by index and recurses
 * only at a '*'. Only literal characters honour the case-insensitive flag; set members are
 * compared exactly.
 */
using System;

namespace PowerShellServer.core
{
    internal class WildcardMatcher
    {
        public static bool MatchesWildcard(String str, String expr)
        {
            return MatchesWildcardFrom(str.ToCharArray(), 0, expr.ToCharArray(), 0);
        }

        public static bool MatchesWildcardCase(String str, String expr, bool caseInsensitive)
        {
            return MatchesWildcardFromCase(str.ToCharArray(), 0, expr.ToCharArray(), 0, caseInsensitive);
        }

        public static bool MatchesWildcardChars(char[] str, char[] expr)
        {
            return MatchesWildcardFrom(str, 0, expr, 0);
        }

        public static bool MatchesWildcardFrom(char[] str, int strIdx, char[] expr, int exprIdx)
        {
            return MatchesWildcardFromCase(str, strIdx, expr, exprIdx, false);
        }

        public static bool MatchesWildcardFromCase(char[] str, int strIdx, char[] expr, int exprIdx, bool caseInsensitive)
        {
            while (true)
            {
                // The pattern is used up, so this is a match only if the string is used up too.
                if (expr.Length == exprIdx)
                {
                    return str.Length == strIdx;
                }

                // The string is used up, so only a '*' can still match, by matching nothing.
                if (str.Length == strIdx && expr[exprIdx] != '*')
                {
                    return false;
                }

                if (expr[exprIdx] == '*')
                {
                    exprIdx++;

                    // A trailing '*' matches whatever is left of the string.
                    if (expr.Length == exprIdx)
                    {
                        return true;
                    }

                    // Tries the rest of the pattern at each later start, letting '*' take zero,
                    // one, two or more characters. For example, "a*c" against "abbc" tries "c"
                    // against "bbc", then "bc", then "c". Gives up once the string is used up.
                    while (true)
                    {
                        if (MatchesWildcardFromCase(str, strIdx, expr, exprIdx, caseInsensitive))
                        {
                            return true;
                        }
                        else if (str.Length == strIdx)
                        {
                            return false;
                        }

                        strIdx++;
                    }
                }
                else if (expr[exprIdx] == '?')
                {
                    // '?' takes exactly one string character; the check above ensures one is left.
                    exprIdx++;
                    strIdx++;
                }
                else if (expr[exprIdx] == '[')
                {
                    exprIdx++;

                    while (true)
                    {
                        // Reaching ']' without a match means the character is not in the set.
                        if (expr[exprIdx] == ']' || expr.Length == exprIdx)
                        {
                            return false;
                        }

                        if (expr[exprIdx] == str[strIdx])
                        {
                            break;
                        }
                        else if (expr[exprIdx + 1] == '-')
                        {
                            if (expr.Length <= exprIdx + 2)
                            {
                                return false;
                            }

                            char e = expr[exprIdx + 2];

                            if (expr[exprIdx] <= str[strIdx] && e >= str[strIdx])
                            {
                                break;
                            }
                            else if (expr[exprIdx] >= str[strIdx] && e <= str[strIdx])
                            {
                                break;
                            }
                            else
                            {
                                // Skips the dash and the range end; the increment below then moves
                                // to the next member.
                                exprIdx += 2;
                            }
                        }

                        exprIdx++;
                    }

                    // After a match, skips the remaining members up to the closing ']' so the
                    // pattern resumes after the set.
                    while (expr[exprIdx] != ']')
                    {
                        if (expr.Length == exprIdx)
                        {
                            exprIdx--;
                            break;
                        }

                        exprIdx++;
                    }

                    exprIdx++;
                    strIdx++;
                }
                else
                {
                    // Makes the next pattern character literal, so "\*" matches only '*'. A
                    // pattern ending in a lone backslash never matches.
                    if (expr[exprIdx] == '\\')
                    {
                        exprIdx++;

                        if (expr.Length == exprIdx)
                        {
                            return false;
                        }
                    }

                    char e1 = expr[exprIdx];
                    char c = str[strIdx];

                    // Uppercases both sides so that, for example, 'a' and 'A' compare equal.
                    if (caseInsensitive == true)
                    {
                        e1 = Char.ToUpper(e1);
                        c = Char.ToUpper(c);
                    }

                    if (e1 != c)
                    {
                        return false;
                    }

                    exprIdx++;
                    strIdx++;
                }
            }
        }
    }
}

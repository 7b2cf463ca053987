using System;
using System.Text.RegularExpressions;

namespace WindowThis.Core;

/// <summary>
/// Matches window titles against title patterns.
/// Case-insensitive; deterministic across CULTURES.
/// </summary>
public static class WindowTitlePattern
{
    /// <summary>
    /// Caps each regex evaluation so a pathological pattern cannot stall title matching; on timeout
    /// the title counts as not matching.
    /// </summary>
    private static readonly TimeSpan MatchTimeout = TimeSpan.FromMilliseconds(200);

    public static bool Matches(string title, string pattern)
    {
        // A null or empty pattern matches every title, including a null title.
        if (string.IsNullOrEmpty(pattern))
            return true;

        // Null titles are matched as empty strings, so "^$" matches them.
        title ??= string.Empty;

        if (ShouldUseRegex(pattern))
        {
            try
            {
                return Regex.IsMatch(
                    title,
                    pattern,
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant,
                    MatchTimeout);
            }
            catch (RegexMatchTimeoutException)
            {
                // A pattern that takes too long never matches.
                return false;
            }
            catch (ArgumentException)
            {
                // Invalid regex syntax: best-effort literal comparison.
                return string.Equals(title, pattern, StringComparison.OrdinalIgnoreCase);
            }
        }

        // Plain patterns must equal the whole title, ignoring case; substrings do not match.
        return string.Equals(title, pattern, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Anchored patterns and patterns containing wildcard or character-class
    /// characters are treated as regular expressions; all others are literal.
    /// </summary>
    private static bool ShouldUseRegex(string pattern)
    {
        // A pattern like "Notepad?" becomes a regex, where "?" makes the previous character
        // optional.
        return pattern.StartsWith('^')
            || pattern.EndsWith('$')
            || pattern.Contains('*')
            || pattern.Contains('?')
            || pattern.Contains('[');
    }
}

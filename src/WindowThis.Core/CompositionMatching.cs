using System.Text.RegularExpressions;

namespace WindowThis.Core;

/// <summary>The windows a saved composition found again (in matcher order) and the matchers that found none.</summary>
public sealed record CompositionMatch(IReadOnlyList<nint> Found, IReadOnlyList<WindowMatcher> Missing);

/// <summary>
/// Finds a saved composition's windows again among live window snapshots, and builds the matchers
/// that describe picked windows when a composition is saved.
/// </summary>
public static class CompositionMatching
{
    /// <summary>
    /// A matcher fits a candidate by process name (ignoring case), window class when the matcher
    /// has one, and, only when <paramref name="matchWindowTitles"/>, the title through
    /// <see cref="WindowTitlePattern.Matches"/>. The matcher takes the Ordinal-th candidate in
    /// z-order of its app (as <see cref="ToMatchers"/> counts it) when that one fits and is free,
    /// else the first fitting candidate still free; each candidate serves one matcher at most.
    /// </summary>
    public static CompositionMatch Match(
        IReadOnlyList<WindowMatcher> matchers,
        IReadOnlyList<WindowCandidate> candidates,
        bool matchWindowTitles)
    {
        var ordered = candidates.OrderBy(c => c.ZOrder).ToList();
        var used = new HashSet<nint>();
        var found = new List<nint>();
        var missing = new List<WindowMatcher>();
        foreach (var matcher in matchers)
        {
            var sameApp = ordered.Where(c => Fits(matcher, c, false)).ToList();
            var pick = matcher.Ordinal >= 0 && matcher.Ordinal < sameApp.Count && !used.Contains(sameApp[matcher.Ordinal].Handle)
                && Fits(matcher, sameApp[matcher.Ordinal], matchWindowTitles)
                ? sameApp[matcher.Ordinal]
                : sameApp.FirstOrDefault(c => !used.Contains(c.Handle) && Fits(matcher, c, matchWindowTitles));
            if (pick is null)
            {
                missing.Add(matcher);
                continue;
            }
            used.Add(pick.Handle);
            found.Add(pick.Handle);
        }
        return new CompositionMatch(found, missing);
    }

    /// <summary>
    /// One matcher per window, in the given order: its process, class and title (as a pattern that
    /// matches only that title), and its index in z-order among the candidates in
    /// <paramref name="allCandidates"/> of the same process and class.
    /// </summary>
    public static IReadOnlyList<WindowMatcher> ToMatchers(
        IReadOnlyList<WindowCandidate> windows,
        IReadOnlyList<WindowCandidate> allCandidates) =>
        windows.Select(w => new WindowMatcher(
                w.ProcessName,
                w.WindowClass,
                LiteralTitlePattern(w.Title),
                allCandidates.Count(c => c.ZOrder < w.ZOrder && SameApp(c, w))))
            .ToList();

    /// <summary>
    /// A title pattern that matches exactly <paramref name="title"/> (ignoring case). Plain text is
    /// already a whole-title literal; a title that <see cref="WindowTitlePattern"/> would read as a
    /// regular expression (wildcards, brackets, anchors) or an empty one becomes an anchored,
    /// escaped expression.
    /// </summary>
    public static string LiteralTitlePattern(string title)
    {
        title ??= string.Empty;
        var readAsRegex = title.Length == 0
            || title.StartsWith('^') || title.EndsWith('$')
            || title.Contains('*') || title.Contains('?') || title.Contains('[');
        return readAsRegex ? "^" + Regex.Escape(title) + @"\z" : title;
    }

    private static bool Fits(WindowMatcher matcher, WindowCandidate candidate, bool matchWindowTitles) =>
        string.Equals(matcher.ProcessName, candidate.ProcessName, StringComparison.OrdinalIgnoreCase)
        && (string.IsNullOrEmpty(matcher.WindowClass)
            || string.Equals(matcher.WindowClass, candidate.WindowClass, StringComparison.OrdinalIgnoreCase))
        && (!matchWindowTitles || WindowTitlePattern.Matches(candidate.Title, matcher.TitlePattern ?? string.Empty));

    private static bool SameApp(WindowCandidate a, WindowCandidate b) =>
        string.Equals(a.ProcessName, b.ProcessName, StringComparison.OrdinalIgnoreCase)
        && string.Equals(a.WindowClass, b.WindowClass, StringComparison.OrdinalIgnoreCase);
}

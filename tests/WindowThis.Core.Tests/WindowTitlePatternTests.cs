/*
 * Pins how WindowTitlePattern.Matches compares titles with patterns: literal text must equal the
 * whole title ignoring case, and a caret-led pattern acts as a regex.
 */
using WindowThis.Core;

namespace WindowThis.Core.Tests;

public class WindowTitlePatternTests
{
    [Theory]
    [InlineData("Report.docx - Word", "report.docx - word", true)]
    [InlineData("Report.docx - Word", "Report", false)]
    public void LiteralPatternMatchesTheWholeTitleIgnoringCase(string title, string pattern, bool expected) =>
        Assert.Equal(expected, WindowTitlePattern.Matches(title, pattern));

    [Theory]
    [InlineData("Inbox - Mail", "^Inbox", true)]
    [InlineData("Sent - Mail", "^Inbox", false)]
    public void AnchoredPatternIsARegex(string title, string pattern, bool expected) =>
        Assert.Equal(expected, WindowTitlePattern.Matches(title, pattern));

    /// <summary>
    /// The unclosed class in "[draft" fails as a regex, so the whole title is compared literally.
    /// </summary>
    [Theory]
    [InlineData("[draft", true)]
    [InlineData("[draft notes", false)]
    public void InvalidRegexFallsBackToLiteralComparison(string title, bool expected) =>
        Assert.Equal(expected, WindowTitlePattern.Matches(title, "[draft"));

    [Fact]
    public void NullTitleMatchesOnlyAnEmptyPattern()
    {
        // A null title is expected to act as empty, so only patterns that match empty text
        // succeed.
        Assert.True(WindowTitlePattern.Matches(null!, "^$"));
        Assert.False(WindowTitlePattern.Matches(null!, "Notepad"));
    }
}

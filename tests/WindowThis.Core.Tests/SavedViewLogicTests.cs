/*
 * Tests where a saved screen area reopens as monitors change, and how a saved composition finds
 * its live windows. Regions are written as x,y,width,height strings parsed by R; candidates carry
 * handle, process, class, title and z-order position, with class defaulting to Main.
 */
using WindowThis.Core;

namespace WindowThis.Core.Tests;

public class SavedViewLogicTests
{
    /// <summary>
    /// Reads the first four comma-separated integers as x, y, width and height.
    /// </summary>
    private static PhysicalRegion R(string text)
    {
        var p = text.Split(',').Select(int.Parse).ToArray();
        return new PhysicalRegion(p[0], p[1], p[2], p[3]);
    }

    private static AreaRelocation Decide(string region, string savedMonitor, params string[] monitors) =>
        AreaRelocation.Decide(new AreaSpec(R(region), R(savedMonitor)), monitors.Select(R).ToList());

    private static WindowCandidate C(nint handle, string process, string title, int z, string cls = "Main") =>
        new(handle, process, cls, title, z);

    [Fact]
    public void SavedAreaOpensAtItsPositionWhileItsMonitorIsThere()
    {
        // The saved monitor 1920,0,1920,1080 is still present, so the area keeps its exact
        // coordinates.
        var decision = Decide("2020,100,800,600", "1920,0,1920,1080", "0,0,1920,1080", "1920,0,1920,1080");
        Assert.Equal(new AreaRelocation(AreaRelocateOutcome.Original, R("2020,100,800,600")), decision);
    }

    /// <summary>
    /// Row one: the area sits 100,100 inside its monitor, and the same-size monitor at 0,0 is
    /// nearer to 1920 than the one at -1920, so it lands at 100,100. Row four: halving gives
    /// 900,0,200,150, and width is cut to 960-900 = 60.
    /// </summary>
    [Theory]
    // Saved monitor gone: the nearest same-size monitor takes the area at the same offset.
    [InlineData("2020,100,800,600", "1920,0,1920,1080", new[] { "-1920,0,1920,1080", "0,0,1920,1080" }, "100,100,800,600")]
    [InlineData("2020,100,800,600", "1920,0,1920,1080", new[] { "0,0,2560,1440", "2560,0,1920,1080" }, "2660,100,800,600")]
    // Saved monitor changed resolution: the area scales with it.
    [InlineData("960,540,480,270", "0,0,1920,1080", new[] { "0,0,3840,2160" }, "1920,1080,960,540")]
    // Part of the area lay beyond its monitor: clamped into the resized one.
    [InlineData("1800,0,400,300", "0,0,1920,1080", new[] { "0,0,960,540" }, "900,0,60,150")]
    public void MovedMonitorRelocatesTheArea(string region, string saved, string[] monitors, string expected)
    {
        var decision = Decide(region, saved, monitors);
        Assert.Equal(new AreaRelocation(AreaRelocateOutcome.Relocated, R(expected)), decision);
    }

    /// <summary>
    /// Row one offers only a monitor of another size in another place; row two would halve the area
    /// to 5×5; row three has no monitors.
    /// </summary>
    [Theory]
    [InlineData("2020,100,800,600", "1920,0,1920,1080", new[] { "0,0,2560,1440" })]
    [InlineData("100,100,10,10", "0,0,1920,1080", new[] { "0,0,960,540" })]
    [InlineData("100,100,800,600", "0,0,1920,1080", new string[0])]
    public void AreaWithNoMonitorToHoldItIsUnavailable(string region, string saved, string[] monitors)
    {
        var decision = Decide(region, saved, monitors);
        Assert.Equal(new AreaRelocation(AreaRelocateOutcome.Unavailable, R(region)), decision);
    }

    [Fact]
    public void CompositionFindsItsWindowsInMatcherOrder()
    {
        var candidates = new[] { C(1, "code", "a", 0), C(2, "chrome", "b", 1, "Chrome_WidgetWin_1") };
        // CODE finds the process code, a null class or title matches any, and results follow
        // matcher order, not candidate order.
        var matchers = new[] { new WindowMatcher("Chrome", "Chrome_WidgetWin_1", "b", 0), new WindowMatcher("CODE", null, null, 0) };

        var match = CompositionMatching.Match(matchers, candidates, matchWindowTitles: true);

        Assert.Equal(new nint[] { 2, 1 }, match.Found);
        Assert.Empty(match.Missing);
    }

    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, 0)]
    public void TitlesCountOnlyWhenAsked(bool matchTitles, int found)
    {
        var matcher = new WindowMatcher("notepad", "Main", "old.txt - Notepad", 0);
        // The saved title differs from the live one, so the window matches only when titles are
        // ignored; each matcher lands in Found or Missing.
        var match = CompositionMatching.Match([matcher], [C(7, "notepad", "new.txt - Notepad", 0)], matchTitles);
        Assert.Equal(found, match.Found.Count);
        Assert.Equal(1 - found, match.Missing.Count);
    }

    [Fact]
    public void WindowServesOneMatcherAndTheRestAreMissing()
    {
        var first = new WindowMatcher("notepad", "Main", null, 0);
        var second = new WindowMatcher("notepad", "Main", null, 1);
        var other = new WindowMatcher("paint", "Main", null, 0);

        // The one notepad window serves the first matcher; the second, ordinal 1, needs another
        // notepad and joins paint in Missing.
        var match = CompositionMatching.Match([first, second, other], [C(5, "notepad", "x", 3)], false);

        Assert.Equal(new nint[] { 5 }, match.Found);
        Assert.Equal([second, other], match.Missing);
    }

    [Fact]
    public void OrdinalPicksTheNthMatchInZOrder()
    {
        // Sorted by z the handles are 10, 20, 30, so ordinal 2 gives 30 and ordinal 1 gives 20.
        var candidates = new[] { C(30, "notepad", "c", 9), C(10, "notepad", "a", 2), C(20, "notepad", "b", 5) };
        var matchers = new[] { new WindowMatcher("notepad", "Main", null, 2), new WindowMatcher("notepad", "Main", null, 1) };

        Assert.Equal(new nint[] { 30, 20 }, CompositionMatching.Match(matchers, candidates, false).Found);
    }

    [Fact]
    public void DuplicateTitleOpensTheSavedWindow()
    {
        var all = new[] { C(1, "editor", "x.txt", 0), C(2, "editor", "Untitled", 1), C(3, "editor", "Untitled", 2) };

        // Two editor windows are titled Untitled; the matcher built from the later one still picks
        // window 3.
        var matchers = CompositionMatching.ToMatchers([all[2]], all);

        Assert.Equal(new nint[] { 3 }, CompositionMatching.Match(matchers, all, true).Found);
    }

    [Theory]
    [InlineData("Report [draft]")]
    [InlineData("Notepad?")]
    [InlineData("*.txt - Editor")]
    [InlineData("^caret$ (1)")]
    [InlineData("")]
    [InlineData("Plain title")]
    public void SavedTitleMatchesOnlyItself(string title)
    {
        // The matcher built from a saved title finds only that exact title, whatever order the
        // candidates come in, and nothing once it is gone.
        var saved = new[] { C(1, "app", title, 0), C(2, "app", title + "x", 1), C(3, "app", "x" + title, 2) };
        var matchers = CompositionMatching.ToMatchers([saved[0]], saved);

        Assert.Equal(new nint[] { 1 }, CompositionMatching.Match(matchers, saved.Reverse().ToList(), true).Found);
        Assert.Empty(CompositionMatching.Match(matchers, saved[1..], true).Found);
    }

    [Fact]
    public void SavedMatchersCarryTheOrdinalAmongTheSameApp()
    {
        var all = new[] { C(1, "code", "a", 0), C(2, "chrome", "b", 1), C(3, "code", "c", 2), C(4, "code", "d", 3, "Popup") };

        // c is the second code Main window in z-order, so ordinal 1; d is the only code Popup
        // window, so 0.
        var matchers = CompositionMatching.ToMatchers([all[2], all[3]], all);

        Assert.Equal([new WindowMatcher("code", "Main", "c", 1), new WindowMatcher("code", "Popup", "d", 0)], matchers);
        Assert.Equal(new nint[] { 3, 4 }, CompositionMatching.Match(matchers, all, false).Found);
    }
}

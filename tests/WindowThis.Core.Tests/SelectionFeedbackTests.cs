/*
 * Checks the size readout shown while selecting and the Free edition's size cap: 1000×1000 is
 * allowed, one pixel more in height is over, and Trial, Pro and Business report no cap even at
 * 7680×4320.
 */
using WindowThis.Core;

namespace WindowThis.Core.Tests;

public class SelectionFeedbackTests
{
    private static readonly Entitlements Free = Entitlements.For(Edition.Free);

    /// <summary>
    /// Width and height are joined by a multiplication sign with a space on each side.
    /// </summary>
    [Fact]
    public void FormatsTheDimensionsReadout() =>
        Assert.Equal("1280 × 720", SelectionFeedback.FormatDimensions(new ViewSize(1280, 720)));

    [Theory]
    [InlineData(1000, 1000, false)]
    [InlineData(1000, 1001, true)]
    public void FreeCapAllowsASizeAtTheCapButNotOverIt(int width, int height, bool over) =>
        Assert.Equal(over, SelectionFeedback.IsOverFreeLimit(new ViewSize(width, height), Free));

    [Theory]
    [InlineData(Edition.Trial)]
    [InlineData(Edition.Pro)]
    [InlineData(Edition.Business)]
    public void PaidEditionsHaveNoCap(Edition edition) =>
        Assert.False(SelectionFeedback.IsOverFreeLimit(new ViewSize(7680, 4320), Entitlements.For(edition)));
}

/*
 * Checks TrialCalculator.Calculate against a fourteen-day trial; its arguments are the current
 * time, the trial start (null before starting) and a last-seen high-water mark.
 */
using WindowThis.Core;

namespace WindowThis.Core.Tests;

public class TrialCalculatorTests
{
    private static readonly DateTimeOffset Anchor = new(2026, 1, 1, 9, 0, 0, TimeSpan.Zero);

    [Fact]
    public void NoAnchorMeansNotStarted() =>
        Assert.IsType<TrialState.NotStarted>(TrialCalculator.Calculate(Anchor, null, null));

    [Theory]
    [InlineData(0, 14)]
    [InlineData(13.9, 1)]
    public void ActiveTrialCountsWholeDaysLeft(double elapsedDays, int remaining) =>
        Assert.Equal(new TrialState.Active(remaining),
            TrialCalculator.Calculate(Anchor.AddDays(elapsedDays), Anchor, null));

    [Fact]
    public void ExpiresOnDayFourteen() =>
        Assert.IsType<TrialState.Expired>(TrialCalculator.Calculate(Anchor.AddDays(14), Anchor, null));

    [Fact]
    public void ClockRolledBackBehindHighWaterMarkRestoresNoDays()
    {
        // The day-15 mark outranks a clock set back to day 2, so the later time counts.
        var lastSeen = Anchor.AddDays(15);
        Assert.IsType<TrialState.Expired>(TrialCalculator.Calculate(Anchor.AddDays(2), Anchor, lastSeen));
    }

    [Fact]
    public void HighWaterMarkBehindTheClockDoesNotHoldTheTrialOpen() =>
        Assert.IsType<TrialState.Expired>(TrialCalculator.Calculate(Anchor.AddDays(20), Anchor, Anchor.AddDays(1)));
}

namespace WindowThis.Core;

/// <summary>
/// Era 08 (16): pure 14-day timed-trial logic. The caller (the host) supplies
/// all time/number inputs explicitly so every function here is deterministic
/// and unit-testable at arbitrary "now" — nothing in this file reads the system
/// clock or a random source itself.
/// </summary>
public static class TrialCalculator
{
    /// <summary>Fixed product decision (16.1, license-state-v1.md § Trial).
    /// Changing it is a product change, never defaulted/derived out of band.</summary>
    public const int TrialLengthDays = 14;

    /// <summary>
    /// Evaluate trial state at <paramref name="now"/>.
    /// <paramref name="anchorUtc"/> must be stored as an authoritative UTC
    /// instant (no local timezone). A <c>null</c> anchor means no trial has
    /// ever been started. <paramref name="lastSeenUtc"/> is a high-water mark:
    /// if the system clock is later found set *behind* it (a rollback attempt),
    /// elapsed-days is measured up to the high-water mark rather than the
    /// rolled-back clock — the caller is expected to persist the high-water
    /// mark after each successful evaluation; this method only reads it.
    /// </summary>
    public static TrialState Calculate(
        DateTimeOffset now, DateTimeOffset? anchorUtc, DateTimeOffset? lastSeenUtc)
    {
        // No anchor means no trial ever started, so the clock values are ignored.
        if (anchorUtc is null) return new TrialState.NotStarted();

        // If the clock reads earlier than the high-water mark, time is measured to the mark, so
        // rolling the clock back never restores days.
        var effectiveNow = now;
        if (lastSeenUtc is { } lastSeen && now < lastSeen)
            effectiveNow = lastSeen;

        // Floor counts whole days: 13.9 days elapsed gives 13, leaving 1 day.
        var elapsedDays = (int)Math.Floor((effectiveNow - anchorUtc.Value).TotalDays);
        // An anchor in the future counts as zero elapsed, so remaining never exceeds 14.
        if (elapsedDays < 0) elapsedDays = 0;

        // On day 14 or later remaining is zero or less, which reports Expired.
        var remaining = TrialLengthDays - elapsedDays;
        return remaining <= 0 ? new TrialState.Expired() : new TrialState.Active(remaining);
    }
}

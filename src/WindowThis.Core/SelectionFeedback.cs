namespace WindowThis.Core;

/// <summary>
/// Pure presentation formatting + Free-limit gating helpers for the live
/// selection-feedback chip. No UI types — the caller
/// supplies its own colors/fonts.
/// </summary>
public static class SelectionFeedback
{
    /// <summary>
    /// Shown while a drag is held at the Free pixel cap, not when it is exceeded.
    /// </summary>
    public const string FreeDragLimitStatus =
        "This is the largest view size included with WindowThis Free.";

    /// <summary>
    /// Combining windows cannot proceed past the cap; the user must remove a window rather than
    /// being clipped.
    /// </summary>
    public const string FreeCombineOverLimitStatus =
        "Too large for WindowThis Free. Remove a window to continue.";

    /// <summary>
    /// Live views over the cap still render, cut down to the largest included area.
    /// </summary>
    public const string FreeLiveClipBanner =
        "This view is larger than WindowThis Free allows. Only the largest included area is shown.";

    /// <summary>
    /// Short chip text paired with the banner whenever IsOverFreeLimit is true.
    /// </summary>
    public const string FreeOverLimitChipLabel = "Over the Free size limit — view is clipped";

    /// <summary>"1234 × 567" — a live dimensions readout during a drag.</summary>
    public static string FormatDimensions(ViewSize size) =>
        $"{size.NormalizedWidth} × {size.NormalizedHeight}";

    /// <summary>True when the size exceeds the supplied tier's pixel cap
    /// (Free today; entitlement-aware so a future paid cap with a null limit
    /// never triggers). Uses <see cref="Entitlements.MaxViewPixels"/> as the
    /// source of truth rather than hard-coding the Free edition.</summary>
    public static bool IsOverFreeLimit(ViewSize size, Entitlements entitlements) =>
        entitlements.MaxViewPixels is not null &&
        !ViewSizePolicy.IsAllowed(size, entitlements);
}

namespace WindowThis.Core;

/// <summary>
/// What an edition may use: the view size cap (null means no cap) and the feature flags the
/// program's gates read.
/// </summary>
public sealed record Entitlements(
    long? MaxViewPixels,
    bool PresentationControls,
    bool NamedViews,
    bool SavedViews,
    bool AdvancedHotkeys,
    bool MultipleOutputs)
{
    /// <summary>Free has the size cap and none of the features; Trial, Pro and Business have all.</summary>
    public static Entitlements For(Edition edition) => edition == Edition.Free
        ? new(FreeLimits.MaxViewPixels, false, false, false, false, false)
        : new(null, true, true, true, true, true);
}

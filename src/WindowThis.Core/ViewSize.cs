namespace WindowThis.Core;

/// <summary>
/// A view's size at 100 % display scale: physical pixels divided by the DPI scale of the monitor
/// the view lies on, so the same content measures the same on every monitor.
/// </summary>
public sealed record ViewSize(int NormalizedWidth, int NormalizedHeight);

/// <summary>Decides whether a view size fits what an edition allows.</summary>
public static class ViewSizePolicy
{
    /// <summary>
    /// True when the edition has no pixel cap, or the normalized area is at or below the cap.
    /// </summary>
    public static bool IsAllowed(ViewSize size, Entitlements entitlements) =>
        entitlements.MaxViewPixels is not { } max
        || (long)size.NormalizedWidth * size.NormalizedHeight <= max;
}

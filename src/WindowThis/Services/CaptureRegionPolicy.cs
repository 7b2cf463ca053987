using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Models;

namespace WindowThis.Services;

/// <summary>
/// Fits live capture regions to what the current edition allows.
/// </summary>
public static class CaptureRegionPolicy
{
    /// <summary>
    /// Returns the region unchanged when the edition allows its size at 100 % scale; otherwise the
    /// largest region with the same top-left corner and aspect ratio whose measured area fits the
    /// edition's cap, with <paramref name="overLimit"/> set.
    /// </summary>
    public static CaptureRegion ForLiveCapture(CaptureRegion region, out bool overLimit)
    {
        var entitlements = EntitlementService.Instance.Current;
        var size = ViewSizeMeasurer.Measure(region);
        if (ViewSizePolicy.IsAllowed(size, entitlements) || entitlements.MaxViewPixels is not { } max)
        {
            overLimit = false;
            return region;
        }

        overLimit = true;
        // Scaling both sides by sqrt(max / area) scales the area to max; e.g. 2000 x 1000 with a
        // cap of 1,000,000 scales by 0.707 to 1414 x 707 at 100 %.
        double factor = Math.Sqrt(max / ((double)size.NormalizedWidth * size.NormalizedHeight));
        int normalizedWidth = (int)Math.Floor(size.NormalizedWidth * factor);
        int normalizedHeight = (int)Math.Floor(size.NormalizedHeight * factor);
        // Back to physical pixels through the region's own physical-to-normalized ratio.
        int width = (int)Math.Floor(normalizedWidth * (double)region.Width / size.NormalizedWidth);
        int height = (int)Math.Floor(normalizedHeight * (double)region.Height / size.NormalizedHeight);
        return new CaptureRegion(
            region.X,
            region.Y,
            Math.Max(CaptureRegion.MinSize, width),
            Math.Max(CaptureRegion.MinSize, height));
    }

    /// <summary>
    /// Clips region-relative masks to 0..<paramref name="width"/> x 0..<paramref name="height"/>
    /// and drops the ones left empty.
    /// </summary>
    public static NativeMethods.RECT[] ClipMasksToRegion(NativeMethods.RECT[] masks, int width, int height)
    {
        var clipped = new List<NativeMethods.RECT>(masks.Length);
        foreach (var m in masks)
        {
            var r = new NativeMethods.RECT
            {
                Left = Math.Max(0, m.Left),
                Top = Math.Max(0, m.Top),
                Right = Math.Min(width, m.Right),
                Bottom = Math.Min(height, m.Bottom)
            };
            if (r.Right > r.Left && r.Bottom > r.Top)
                clipped.Add(r);
        }
        return clipped.ToArray();
    }
}

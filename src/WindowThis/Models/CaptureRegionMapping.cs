using WindowThis.Core;

namespace WindowThis.Models;

public static class CaptureRegionMapping
{
    /// <summary>
    /// Turns the engine's physical-pixel rectangle into the app's own
    /// <see cref="CaptureRegion"/>.
    /// </summary>
    public static CaptureRegion FromPhysical(PhysicalRegion region) =>
        new(region.X, region.Y, region.Width, region.Height);

    /// <summary>
    /// The inverse of FromPhysical; fields copy one to one with no scaling or clamping, so a round
    /// trip keeps every value.
    /// </summary>
    public static PhysicalRegion ToPhysical(CaptureRegion region) =>
        new(region.X, region.Y, region.Width, region.Height);
}

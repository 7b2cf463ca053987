using WindowThis.Interop;
using WindowThis.Models;

namespace WindowThis.Services;

/// <summary>
/// The combined capture layout of tracked windows: the region to capture (null when nothing is
/// visible), the region-relative masks of the tracked windows with their attached popups, and the
/// masks of the tracked windows alone.
/// </summary>
public sealed record TrackedLayout(CaptureRegion? Region, NativeMethods.RECT[] Masks, NativeMethods.RECT[] TrackedWindowMasks);

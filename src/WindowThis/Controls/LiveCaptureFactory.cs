using WindowThis.Core;
using WindowThis.Models;
using WindowThis.Services;

namespace WindowThis.Controls;

/// <summary>
/// Creates the live capture view for the capture method chosen in Settings.
/// </summary>
public static class LiveCaptureFactory
{
    public static ILiveCaptureView Create(CaptureRegion region) =>
        CaptureSettings.Engine == CaptureEngineKind.Direct
            ? new DirectLiveCaptureView(region)
            : new ClassicLiveCaptureView(region);
}

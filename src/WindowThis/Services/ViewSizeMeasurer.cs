using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Models;

namespace WindowThis.Services;

/// <summary>Measures a region at 100 % scale of the monitor it lies on.</summary>
public static class ViewSizeMeasurer
{
    private const double BaseDpi = 96.0;

    /// <summary>
    /// Divides the physical size by the DPI scale of the nearest monitor; an unknown DPI counts
    /// as 96 (100 %).
    /// </summary>
    public static ViewSize Measure(CaptureRegion region)
    {
        var dpi = BaseDpi;
        if (MonitorMetrics.TryGetMonitorOf(region, out var monitor, out _)
            && NativeMethods.GetDpiForMonitor(monitor, NativeMethods.MDT_EFFECTIVE_DPI, out var dpiX, out _) == 0
            && dpiX > 0)
        {
            dpi = dpiX;
        }

        var scale = dpi / BaseDpi;
        return new ViewSize(
            (int)Math.Round(region.Width / scale),
            (int)Math.Round(region.Height / scale));
    }
}

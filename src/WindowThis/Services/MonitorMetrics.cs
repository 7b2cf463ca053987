using System.Runtime.InteropServices;
using WindowThis.Interop;
using WindowThis.Models;

namespace WindowThis.Services;

/// <summary>The number of monitors and the size of the largest one, in physical pixels.</summary>
public sealed record DesktopMetrics(int MonitorCount, int LargestWidth, int LargestHeight);

/// <summary>Reads the desktop's monitor layout.</summary>
public static class MonitorMetrics
{
    /// <summary>
    /// Counts every monitor; the largest is the one with the biggest area. All zeros when no monitor
    /// can be read.
    /// </summary>
    public static DesktopMetrics GetDesktopMetrics()
    {
        var monitors = MonitorBounds();
        var largest = monitors.DefaultIfEmpty().MaxBy(m => (long)(m.Right - m.Left) * (m.Bottom - m.Top));
        return new DesktopMetrics(monitors.Count, largest.Right - largest.Left, largest.Bottom - largest.Top);
    }

    /// <summary>The bounds of every monitor, in physical pixels.</summary>
    public static List<NativeMethods.RECT> MonitorBounds()
    {
        var monitors = new List<NativeMethods.RECT>();
        NativeMethods.EnumDisplayMonitors(0, 0, (hMonitor, _, _, _) =>
        {
            var info = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
            if (NativeMethods.GetMonitorInfoW(hMonitor, ref info))
                monitors.Add(info.rcMonitor);
            return true;
        }, 0);
        return monitors;
    }

    /// <summary>The monitor nearest to the region (holding most of it) and its bounds.</summary>
    public static bool TryGetMonitorOf(CaptureRegion region, out nint monitor, out NativeMethods.RECT bounds)
    {
        var rect = new NativeMethods.RECT { Left = region.X, Top = region.Y, Right = region.Right, Bottom = region.Bottom };
        monitor = NativeMethods.MonitorFromRect(ref rect, NativeMethods.MONITOR_DEFAULTTONEAREST);
        var info = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
        var found = monitor != 0 && NativeMethods.GetMonitorInfoW(monitor, ref info);
        bounds = info.rcMonitor;
        return found;
    }
}

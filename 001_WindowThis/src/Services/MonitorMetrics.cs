using System.Runtime.InteropServices;
using WindowThis.Interop;

namespace WindowThis.Services;

/// <summary>The number of monitors and the size of the largest one, in physical pixels.</summary>
public sealed record DesktopMetrics(int MonitorCount, int LargestWidth, int LargestHeight);

/// <summary>Reads the desktop's monitor layout.</summary>
public static class MonitorMetrics
{
    /// <summary>Counts every monitor; the largest is the one with the biggest area.</summary>
    public static DesktopMetrics GetDesktopMetrics()
    {
        var count = 0;
        var largestWidth = 0;
        var largestHeight = 0;
        long largestArea = 0;

        NativeMethods.EnumDisplayMonitors(0, 0, (hMonitor, _, _, _) =>
        {
            count++;
            var info = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
            if (NativeMethods.GetMonitorInfoW(hMonitor, ref info))
            {
                var width = info.rcMonitor.Right - info.rcMonitor.Left;
                var height = info.rcMonitor.Bottom - info.rcMonitor.Top;
                var area = (long)width * height;
                if (area > largestArea)
                {
                    largestArea = area;
                    largestWidth = width;
                    largestHeight = height;
                }
            }

            return true;
        }, 0);

        return new DesktopMetrics(count, largestWidth, largestHeight);
    }
}

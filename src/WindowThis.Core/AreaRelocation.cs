namespace WindowThis.Core;

/// <summary>
/// Where a saved area opens on the current monitor layout: at the saved position while its monitor
/// is still there, moved or mapped onto a matching monitor when the layout changed, or not at all.
/// </summary>
public sealed record AreaRelocation(AreaRelocateOutcome Outcome, PhysicalRegion Region)
{
    /// <summary>The smallest edge a mapped area may keep and stay useful.</summary>
    public const int MinSize = 8;

    /// <summary>
    /// Original when a monitor has exactly the saved monitor's bounds. Otherwise Relocated onto
    /// the same-size monitor nearest to the saved one (the area keeps its offset within the
    /// monitor), or, failing that, onto the monitor at the saved monitor's origin whose size
    /// changed (the area scaled with the monitor and clamped into it). Unavailable when neither
    /// exists or the mapped area would be smaller than <see cref="MinSize"/>; its region is then
    /// the saved one.
    /// </summary>
    public static AreaRelocation Decide(AreaSpec saved, IReadOnlyList<PhysicalRegion> monitors)
    {
        var region = saved.Region;
        var old = saved.Monitor;
        if (monitors.Contains(old))
            return new(AreaRelocateOutcome.Original, region);

        // Same size: the nearest by the distance between the monitors' origins.
        var sameSize = monitors
            .Where(m => m.Width == old.Width && m.Height == old.Height)
            .OrderBy(m => Square(m.X - old.X) + Square(m.Y - old.Y))
            .FirstOrDefault();
        if (sameSize is not null)
            return new(AreaRelocateOutcome.Relocated,
                region with { X = region.X + sameSize.X - old.X, Y = region.Y + sameSize.Y - old.Y });

        // The saved monitor with another resolution keeps its origin in the desktop layout.
        var resized = monitors.FirstOrDefault(m => m.X == old.X && m.Y == old.Y);
        if (resized is not null && old.Width > 0 && old.Height > 0)
        {
            var sx = (double)resized.Width / old.Width;
            var sy = (double)resized.Height / old.Height;
            var left = Math.Max(resized.X, old.X + (int)Math.Round((region.X - old.X) * sx));
            var top = Math.Max(resized.Y, old.Y + (int)Math.Round((region.Y - old.Y) * sy));
            var right = Math.Min(resized.X + resized.Width, left + (int)Math.Round(region.Width * sx));
            var bottom = Math.Min(resized.Y + resized.Height, top + (int)Math.Round(region.Height * sy));
            if (right - left >= MinSize && bottom - top >= MinSize)
                return new(AreaRelocateOutcome.Relocated, new PhysicalRegion(left, top, right - left, bottom - top));
        }

        return new(AreaRelocateOutcome.Unavailable, region);
    }

    private static long Square(int value) => (long)value * value;
}

using WindowThis.Core;
using WindowThis.Interop;

namespace WindowThis.Models;

/// <summary>
/// A rectangle of the virtual screen in physical pixels.
/// </summary>
public struct CaptureRegion(int x, int y, int width, int height)
{
    /// <summary>
    /// The smallest edge length a region may have and stay useful.
    /// </summary>
    public const int MinSize = 8;

    public int X { get; set; } = x;
    public int Y { get; set; } = y;
    public int Width { get; set; } = width;
    public int Height { get; set; } = height;

    /// <summary>
    /// Right and Bottom are exclusive: a region at X 10 with Width 5 covers columns 10 to 14 and
    /// has Right 15.
    /// </summary>
    public readonly int Right => X + Width;
    public readonly int Bottom => Y + Height;

    /// <summary>
    /// Clamps this region to the virtual screen, or returns <c>null</c> if what is left is
    /// narrower or shorter than <see cref="MinSize"/>.
    /// </summary>
    public readonly CaptureRegion? ClampToVirtualScreen()
    {
        // The virtual screen can start left of or above the primary monitor, so left and top may
        // be negative; right and bottom add the extents to that origin.
        var left = NativeMethods.GetSystemMetrics(NativeMethods.SM_XVIRTUALSCREEN);
        var top = NativeMethods.GetSystemMetrics(NativeMethods.SM_YVIRTUALSCREEN);
        var right = left + NativeMethods.GetSystemMetrics(NativeMethods.SM_CXVIRTUALSCREEN);
        var bottom = top + NativeMethods.GetSystemMetrics(NativeMethods.SM_CYVIRTUALSCREEN);

        var clampedLeft = Math.Max(X, left);
        var clampedTop = Math.Max(Y, top);
        var clampedRight = Math.Min(Right, right);
        var clampedBottom = Math.Min(Bottom, bottom);

        // A region fully off screen yields a negative width here, which also fails this test, so
        // no empty or inverted region is returned.
        if (clampedRight - clampedLeft < MinSize || clampedBottom - clampedTop < MinSize)
        {
            return null;
        }

        return new CaptureRegion(clampedLeft, clampedTop, clampedRight - clampedLeft, clampedBottom - clampedTop);
    }

    /// <summary>
    /// The smallest region that covers both this one and <paramref name="other"/>.
    /// </summary>
    public readonly CaptureRegion Union(CaptureRegion other)
    {
        var left = Math.Min(X, other.X);
        var top = Math.Min(Y, other.Y);
        var right = Math.Max(Right, other.Right);
        var bottom = Math.Max(Bottom, other.Bottom);
        // Regions that do not touch still produce one box spanning the gap between them.
        return new CaptureRegion(left, top, right - left, bottom - top);
    }

    public override readonly string ToString() => $"{Width} x {Height} at ({X}, {Y})";
}

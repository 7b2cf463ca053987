using WindowThis.Controls;

namespace WindowThis.Capture.Direct;

/// <summary>
/// Copies a rectangle of the screen as it is shown (GDI) into a BGRA buffer; used to paste open
/// menus and popups over window layers.
/// </summary>
public static class DesktopRectCopy
{
    /// <summary>
    /// Copies the screen rectangle (<paramref name="srcX"/>, <paramref name="srcY"/>,
    /// <paramref name="width"/>, <paramref name="height"/>) into <paramref name="dest"/>, a
    /// top-down BGRA image of <paramref name="destWidth"/> x <paramref name="destHeight"/>, at
    /// (<paramref name="destX"/>, <paramref name="destY"/>). Parts outside the destination are
    /// left out. Returns false when nothing could be copied.
    /// </summary>
    public static bool TryCopyToBgra(
        int srcX, int srcY, int width, int height,
        byte[] dest, int destWidth, int destHeight,
        int destX, int destY)
    {
        // Clip to the destination; the source start moves by the same amount as the clipped edge.
        int x0 = Math.Max(0, destX);
        int y0 = Math.Max(0, destY);
        int x1 = Math.Min(destWidth, destX + width);
        int y1 = Math.Min(destHeight, destY + height);
        int copyW = x1 - x0;
        int copyH = y1 - y0;
        if (copyW <= 0 || copyH <= 0 || dest.Length < destWidth * destHeight * 4) return false;

        try
        {
            using var surface = new ScreenSurface(copyW, copyH);
            if (!surface.CopyFromScreen(srcX + (x0 - destX), srcY + (y0 - destY))) return false;
            surface.CopyTo(dest, destWidth, x0, y0);
            return true;
        }
        catch (InvalidOperationException)
        {
            // The bitmap for the copy could not be created.
            return false;
        }
    }
}

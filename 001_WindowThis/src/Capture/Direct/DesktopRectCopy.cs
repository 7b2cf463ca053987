using System.Runtime.InteropServices;
using WindowThis.Interop;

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

        nint screenDc = NativeMethods.GetDC(0);
        if (screenDc == 0) return false;
        nint memDc = NativeMethods.CreateCompatibleDC(screenDc);
        var header = new NativeMethods.BITMAPINFOHEADER
        {
            biSize = Marshal.SizeOf<NativeMethods.BITMAPINFOHEADER>(),
            biWidth = copyW,
            // A negative height makes the DIB top-down, matching the buffer's row order.
            biHeight = -copyH,
            biPlanes = 1,
            biBitCount = 32,
            biCompression = NativeMethods.BI_RGB
        };
        nint dib = NativeMethods.CreateDIBSection(screenDc, ref header, NativeMethods.DIB_RGB_COLORS, out nint bits, 0, 0);
        try
        {
            if (memDc == 0 || dib == 0 || bits == 0) return false;
            nint old = NativeMethods.SelectObject(memDc, dib);
            bool copied = NativeMethods.BitBlt(memDc, 0, 0, copyW, copyH, screenDc,
                srcX + (x0 - destX), srcY + (y0 - destY), NativeMethods.SRCCOPY | NativeMethods.CAPTUREBLT);
            NativeMethods.GdiFlush();
            NativeMethods.SelectObject(memDc, old);
            if (!copied) return false;

            int rowBytes = copyW * 4;
            for (int row = 0; row < copyH; row++)
            {
                Marshal.Copy(bits + row * rowBytes, dest, ((y0 + row) * destWidth + x0) * 4, rowBytes);
            }
            return true;
        }
        finally
        {
            if (dib != 0) NativeMethods.DeleteObject(dib);
            if (memDc != 0) NativeMethods.DeleteDC(memDc);
            NativeMethods.ReleaseDC(0, screenDc);
        }
    }
}

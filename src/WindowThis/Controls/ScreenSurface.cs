using System.Runtime.InteropServices;
using WindowThis.Interop;

namespace WindowThis.Controls;

/// <summary>
/// A memory DC with a top-down 32-bit DIB section receiving copies of a screen rectangle of its
/// size (the Classic view's frames and the Direct view's popups).
/// </summary>
internal sealed class ScreenSurface : IDisposable
{
    private readonly int _width;
    private readonly int _height;
    private readonly nint _memDc;
    private readonly nint _dib;
    private readonly nint _bits;
    private readonly nint _oldBitmap;

    public ScreenSurface(int width, int height)
    {
        _width = width;
        _height = height;
        nint screenDc = NativeMethods.GetDC(0);
        try
        {
            _memDc = NativeMethods.CreateCompatibleDC(screenDc);
            var header = new NativeMethods.BITMAPINFOHEADER
            {
                biSize = Marshal.SizeOf<NativeMethods.BITMAPINFOHEADER>(),
                biWidth = width,
                // A negative height makes the DIB top-down, matching the pixel buffer.
                biHeight = -height,
                biPlanes = 1,
                biBitCount = 32,
                biCompression = NativeMethods.BI_RGB
            };
            _dib = NativeMethods.CreateDIBSection(screenDc, ref header, NativeMethods.DIB_RGB_COLORS,
                out _bits, 0, 0);
        }
        finally
        {
            NativeMethods.ReleaseDC(0, screenDc);
        }

        if (_memDc == 0 || _dib == 0 || _bits == 0)
        {
            Dispose();
            throw new InvalidOperationException($"Could not create a {width} x {height} capture bitmap.");
        }
        _oldBitmap = NativeMethods.SelectObject(_memDc, _dib);
    }

    public bool CopyFromScreen(int x, int y)
    {
        nint screenDc = NativeMethods.GetDC(0);
        if (screenDc == 0) return false;
        try
        {
            // CAPTUREBLT includes layered windows, such as menus and tooltips, in the copy.
            return NativeMethods.BitBlt(_memDc, 0, 0, _width, _height, screenDc, x, y,
                NativeMethods.SRCCOPY | NativeMethods.CAPTUREBLT);
        }
        finally
        {
            NativeMethods.ReleaseDC(0, screenDc);
        }
    }

    /// <summary>Draws the visible cursor at its screen position, relative to the origin.</summary>
    public void DrawCursor(int originX, int originY)
    {
        var info = new NativeMethods.CURSORINFO { cbSize = Marshal.SizeOf<NativeMethods.CURSORINFO>() };
        if (!NativeMethods.GetCursorInfo(ref info) || (info.flags & NativeMethods.CURSOR_SHOWING) == 0 ||
            info.hCursor == 0)
            return;
        if (!NativeMethods.GetIconInfo(info.hCursor, out var icon)) return;
        // GetIconInfo hands over copies of the cursor bitmaps; only the hotspot is needed.
        if (icon.hbmMask != 0) NativeMethods.DeleteObject(icon.hbmMask);
        if (icon.hbmColor != 0) NativeMethods.DeleteObject(icon.hbmColor);

        NativeMethods.DrawIconEx(_memDc,
            info.ptScreenPos.X - icon.xHotspot - originX,
            info.ptScreenPos.Y - icon.yHotspot - originY,
            info.hCursor, 0, 0, 0, 0, NativeMethods.DI_NORMAL);
    }

    /// <summary>
    /// Copies the pixels into <paramref name="dest"/>, a top-down BGRA image
    /// <paramref name="destWidth"/> pixels wide, with the top-left corner at
    /// (<paramref name="destX"/>, <paramref name="destY"/>).
    /// </summary>
    public void CopyTo(byte[] dest, int destWidth, int destX, int destY)
    {
        // Makes sure GDI has finished writing the DIB before its bits are read.
        NativeMethods.GdiFlush();
        int rowBytes = _width * 4;
        for (int row = 0; row < _height; row++)
            Marshal.Copy(_bits + row * rowBytes, dest, ((destY + row) * destWidth + destX) * 4, rowBytes);
    }

    public void Dispose()
    {
        if (_oldBitmap != 0) NativeMethods.SelectObject(_memDc, _oldBitmap);
        if (_dib != 0) NativeMethods.DeleteObject(_dib);
        if (_memDc != 0) NativeMethods.DeleteDC(_memDc);
    }
}

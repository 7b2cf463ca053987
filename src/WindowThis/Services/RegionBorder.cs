using System.Runtime.InteropServices;
using WindowThis.Interop;
using WindowThis.Models;

namespace WindowThis.Services;

/// <summary>
/// A thin accent frame on the desktop just outside a captured region: four click-through,
/// topmost strips that are kept out of screen captures and never lie inside the region.
/// </summary>
public sealed class RegionBorder : IDisposable
{
    private const string ClassName = "WindowThis.RegionBorder";
    private const uint AccentColor = 0x00FE620F; // #0F62FE as BGR

    /// <summary>
    /// Static so the delegate handed to RegisterClassExW stays reachable for the life of the
    /// process.
    /// </summary>
    private static NativeMethods.WndProc? s_proc;
    private static bool s_registered;

    private readonly int _thickness;
    private readonly nint[] _strips = new nint[4];

    public RegionBorder(CaptureRegion region, int thickness)
    {
        _thickness = thickness;
        EnsureClass();
        const int exStyle = NativeMethods.WS_EX_LAYERED | NativeMethods.WS_EX_TRANSPARENT |
                            NativeMethods.WS_EX_TOOLWINDOW | NativeMethods.WS_EX_TOPMOST |
                            NativeMethods.WS_EX_NOACTIVATE;
        for (int i = 0; i < _strips.Length; i++)
        {
            nint hwnd = NativeMethods.CreateWindowExW(exStyle, ClassName, "", NativeMethods.WS_POPUP,
                0, 0, 0, 0, 0, 0, NativeMethods.GetModuleHandleW(null), 0);
            // A layered window is only drawn once its attributes are set; full opacity here.
            NativeMethods.SetLayeredWindowAttributes(hwnd, 0, 255, NativeMethods.LWA_ALPHA);
            NativeMethods.ExcludeFromCapture(hwnd);
            _strips[i] = hwnd;
        }
        Update(region);
    }

    /// <summary>Moves the frame around <paramref name="region"/>.</summary>
    public void Update(CaptureRegion region)
    {
        int t = _thickness;
        // Top and bottom span the corners; left and right run along the region's height.
        (int X, int Y, int W, int H)[] rects =
        {
            (region.X - t, region.Y - t, region.Width + 2 * t, t),
            (region.X - t, region.Bottom, region.Width + 2 * t, t),
            (region.X - t, region.Y, t, region.Height),
            (region.Right, region.Y, t, region.Height),
        };
        for (int i = 0; i < _strips.Length; i++)
        {
            if (_strips[i] == 0) continue;
            var r = rects[i];
            NativeMethods.SetWindowPos(_strips[i], NativeMethods.HWND_TOPMOST, r.X, r.Y, r.W, r.H,
                NativeMethods.SWP_NOACTIVATE | NativeMethods.SWP_SHOWWINDOW);
        }
    }

    public void Dispose()
    {
        for (int i = 0; i < _strips.Length; i++)
        {
            if (_strips[i] != 0) NativeMethods.DestroyWindow(_strips[i]);
            _strips[i] = 0;
        }
    }

    private static void EnsureClass()
    {
        if (s_registered) return;
        s_proc = NativeMethods.DefWindowProcW;
        var wc = new NativeMethods.WNDCLASSEX
        {
            cbSize = Marshal.SizeOf<NativeMethods.WNDCLASSEX>(),
            lpfnWndProc = s_proc,
            hInstance = NativeMethods.GetModuleHandleW(null),
            // The class brush paints the whole strip in the accent colour on erase.
            hbrBackground = NativeMethods.CreateSolidBrush(AccentColor),
            lpszClassName = ClassName
        };
        NativeMethods.RegisterClassExW(ref wc);
        s_registered = true;
    }
}

using System.Runtime.InteropServices;

namespace WindowThis.Interop;

public static partial class NativeMethods
{
    // d3d11: wraps a DXGI device into the WinRT IDirect3DDevice that Windows.Graphics.Capture takes.
    [DllImport("d3d11.dll")]
    public static extern int CreateDirect3D11DeviceFromDXGIDevice(nint dxgiDevice, out nint graphicsDevice);
}

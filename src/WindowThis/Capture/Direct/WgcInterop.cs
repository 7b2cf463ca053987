using System.Runtime.InteropServices;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX.Direct3D11;
using WinRT;
using WindowThis.Interop;

namespace WindowThis.Capture.Direct;

/// <summary>
/// The COM interop between Windows.Graphics.Capture and Direct3D 11 that the projection does not
/// offer: a WinRT device from a D3D11 device, capture items for a window or monitor, the D3D11
/// texture behind a frame's surface, and the capture border switch. The interfaces are called
/// through their vtables, so every pointer is released as soon as it is used.
/// </summary>
internal static unsafe class WgcInterop
{
    private static readonly Guid GraphicsCaptureItemInteropIid = new("3628E81B-3CAC-4C60-B7F4-23CE0E0C3356");
    private static readonly Guid GraphicsCaptureItemIid = new("79C3F95B-31F7-4EC2-A464-632EF5D30760");
    private static readonly Guid Direct3DDxgiInterfaceAccessIid = new("A9B3D012-3DF2-4EE3-B8D1-8695F457D3C1");
    private static readonly Guid Texture2DIid = new("6F15AAF2-D208-4E89-9AB4-489535D34F9C");
    private static readonly Guid GraphicsCaptureSession3Iid = new("F2CDD966-22AE-5EA1-9596-3A289344C3BE");

    public static IDirect3DDevice CreateDirect3DDevice(ID3D11Device device)
    {
        using var dxgiDevice = device.QueryInterface<IDXGIDevice>();
        Marshal.ThrowExceptionForHR(
            NativeMethods.CreateDirect3D11DeviceFromDXGIDevice(dxgiDevice.NativePointer, out nint inspectable));
        try
        {
            return MarshalInterface<IDirect3DDevice>.FromAbi(inspectable);
        }
        finally
        {
            Marshal.Release(inspectable);
        }
    }

    public static GraphicsCaptureItem CreateItemForWindow(nint hwnd) => CreateItem(hwnd, forMonitor: false);

    public static GraphicsCaptureItem CreateItemForMonitor(nint hmonitor) => CreateItem(hmonitor, forMonitor: true);

    private static GraphicsCaptureItem CreateItem(nint handle, bool forMonitor)
    {
        IObjectReference factory = ActivationFactory.Get("Windows.Graphics.Capture.GraphicsCaptureItem");
        Marshal.ThrowExceptionForHR(factory.TryAs(GraphicsCaptureItemInteropIid, out nint interop));
        try
        {
            // IGraphicsCaptureItemInterop: IUnknown's three slots, then CreateForWindow, CreateForMonitor.
            var create = (delegate* unmanaged[Stdcall]<nint, nint, Guid*, nint*, int>)
                (*(nint**)interop)[forMonitor ? 4 : 3];
            Guid iid = GraphicsCaptureItemIid;
            nint itemPtr;
            Marshal.ThrowExceptionForHR(create(interop, handle, &iid, &itemPtr));
            try
            {
                return GraphicsCaptureItem.FromAbi(itemPtr);
            }
            finally
            {
                Marshal.Release(itemPtr);
            }
        }
        finally
        {
            Marshal.Release(interop);
        }
    }

    /// <summary>
    /// The D3D11 texture behind a capture frame's surface; the caller disposes it.
    /// </summary>
    public static ID3D11Texture2D GetTexture(IDirect3DSurface surface)
    {
        nint access = QueryInterface(surface, Direct3DDxgiInterfaceAccessIid);
        try
        {
            // IDirect3DDxgiInterfaceAccess: IUnknown's three slots, then GetInterface.
            var getInterface = (delegate* unmanaged[Stdcall]<nint, Guid*, nint*, int>)(*(nint**)access)[3];
            Guid iid = Texture2DIid;
            nint texture;
            Marshal.ThrowExceptionForHR(getInterface(access, &iid, &texture));
            // The wrapper takes over the reference GetInterface returned.
            return new ID3D11Texture2D(texture);
        }
        finally
        {
            Marshal.Release(access);
        }
    }

    /// <summary>
    /// Turns off the yellow capture border on systems that have IsBorderRequired (newer than the
    /// SDK this app builds against). Where the system refuses, the border stays and capture goes on.
    /// </summary>
    public static void TryDisableBorder(GraphicsCaptureSession session)
    {
        nint session3;
        try
        {
            session3 = QueryInterface(session, GraphicsCaptureSession3Iid);
        }
        catch (InvalidCastException)
        {
            return;
        }

        try
        {
            // IGraphicsCaptureSession3: IInspectable's six slots, get_IsBorderRequired, put_IsBorderRequired.
            var putIsBorderRequired = (delegate* unmanaged[Stdcall]<nint, byte, int>)(*(nint**)session3)[7];
            putIsBorderRequired(session3, 0);
        }
        finally
        {
            Marshal.Release(session3);
        }
    }

    /// <summary>
    /// The given interface of a WinRT object as an owned pointer; throws InvalidCastException when
    /// the object lacks it.
    /// </summary>
    private static nint QueryInterface(object winrtObject, Guid iid)
    {
        nint unknown = MarshalInspectable<object>.FromManaged(winrtObject);
        try
        {
            int hr = Marshal.QueryInterface(unknown, in iid, out nint result);
            if (hr < 0)
                throw new InvalidCastException($"The object does not implement {iid}.", hr);
            return result;
        }
        finally
        {
            Marshal.Release(unknown);
        }
    }
}

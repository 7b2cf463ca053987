using System.Windows.Controls;
using WindowThis.Interop;

namespace WindowThis.Controls;

/// <summary>
/// A live picture of a screen region shown through an <see cref="Image"/>; implemented by the
/// Classic (GDI) and Direct (Windows.Graphics.Capture) views.
/// </summary>
public interface ILiveCaptureView : IDisposable
{
    /// <summary>The element that shows the frames.</summary>
    Image AsImage { get; }

    int Fps { get; set; }

    bool IncludeCursor { get; set; }

    /// <summary>While true, no new frames are captured.</summary>
    bool Paused { get; set; }

    /// <summary>While true, the last frame stays on screen until <see cref="ReleaseLayoutHold"/>.</summary>
    bool HoldFrameDuringLayout { get; set; }

    void ReleaseLayoutHold();

    /// <summary>Moves the captured rectangle to a new top-left corner, keeping its size.</summary>
    void MoveTo(int x, int y);

    /// <summary>
    /// Region-relative rectangles that stay visible; everything else is black. Null turns masking
    /// off; an empty array blacks out the whole frame.
    /// </summary>
    void SetMasks(NativeMethods.RECT[]? masks);

    /// <summary>The masks of the tracked windows alone, without their attached popups.</summary>
    void SetTrackedBaseMasks(NativeMethods.RECT[]? masks);

    /// <summary>
    /// The combined windows, back to front, and the popups shown on top of them.
    /// </summary>
    void SetCompositeWindows(IReadOnlyList<nint>? hwnds, IReadOnlyList<nint>? screenOverlayHwnds = null);

    void Start();
}

using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WindowThis.Interop;
using WindowThis.Models;
using WindowThis.Services;

namespace WindowThis.Controls;

/// <summary>
/// Classic capture: copies what the screen shows inside the region with GDI, so viewers see
/// exactly what is on the monitor there. Masks black out everything outside the combined windows.
/// Capture runs on a background thread; frames are uploaded to a <see cref="WriteableBitmap"/> on
/// the UI thread.
/// </summary>
public sealed class ClassicLiveCaptureView : Image, ILiveCaptureView
{
    /// <summary>
    /// Guards the region, mask and popup fields set on the UI thread, and _pixels between the
    /// capture thread and UploadFrame.
    /// </summary>
    private readonly object _lock = new();
    private CaptureRegion _region;
    private WriteableBitmap _displayBitmap;
    private WriteableBitmap _uploadBitmap;
    private readonly byte[] _pixels;
    private NativeMethods.RECT[]? _masks;
    private NativeMethods.RECT[]? _baseMasks;
    private IReadOnlyList<nint> _overlayPopups = Array.Empty<nint>();

    private Thread? _thread;
    private volatile bool _running;
    private volatile bool _disposed;
    /// <summary>
    /// 0 or 1, swapped with Interlocked so at most one UploadFrame is queued on the dispatcher at a
    /// time.
    /// </summary>
    private int _uiPending;
    private readonly FrameRateLog _frameRateLog = new("Classic");

    public Image AsImage => this;

    public bool IncludeCursor { get; set; }

    public int Fps { get; set; } = 30;

    public bool Paused { get; set; }

    /// <summary>While true, no new copies are made, so the last frame stays on screen.</summary>
    public bool HoldFrameDuringLayout { get; set; }

    public ClassicLiveCaptureView(CaptureRegion region)
    {
        _region = region;
        // Two bitmaps are swapped on each upload, so the bitmap just written is never the one
        // being rendered.
        _displayBitmap = CreateBitmap(region);
        _uploadBitmap = CreateBitmap(region);
        _pixels = new byte[region.Width * region.Height * 4];
        Source = _displayBitmap;
        Stretch = Stretch.Uniform;
        StretchDirection = StretchDirection.Both;
        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
    }

    private static WriteableBitmap CreateBitmap(CaptureRegion region) =>
        new(region.Width, region.Height, 96, 96, PixelFormats.Bgr32, null);

    public void ReleaseLayoutHold() => HoldFrameDuringLayout = false;

    public void MoveTo(int x, int y)
    {
        lock (_lock) _region = new CaptureRegion(x, y, _region.Width, _region.Height);
    }

    public void SetMasks(NativeMethods.RECT[]? masks)
    {
        lock (_lock) _masks = masks;
    }

    /// <summary>
    /// The tracked windows' own masks, used instead of the full masks while none of the attached
    /// popups is shown, so a closed menu's area goes black before the next layout arrives.
    /// </summary>
    public void SetTrackedBaseMasks(NativeMethods.RECT[]? masks)
    {
        lock (_lock) _baseMasks = masks;
    }

    /// <summary>
    /// Only the popups are kept: they decide which masks apply. The combined windows themselves
    /// need nothing here, since Classic copies what the screen shows.
    /// </summary>
    public void SetCompositeWindows(IReadOnlyList<nint>? hwnds, IReadOnlyList<nint>? screenOverlayHwnds = null)
    {
        lock (_lock) _overlayPopups = screenOverlayHwnds ?? Array.Empty<nint>();
    }

    public void Start()
    {
        if (_disposed || _running) return;
        _running = true;
        _thread = new Thread(CaptureLoop)
        {
            IsBackground = true,
            Name = "WindowThis classic capture"
        };
        _thread.Start();
    }

    private void CaptureLoop()
    {
        // GDI objects are created and freed on this thread, so they are never freed while in use.
        ScreenSurface? surface = null;
        var sw = Stopwatch.StartNew();
        try
        {
            while (_running)
            {
                double frameStart = sw.Elapsed.TotalMilliseconds;
                // Fps of 0 or less is treated as 1.
                double targetMs = 1000.0 / Math.Max(1, Fps);

                if (!Paused && !HoldFrameDuringLayout)
                {
                    try
                    {
                        // The size never changes; MoveTo only moves the region.
                        surface ??= new ScreenSurface(_region.Width, _region.Height);
                        if (CaptureFrame(surface) && Interlocked.Exchange(ref _uiPending, 1) == 0)
                            Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Render,
                                new Action(UploadFrame));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Write("Classic capture failed", ex, includeStack: true);
                        // Backs off so a fault that repeats every frame does not spin the loop or
                        // flood the log.
                        Thread.Sleep(500);
                    }
                }

                double sleepMs = targetMs - (sw.Elapsed.TotalMilliseconds - frameStart);
                // Sleeps 1 ms less than the remaining budget to allow for timer overshoot.
                if (sleepMs > 2.0)
                    Thread.Sleep((int)(sleepMs - 1));
            }
        }
        finally
        {
            surface?.Dispose();
        }
    }

    /// <summary>
    /// Copies the screen inside the region, draws the cursor and applies the masks. False when
    /// the screen could not be read (e.g. the secure desktop), so the last frame stays.
    /// </summary>
    private bool CaptureFrame(ScreenSurface surface)
    {
        CaptureRegion region;
        NativeMethods.RECT[]? masks;
        NativeMethods.RECT[]? baseMasks;
        IReadOnlyList<nint> popups;
        lock (_lock)
        {
            region = _region;
            masks = _masks;
            baseMasks = _baseMasks;
            popups = _overlayPopups;
        }

        if (!surface.CopyFromScreen(region.X, region.Y)) return false;
        if (IncludeCursor) surface.DrawCursor(region.X, region.Y);

        if (masks is not null && baseMasks is not null && !popups.Any(WindowEnumerator.IsShown))
            masks = baseMasks;

        lock (_lock)
        {
            surface.CopyTo(_pixels, region.Width, 0, 0);
            if (masks is not null)
                BlackOutsideMasks(_pixels, region.Width, region.Height, masks);
        }
        return true;
    }

    /// <summary>
    /// Clears every pixel outside the union of the masks; an empty mask list clears the frame.
    /// </summary>
    private static void BlackOutsideMasks(byte[] pixels, int width, int height, NativeMethods.RECT[] masks)
    {
        var spans = new List<(int Left, int Right)>();
        for (int y = 0; y < height; y++)
        {
            spans.Clear();
            foreach (var m in masks)
            {
                if (y >= m.Top && y < m.Bottom)
                    spans.Add((Math.Clamp(m.Left, 0, width), Math.Clamp(m.Right, 0, width)));
            }
            spans.Sort();

            // Walks the row left to right, clearing the gaps before, between and after the spans.
            int row = y * width * 4;
            int x = 0;
            foreach (var (left, right) in spans)
            {
                if (left > x) Array.Clear(pixels, row + x * 4, (left - x) * 4);
                x = Math.Max(x, right);
            }
            if (x < width) Array.Clear(pixels, row + x * 4, (width - x) * 4);
        }
    }

    private void UploadFrame()
    {
        if (_disposed)
        {
            Interlocked.Exchange(ref _uiPending, 0);
            return;
        }

        lock (_lock)
        {
            _uploadBitmap.WritePixels(
                new Int32Rect(0, 0, _uploadBitmap.PixelWidth, _uploadBitmap.PixelHeight),
                _pixels,
                _uploadBitmap.PixelWidth * 4,
                0);
        }

        (_displayBitmap, _uploadBitmap) = (_uploadBitmap, _displayBitmap);
        Source = _displayBitmap;
        _frameRateLog.FrameShown();
        // Cleared last, so a frame produced during this upload queues another one.
        Interlocked.Exchange(ref _uiPending, 0);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _running = false;
        // The capture thread frees its GDI objects when its loop ends.
        _thread?.Join(2000);
    }
}

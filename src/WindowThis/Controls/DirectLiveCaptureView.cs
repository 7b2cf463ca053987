/*
 * Shows a live, cropped screen capture inside a WPF Image. A background thread fills a shared BGRA
 * buffer in one of two ways. It either composites one WGC pipeline per window, with open popups
 * copied from the desktop on top, or it reads a single monitor-region pipeline. The UI thread then
 * writes that buffer into one of two WriteableBitmaps and swaps them into Source. Start,
 * SetCompositeWindows and SetCaptureRegion create pipelines and Dispose tears them down; _lock
 * guards the buffer, the pipe list and the per-window cache of the last non-black frames. A
 * stable-frame flag decides whether a failed or mostly black capture keeps the previous picture
 * instead of blanking it. The hold and publish-black flags let UI-thread calls request behaviour
 * that CaptureFrame carries out on the capture thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WindowThis.Capture.Direct;
using WindowThis.Interop;
using WindowThis.Models;
using WindowThis.Services;

namespace WindowThis.Controls;

/// <summary>
/// Cropped WGC preview: composite per-window layers, or one monitor region.
/// Host Image must have explicit Width/Height so the layout reserves the output size.
/// Capture runs on a background thread; frames are uploaded to a <see cref="WriteableBitmap"/> on the UI thread.
/// </summary>
public sealed class DirectLiveCaptureView : Image, ILiveCaptureView
{
    /// <summary>
    /// Held by the capture thread for each frame and by the UI-thread changes to _composite, the
    /// region, buffers, pipes and cached layers, and serializes UploadFrame's read of _pixels.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Windows to composite. SetCompositeWindows replaces the whole list, and an empty list selects
    /// monitor-region mode instead of per-window capture.
    /// </summary>
    private IReadOnlyList<nint> _composite = Array.Empty<nint>();
    /// <summary>
    /// Screen rectangle on display. Its X and Y are subtracted from window bounds to place layers,
    /// and Width*Height*4 sizes _pixels and both bitmaps.
    /// </summary>
    private CaptureRegion _region;
    /// <summary>
    /// Double buffer: uploads write into _uploadBitmap and then swap the pair, so Source is never
    /// the bitmap being written.
    /// </summary>
    private WriteableBitmap? _displayBitmap;
    private WriteableBitmap? _uploadBitmap;
    /// <summary>
    /// Output frame in Bgr32 layout, 4 bytes per pixel with row stride Width*4. Each captured frame
    /// rebuilds it and UploadFrame reads it.
    /// </summary>
    private byte[] _pixels = null!;
    /// <summary>
    /// Scratch buffer that every window pipe reads into before blitting. It is shared across
    /// windows and only grows.
    /// </summary>
    private byte[]? _windowReadBuf;
    /// <summary>
    /// True once a frame with content has been produced. While it is true, failed captures keep the
    /// last shown frame instead of publishing a new one.
    /// </summary>
    private bool _hasStableFrame;
    /// <summary>
    /// Set by ReleaseLayoutHold and cleared by the first composite in which every counted window
    /// was drawn.
    /// </summary>
    private bool _awaitingPostHoldComposite;

    /// <summary>
    /// One WGC pipeline per composited window, with the window size it was created at. That size is
    /// the source width and height for blits and cache lookups.
    /// </summary>
    private readonly List<(nint Hwnd, int W, int H, WgcOutputPipeline Pipe)> _windowPipes = [];
    /// <summary>
    /// Last non-black frame per window, keyed by handle value. It is reused when the live read
    /// fails or is mostly black, and only while its size matches the pipe's.
    /// </summary>
    private readonly Dictionary<long, (int W, int H, byte[] Buf)> _lastGoodWgcByHwnd = new();
    private WgcOutputPipeline? _regionPipeline;

    private Thread? _thread;
    /// <summary>
    /// Volatile because the capture loop reads it while Start and Dispose write it from another
    /// thread.
    /// </summary>
    private volatile bool _running;
    private volatile bool _disposed;
    /// <summary>
    /// Request that the next capture clear the frame to black. CaptureFrame consumes it on the
    /// capture thread.
    /// </summary>
    private bool _publishBlackOnce;
    /// <summary>
    /// Set to 1 while an UploadFrame is queued. Interlocked.Exchange keeps at most one queued, so a
    /// slow UI thread skips frames instead of piling up callbacks.
    /// </summary>
    private int _uiPending;
    private readonly FrameRateLog _frameRateLog = new("Direct");

    public Image AsImage => this;

    private bool _includeCursor;

    /// <summary>Passed to every capture session, running ones included.</summary>
    public bool IncludeCursor
    {
        get => _includeCursor;
        set
        {
            // New pipelines copy this value when they are created.
            _includeCursor = value;
            foreach (var (_, _, _, pipe) in _windowPipes)
                pipe.IncludeCursor = value;
            if (_regionPipeline != null)
                _regionPipeline.IncludeCursor = value;
        }
    }

    /// <summary>
    /// Target rate for CaptureLoop. Values below 1 are treated as 1.
    /// </summary>
    public int Fps { get; set; } = 30;

    /// <summary>
    /// While true, the capture loop idles in 50 ms sleeps and publishes nothing, so the last frame
    /// stays on screen.
    /// </summary>
    public bool Paused { get; set; }

    /// <summary>
    /// While true, the last committed frame stays fixed — no recomposition or black exposure
    /// while the window is being moved/resized. Clear when layout has settled.
    /// </summary>
    public bool HoldFrameDuringLayout { get; set; }

    /// <summary>
    /// Ends the hold and restarts every session without publishing black.
    /// _awaitingPostHoldComposite then withholds partial composites until one full composite
    /// succeeds.
    /// </summary>
    public void ReleaseLayoutHold()
    {
        HoldFrameDuringLayout = false;
        _awaitingPostHoldComposite = true;
        InvalidateAllPipeSessions(publishBlack: false);
    }

    /// <summary>
    /// Allocates both bitmaps and both buffers at the region size; 800x600 gives 1,920,000 bytes
    /// each. Uniform stretch keeps the aspect ratio when the host size differs.
    /// </summary>
    public DirectLiveCaptureView(CaptureRegion region)
    {
        _region = region;
        int byteLen = region.Width * region.Height * 4;
        _displayBitmap = CreateBitmap(region);
        _uploadBitmap = CreateBitmap(region);
        _pixels = new byte[byteLen];
        _windowReadBuf = new byte[byteLen];
        Source = _displayBitmap;
        Stretch = Stretch.Uniform;
        StretchDirection = StretchDirection.Both;
        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
    }

    /// <summary>
    /// 96 DPI maps one bitmap pixel to one device-independent unit. Bgr32 ignores the fourth byte,
    /// so blits copy only B, G and R.
    /// </summary>
    private static WriteableBitmap CreateBitmap(CaptureRegion region) =>
        new(region.Width, region.Height, 96, 96, PixelFormats.Bgr32, null);

    /// <summary>
    /// Keeps the size, so SetCaptureRegion takes its move-only path.
    /// </summary>
    public void MoveTo(int x, int y) =>
        SetCaptureRegion(new CaptureRegion(x, y, _region.Width, _region.Height));

    public void SetCaptureRegion(CaptureRegion region)
    {
        // An identical region is a no-op.
        if (region.Width == _region.Width && region.Height == _region.Height
            && region.X == _region.X && region.Y == _region.Y) return;

        lock (_lock)
        {
            // Drag / layout hold: only displace the bitmap — do not allocate pipes or drop WGC sessions.
            // Region mode retargets its pipeline, which captures the screen area itself.
            if (region.Width == _region.Width && region.Height == _region.Height)
            {
                // Same size means only the origin changes. Buffers and window pipes stay valid,
                // and window layers are placed against the new X and Y on the next frame.
                _region = region;
                if (_composite.Count == 0)
                    _regionPipeline?.BeginMonitorRegion(region);
                return;
            }

            // Size changed: pixels where the old and new rectangles overlap on screen are carried
            // over, so the preview does not go blank while resizing.
            CaptureRegion previous = _region;
            _region = region;

            int byteLen = region.Width * region.Height * 4;
            byte[] newPixels = new byte[byteLen];
            CopyRegionPixels(_pixels, previous, newPixels, region);

            // Do NOT recreate pipelines per mouse move — that reallocates GPU frame pools and
            // steals capture budget, which makes drag-preview feel massively laggy.
            _displayBitmap = CreateBitmap(region);
            _uploadBitmap = CreateBitmap(region);
            _pixels = newPixels;
            // Only grows, because window pipes may need more bytes than the region does.
            if (_windowReadBuf!.Length < byteLen)
                Array.Resize(ref _windowReadBuf, byteLen);
            // Shows the carried-over pixels at once, before the capture thread produces a frame at
            // the new size.
            PushPixelsToDisplay();
            // Visible carried-over content counts as stable, so a failed next capture keeps it
            // instead of blanking.
            if (FrameHasVisibleContent(_pixels, region.Width, region.Height))
                _hasStableFrame = true;
            // Region mode needs a pipeline at the new size. Window pipes are sized by their
            // windows, not by the region.
            if (_composite.Count == 0)
                RebuildRegionPipeline();
        }
    }

    /// <summary>
    /// Same write-then-swap as UploadFrame, but run synchronously on the caller's thread.
    /// SetCaptureRegion calls it while holding _lock.
    /// </summary>
    private void PushPixelsToDisplay()
    {
        _uploadBitmap!.WritePixels(
            new Int32Rect(0, 0, _region.Width, _region.Height),
            _pixels,
            _region.Width * 4,
            0);
        (_displayBitmap, _uploadBitmap) = (_uploadBitmap, _displayBitmap);
        Source = _displayBitmap;
    }

    /// <summary>
    /// Move a cropped frame when the virtual desk origin moves (new top-left monitor)
    /// without treating it as a new capture session.
    /// </summary>
    private static void CopyRegionPixels(
        byte[] src, CaptureRegion srcRegion,
        byte[] dest, CaptureRegion destRegion)
    {
        // Intersects the two rectangles. Example: old X,Y 0,0 with Right,Bottom 100,100 and new
        // X,Y 50,20 with Right,Bottom 150,120 overlap in 50x80 pixels, copied from old offset
        // (50,20) to new (0,0).
        int left = Math.Max(srcRegion.X, destRegion.X);
        int top = Math.Max(srcRegion.Y, destRegion.Y);
        int right = Math.Min(srcRegion.Right, destRegion.Right);
        int bottom = Math.Min(srcRegion.Bottom, destRegion.Bottom);
        int overlapW = right - left;
        int overlapH = bottom - top;
        // Disjoint regions copy nothing, leaving dest all zero, which is black.
        if (overlapW <= 0 || overlapH <= 0) return;

        int srcX = left - srcRegion.X;
        int srcY = top - srcRegion.Y;
        int destX = left - destRegion.X;
        int destY = top - destRegion.Y;
        int srcStride = srcRegion.Width * 4;
        int destStride = destRegion.Width * 4;
        // Copies row by row because the two buffers have different strides when their widths
        // differ.
        for (int row = 0; row < overlapH; row++)
        {
            int srcOffset = (srcY + row) * srcStride + srcX * 4;
            int destOffset = (destY + row) * destStride + destX * 4;
            Buffer.BlockCopy(src, srcOffset, dest, destOffset, overlapW * 4);
        }
    }

    public void SetMasks(NativeMethods.RECT[] masks)
    {
    }

    public void SetTrackedBaseMasks(NativeMethods.RECT[] masks)
    {
    }

    /// <summary>
    /// A null list means region mode. Comparison ignores order: a new set rebuilds every pipe and
    /// clears the cache, while the same set only recreates pipes whose window size changed.
    /// </summary>
    public void SetCompositeWindows(
        IReadOnlyList<nint> hwnds,
        IReadOnlyList<nint>? screenOverlayHwnds = null)
    {
        var next = hwnds ?? Array.Empty<nint>();
        bool topologyChanged;
        lock (_lock)
        {
            topologyChanged = !SameHwndLists(_composite, next);
            _composite = next;

            if (topologyChanged)
                RebuildPipelines();
            else
                SyncWindowPipeSizes();
        }

        // Runs after the lock is released. Publishing black replaces the old layout's picture with
        // black rather than a mix.
        if (topologyChanged)
            InvalidateAllPipeSessions(publishBlack: true);
    }

    /// <summary>
    /// Black is requested only when a stable frame exists, and CaptureFrame consumes the request.
    /// </summary>
    private void InvalidateAllPipeSessions(bool publishBlack)
    {
        foreach (var (_, _, _, pipe) in _windowPipes)
            pipe.InvalidateSession();
        _regionPipeline?.InvalidateSession();
        if (publishBlack && _hasStableFrame)
            _publishBlackOnce = true;
    }

    /// <summary>
    /// [A,B] and [B,A] compare equal, so a change of z-order alone does not rebuild. Duplicates
    /// count, so [A,A] and [A,B] differ.
    /// </summary>
    private static bool SameHwndLists(IReadOnlyList<nint> a, IReadOnlyList<nint> b)
    {
        if (a.Count != b.Count) return false;
        return a.OrderBy(h => h.ToInt64()).SequenceEqual(b.OrderBy(h => h.ToInt64()));
    }

    /// <summary>
    /// A no-op after Dispose or while already running. Pipelines exist before the thread starts, so
    /// the first iteration has something to read.
    /// </summary>
    public void Start()
    {
        if (_disposed || _running) return;
        EnsureCapturePipelines();
        _running = true;
        _thread = new Thread(CaptureLoop)
        {
            IsBackground = true,
            Name = "WindowThis direct capture"
        };
        _thread.Start();
    }

    /// <summary>
    /// Creates pipelines only when they are missing for the current mode, so Start does not
    /// recreate those made by SetCompositeWindows.
    /// </summary>
    private void EnsureCapturePipelines()
    {
        if (_composite.Count > 0)
        {
            if (_windowPipes.Count == 0)
                RebuildPipelines();
        }
        else if (_regionPipeline == null)
            RebuildRegionPipeline();
    }

    /// <summary>
    /// Drops all pipes, the cache and stable state, and clears the frame. It then creates a
    /// pipeline only for each window that is shown, has bounds and is at least 8x8; other windows
    /// get no pipe and are never drawn or counted.
    /// </summary>
    private void RebuildPipelines()
    {
        _hasStableFrame = false;
        _lastGoodWgcByHwnd.Clear();
        ClearFrameBlack();
        DisposePipelines();

        IReadOnlyList<nint> composite;
        lock (_lock) composite = _composite;

        // Only explicit per-window capture; never silent fullscreen fallback.
        if (composite.Count > 0)
        {
            foreach (var hwnd in composite)
            {
                if (!WindowEnumerator.IsShown(hwnd)) continue;
                if (!WindowEnumerator.TryGetBounds(hwnd, out var rect)) continue;
                // The window's size at this moment fixes the pipe's output size.
                // SyncWindowPipeSizes replaces the pipe when the window is resized.
                int w = rect.Right - rect.Left;
                int h = rect.Bottom - rect.Top;
                if (w < 8 || h < 8) continue;

                var pipe = new WgcOutputPipeline(w, h) { IncludeCursor = IncludeCursor };
                pipe.BeginWindow(hwnd);
                _windowPipes.Add((hwnd, w, h, pipe));
            }
        }
        else
            RebuildRegionPipeline();
    }

    private void RebuildRegionPipeline()
    {
        // Disposes any previous pipeline first, so only one region session runs.
        _regionPipeline?.Dispose();
        _regionPipeline = new WgcOutputPipeline(_region.Width, _region.Height) { IncludeCursor = IncludeCursor };
        _regionPipeline.BeginMonitorRegion(_region);
    }

    private void CaptureLoop()
    {
        var sw = Stopwatch.StartNew();
        while (_running)
        {
            if (Paused)
            {
                Thread.Sleep(50);
                continue;
            }

            double frameStart = sw.Elapsed.TotalMilliseconds;
            // At 30 fps the target is 33.3 ms. A frame that took 10 ms sleeps (int)(23.3 - 1) = 22
            // ms, while 2 ms or less left means no sleep, so slow frames run back to back.
            double targetMs = 1000.0 / Math.Max(1, Fps);

            try
            {
                bool captured;
                // The whole frame is built under _lock, so UI-thread changes to the region,
                // buffers and pipes cannot interleave with compositing.
                lock (_lock) captured = CaptureFrame();
                if (captured)
                {
                    // Queues an upload only when none is pending.
                    if (Interlocked.Exchange(ref _uiPending, 1) == 0)
                        Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Render,
                            new Action(UploadFrame));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the loop backs off for 500 ms instead of ending the
                // thread.
                ErrorLog.Write("Direct capture failed", ex, includeStack: true);
                Thread.Sleep(500);
            }

            double elapsed = sw.Elapsed.TotalMilliseconds - frameStart;
            double sleepMs = targetMs - elapsed;
            if (sleepMs > 2.0)
                Thread.Sleep((int)(sleepMs - 1));
        }
    }

    /// <summary>
    /// Returns true when _pixels should be uploaded. False leaves the displayed bitmap unchanged.
    /// </summary>
    private bool CaptureFrame()
    {
        // During a hold with a stable frame, reports success without touching _pixels, so the same
        // picture is uploaded again.
        if (HoldFrameDuringLayout && _hasStableFrame)
            return true;

        // Publish the hold-black only here, on the capture thread — BGRA buffers must not be
        // mutated off-thread (causes access violation when WGC / uploads read the same memory).
        if (_publishBlackOnce)
        {
            _publishBlackOnce = false;
            ClearFrameBlack();
            return true;
        }

        IReadOnlyList<nint> composite;
        // A snapshot copy of _composite, which the UI thread replaces between frames.
        lock (_lock) composite = _composite.ToArray();

        if (composite.Count > 0)
        {
            bool ok;
            // No pipes, because every window was hidden or under 8 px at rebuild, means nothing
            // can be drawn, so the frame fails.
            if (_windowPipes.Count > 0)
            {
                // With popups open, window layers come only from the cache and popups are copied
                // from the desktop. Otherwise a fresh WGC composite is built.
                var livePopups = WindowEnumerator.FindLiveCapturePopups(composite);
                if (livePopups.Count > 0)
                    ok = CapturePopupCompositeFrame(composite, livePopups);
                else
                {
                    // Clearing first leaves areas that no window covers black.
                    ClearFrameBlack();
                    CompositeWindowsWgc(composite, out int drawnWgc);
                    int visibleTargets = CountVisibleCompositeTargets(composite);
                    // Every counted window must draw, live or from the cache. For example, 2 drawn
                    // of 3 visible fails, and a stable frame stays on screen.
                    ok = visibleTargets == 0 || drawnWgc >= visibleTargets;
                }
            }
            else
                ok = false;

            if (_awaitingPostHoldComposite)
            {
                // The first full success ends the post-hold wait.
                if (ok)
                    _awaitingPostHoldComposite = false;
                else if (_hasStableFrame)
                    return false;
            }

            if (!ok)
                return false;

            _hasStableFrame = true;
            return true;
        }
        else if (_regionPipeline?.TryReadPixels(_pixels) == true)
            return MarkStable(true);

        // A failed region read still reports true once a stable frame exists, so whatever _pixels
        // holds is uploaded again.
        return _hasStableFrame;
    }

    private bool MarkStable(bool ok)
    {
        // Returns true if this read succeeded or an earlier frame was stable.
        if (ok) _hasStableFrame = true;
        return ok || _hasStableFrame;
    }

    private void ClearFrameBlack() => Array.Clear(_pixels, 0, _pixels.Length);

    /// <summary>
    /// Popup/menu frames: always keep the last known parent (even before WGC agrees).
    /// Popups only need BitBlt when closing — never clear them with stale black WGC output.
    /// </summary>
    private bool CapturePopupCompositeFrame(
        IReadOnlyList<nint> composite,
        IReadOnlyList<nint> livePopups)
    {
        // Before any stable frame exists the frame starts black. Afterwards parents are drawn over
        // the previous frame, so uncached areas keep their old pixels.
        if (!_hasStableFrame)
            ClearFrameBlack();

        // Parents are drawn first so the desktop-copied popups land on top.
        CompositeWindowsLastGoodOnly(composite, out int drawnParents);
        CompositePopupsFromDesktop(livePopups, out int drawnPopups);

        // All parents have a last-good layer — good enough; never wait on WGC black.
        int visibleParents = CountVisibleCompositeTargets(composite);
        if (visibleParents == 0 || drawnParents >= visibleParents)
            return true;

        // Popup pasted but parent missing once (rare): still publish popup + login chrome.
        if (drawnPopups > 0
            && (_hasStableFrame || FrameHasVisibleContent(_pixels, _region.Width, _region.Height)))
            return true;

        // Otherwise publishes only when a stable frame already exists.
        return _hasStableFrame;
    }

    /// <summary>
    /// Counts the windows the compositors would try to draw: shown, with bounds and with a pipe. It
    /// is the denominator for success in both composite paths.
    /// </summary>
    private int CountVisibleCompositeTargets(IReadOnlyList<nint> composite)
    {
        int n = 0;
        foreach (var hwnd in composite)
        {
            if (!WindowEnumerator.IsShown(hwnd)) continue;
            if (!WindowEnumerator.TryGetBounds(hwnd, out _)) continue;
            // A window with no pipe (hidden or under 8 px at rebuild) is skipped when compositing.
            if (!_windowPipes.Any(p => p.Hwnd == hwnd)) continue;
            n++;
        }

        return n;
    }

    /// <summary>
    /// Samples about a 16x16 grid and treats any B, G or R value above 18 as content. For example,
    /// width 1920 gives stepX 120 and 16 columns. A buffer smaller than the stated size returns
    /// false.
    /// </summary>
    private static bool FrameHasVisibleContent(byte[] pixels, int width, int height)
    {
        if (pixels.Length < width * height * 4) return false;
        int stepX = Math.Max(1, width / 16);
        int stepY = Math.Max(1, height / 16);
        for (int y = 0; y < height; y += stepY)
        {
            for (int x = 0; x < width; x += stepX)
            {
                int i = y * width * 4 + x * 4;
                if (pixels[i] > 18 || pixels[i + 1] > 18 || pixels[i + 2] > 18)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Replaces the pipeline of each window resized to at least 8x8 and drops its cached frame,
    /// since that frame has the old size. Windows whose bounds cannot be read keep their pipe.
    /// </summary>
    private void SyncWindowPipeSizes()
    {
        for (int i = 0; i < _windowPipes.Count; i++)
        {
            var (hwnd, w, h, pipe) = _windowPipes[i];
            if (!WindowEnumerator.TryGetBounds(hwnd, out var rect)) continue;
            int nw = rect.Right - rect.Left;
            int nh = rect.Bottom - rect.Top;
            if (nw < 8 || nh < 8 || (nw == w && nh == h)) continue;

            pipe.Dispose();
            var fresh = new WgcOutputPipeline(nw, nh) { IncludeCursor = IncludeCursor };
            fresh.BeginWindow(hwnd);
            _lastGoodWgcByHwnd.Remove(hwnd.ToInt64());
            _windowPipes[i] = (hwnd, nw, nh, fresh);
            InvalidateAllPipeSessions(publishBlack: false);
        }
    }


    /// <summary>
    /// Converts each popup's screen rectangle to region coordinates and copies screen pixels there.
    /// Popups under 2x2 are skipped, and pasted counts the successful copies.
    /// </summary>
    private void CompositePopupsFromDesktop(IReadOnlyList<nint> popups, out int pasted)
    {
        pasted = 0;
        int ox = _region.X;
        int oy = _region.Y;
        foreach (var hwnd in popups)
        {
            if (!WindowEnumerator.IsShown(hwnd)) continue;
            if (!WindowEnumerator.TryGetOwnedPopupBounds(hwnd, out var rect)) continue;
            int pw = rect.Right - rect.Left;
            int ph = rect.Bottom - rect.Top;
            if (pw < 2 || ph < 2) continue;

            int destX = rect.Left - ox;
            int destY = rect.Top - oy;
            if (TryPasteDesktopOverlay(rect.Left, rect.Top, pw, ph, destX, destY))
                pasted++;
        }
    }

    /// <summary>
    /// Clips the destination to the region and shifts the source by the same amount. Example:
    /// region width 800 and a popup at destX -30, width 200 give x0 0, x1 170, copyW 170 and srcX
    /// screenLeft+30.
    /// </summary>
    private bool TryPasteDesktopOverlay(
        int screenLeft, int screenTop, int width, int height,
        int destX, int destY)
    {
        int x0 = Math.Max(0, destX);
        int y0 = Math.Max(0, destY);
        int x1 = Math.Min(_region.Width, destX + width);
        int y1 = Math.Min(_region.Height, destY + height);
        int copyW = x1 - x0;
        int copyH = y1 - y0;
        if (copyW <= 0 || copyH <= 0) return false;

        int srcX = screenLeft + (x0 - destX);
        int srcY = screenTop + (y0 - destY);
        return DesktopRectCopy.TryCopyToBgra(
            srcX, srcY, copyW, copyH,
            _pixels, _region.Width, _region.Height,
            x0, y0);
    }

    /// <summary>
    /// Popup open, WGC still black: paste the last composited opaque layers so the
    /// popup is not fighting black on top of black (no mid-popup region hole).
    /// </summary>
    private void CompositeWindowsLastGoodOnly(
        IReadOnlyList<nint> composite, out int drawnWindows)
    {
        // Back-to-front order lets nearer windows overwrite farther ones. FirstOrDefault yields a
        // default entry when no pipe tracks hwnd, and the handle comparison rejects it.
        drawnWindows = 0;
        int ox = _region.X;
        int oy = _region.Y;
        foreach (var hwnd in WindowEnumerator.OrderBackToFront(composite))
        {
            if (!WindowEnumerator.IsShown(hwnd)) continue;
            var tracked = _windowPipes.FirstOrDefault(p => p.Hwnd == hwnd);
            if (tracked.Hwnd != hwnd) continue;
            int srcW = tracked.W, srcH = tracked.H;
            if (!WindowEnumerator.TryGetBounds(hwnd, out var rect)) continue;

            int w = rect.Right - rect.Left;
            int h = rect.Bottom - rect.Top;
            int destX = rect.Left - ox;
            int destY = rect.Top - oy;
            // Uses the smaller of the current and pipe sizes. A window that grew since its pipe
            // was made is drawn only up to the old size, and one that shrank is not drawn past its
            // bounds.
            int copyW = Math.Min(w, srcW);
            int copyH = Math.Min(h, srcH);

            if (TryBlitLastGoodFrame(hwnd.ToInt64(), srcW, srcH, copyW, copyH, destX, destY))
                drawnWindows++;
        }
    }

    /// <summary>
    /// Composite each window into the output BGRA buffer, preserving z-order
    /// (owner → popup → tooltips get newer WGC frames on top).
    /// </summary>
    private void CompositeWindowsWgc(IReadOnlyList<nint> composite, out int drawnWindows)
    {
        // Places layers like CompositeWindowsLastGoodOnly, but each layer tries a live read before
        // the cache.
        drawnWindows = 0;
        int ox = _region.X;
        int oy = _region.Y;
        foreach (var hwnd in WindowEnumerator.OrderBackToFront(composite))
        {
            if (!WindowEnumerator.IsShown(hwnd)) continue;
            var tracked = _windowPipes.FirstOrDefault(p => p.Hwnd == hwnd);
            if (tracked.Hwnd != hwnd) continue;
            int srcW = tracked.W, srcH = tracked.H;
            var pipe = tracked.Pipe;
            if (!WindowEnumerator.TryGetBounds(hwnd, out var rect)) continue;

            int w = rect.Right - rect.Left;
            int h = rect.Bottom - rect.Top;
            int destX = rect.Left - ox;
            int destY = rect.Top - oy;
            int copyW = Math.Min(w, srcW);
            int copyH = Math.Min(h, srcH);

            if (TryCompositeWgcLayer(hwnd, pipe, srcW, srcH, copyW, copyH, destX, destY))
                drawnWindows++;
        }
    }

    /// <summary>
    /// The live frame is cached before blitting, so later popup frames and failed reads can reuse
    /// it. Returns false only when there is neither a usable live frame nor a cached one of
    /// matching size.
    /// </summary>
    private bool TryCompositeWgcLayer(
        nint hwnd, WgcOutputPipeline pipe, int srcW, int srcH, int copyW, int copyH,
        int destX, int destY)
    {
        int byteLen = srcW * srcH * 4;
        long key = hwnd.ToInt64();
        // The shared read buffer grows to fit a window larger than the region. A live read counts
        // only when the frame is not mostly black; otherwise the cached layer is used.
        if (_windowReadBuf!.Length < byteLen)
            _windowReadBuf = new byte[byteLen];
        if (pipe.TryReadPixels(_windowReadBuf)
            && !IsMostlyEmptyWgcFrame(_windowReadBuf, srcW, copyW, copyH))
        {
            StoreLastGoodFrame(key, srcW, srcH, _windowReadBuf);
            BlitWgcLayer(_windowReadBuf, srcW, srcH, _pixels, _region.Width, _region.Height,
                destX, destY, copyW, copyH);
            return true;
        }

        return TryBlitLastGoodFrame(key, srcW, srcH, copyW, copyH, destX, destY);
    }

    private void StoreLastGoodFrame(long hwndKey, int w, int h, byte[] src)
    {
        // Reuses the cached buffer when the size matches and allocates otherwise. It copies
        // exactly w*h*4 bytes, since src may be larger.
        int byteLen = w * h * 4;
        if (!_lastGoodWgcByHwnd.TryGetValue(hwndKey, out var cached)
            || cached.W != w || cached.H != h || cached.Buf.Length != byteLen)
        {
            cached = (w, h, new byte[byteLen]);
        }
        Buffer.BlockCopy(src, 0, cached.Buf, 0, byteLen);
        _lastGoodWgcByHwnd[hwndKey] = cached;
    }

    private bool TryBlitLastGoodFrame(
        long hwndKey, int srcW, int srcH, int copyW, int copyH, int destX, int destY)
    {
        // A cache hit needs the same size as the pipe, so a frame from before a resize is never
        // blitted with the wrong stride.
        if (!_lastGoodWgcByHwnd.TryGetValue(hwndKey, out var cached)
            || cached.W != srcW || cached.H != srcH)
            return false;
        BlitWgcLayer(cached.Buf, srcW, srcH, _pixels, _region.Width, _region.Height, destX, destY,
            copyW, copyH);
        return true;
    }

    /// <summary>
    /// Login / tray menus often return a valid capture that is almost entirely black.
    /// Treat those as failures so we keep the previous frame instead of flashing black.
    /// </summary>
    private static bool IsMostlyEmptyWgcFrame(byte[] buf, int srcW, int copyW, int copyH)
    {
        // A zero-size copy area counts as empty.
        if (copyW <= 0 || copyH <= 0) return true;

        // Samples about a 12x12 grid within the copy area using the source stride. A pixel counts
        // as black when B, G and R are all at most 14.
        int stepX = Math.Max(1, copyW / 12);
        int stepY = Math.Max(1, copyH / 12);
        int black = 0;
        int total = 0;

        for (int y = 0; y < copyH; y += stepY)
        {
            for (int x = 0; x < copyW; x += stepX)
            {
                int i = y * srcW * 4 + x * 4;
                if (buf[i] <= 14 && buf[i + 1] <= 14 && buf[i + 2] <= 14)
                    black++;
                total++;
            }
        }

        // Integer percent: 133 black of 144 gives 92, which is empty, while 132 gives 91, which is
        // not.
        return total > 0 && black * 100 / total >= 92;
    }

    private static void BlitWgcLayer(
        byte[] src, int srcW, int srcH, byte[] dest, int destW, int destH,
        int destX, int destY, int copyW, int copyH)
    {
        // Copies pixel by pixel, clipped to the destination bounds. Only B, G and R are written,
        // so the destination's fourth byte is left as it was.
        int srcStride = srcW * 4;
        int destStride = destW * 4;

        for (int y = 0; y < copyH; y++)
        {
            int dy = destY + y;
            if (dy < 0 || dy >= destH) continue;

            for (int x = 0; x < copyW; x++)
            {
                int dx = destX + x;
                if (dx < 0 || dx >= destW) continue;

                int si = y * srcStride + x * 4;
                // Skip WGC "empty background" pixels so a close animation or transient
                // black buffer never erases valid overlap (login Windows logo walk).
                if (src[si + 3] <= 8) continue;
                int di = dy * destStride + dx * 4;
                dest[di] = src[si];
                dest[di + 1] = src[si + 1];
                dest[di + 2] = src[si + 2];
            }
        }
    }

    private void UploadFrame()
    {
        // After dispose, clears the pending flag and returns without touching the bitmaps.
        if (_disposed)
        {
            Interlocked.Exchange(ref _uiPending, 0);
            return;
        }

        // Holding the lock while reading _pixels excludes the capture loop and the UI-thread
        // paths that take it.
        lock (_lock)
        {
            _uploadBitmap!.WritePixels(
                new Int32Rect(0, 0, _region.Width, _region.Height),
                _pixels,
                _region.Width * 4,
                0);
        }

        (_displayBitmap, _uploadBitmap) = (_uploadBitmap!, _displayBitmap!);
        // The freshly written bitmap becomes Source, and the next upload writes into the one it
        // replaced.
        Source = _displayBitmap;
        _frameRateLog.FrameShown();
        // Clearing the flag last lets the next captured frame queue another upload.
        Interlocked.Exchange(ref _uiPending, 0);
    }

    public void Dispose()
    {
        // Repeat calls return at once. Setting _disposed also makes later Start calls no-ops.
        if (_disposed) return;
        _disposed = true;
        _running = false;
        // Waits at most 2 seconds for the capture loop to notice _running before the pipelines are
        // disposed.
        _thread?.Join(2000);
        lock (_lock) DisposePipelines();
    }

    private void DisposePipelines()
    {
        // The per-window cache is left intact; RebuildPipelines clears it itself.
        _regionPipeline?.Dispose();
        _regionPipeline = null;
        foreach (var (_, _, _, pipe) in _windowPipes)
            pipe.Dispose();
        _windowPipes.Clear();
    }
}

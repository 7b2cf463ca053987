using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using WindowThis.Controls;
using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Models;
using WindowThis.Services;

namespace WindowThis;

/// <summary>
/// One live copy of a selected screen region.  Capture engine
/// (Direct / Classic) is chosen from user settings at creation.
/// </summary>
public partial class OutputWindow : Window
{
    private readonly int _number;
    private ILiveCaptureView _view;
    private CaptureEngineKind _captureEngine;
    private CaptureRegion _region;
    private RegionBorder _border;
    private IntPtr _hwnd;
    private ResizeMode _savedResizeMode = ResizeMode.CanResize;
    private bool _presenting;    // F11 toggled presentation mode (no title bar)
    private OutputStreamMode _streamMode = OutputStreamMode.Live;
    private WindowTracker _tracker;  // non-null when tracking live windows
    private bool _customName;    // a user-chosen name must survive tracking changes
    private string _name;
    private bool? _lastGlobalKeepOnTop;  // last applied global always-on-top value

    private static AppSettings Settings => SettingsService.Current;

    /// <summary>
    /// Raised when window state that can't be observed from outside the
    /// assembly changes (keep-on-top).  Lets the main window refresh its
    /// saved-layout snapshot so unsaved state shows as modified.
    /// </summary>
    public event Action Changed;

    public CaptureRegion Region => _region;
    public string RegionText => _region.ToString();
    public string DisplayName => _name;

    /// <summary>
    /// Set when this output was opened from a saved space view (explicitly,
    /// not derivable from shape once windows are tracked).
    /// </summary>
    public Guid? SavedViewId { get; private set; }

    /// <summary>
    /// True when the captured area was clipped to the Free cap.
    /// </summary>
    public bool IsOverFreeLimit { get; private set; }

    /// <summary>
    /// Snapshot of what's on screen right now; null while privacy-paused.
    /// </summary>
    public ImageSource PreviewSource =>
        _streamMode == OutputStreamMode.PrivacyPaused ? null : _view.AsImage.Source;

    public OutputStreamMode StreamMode => _streamMode;
    public bool IsFrozen => _streamMode == OutputStreamMode.Frozen;
    public bool IsPrivacyPaused => _streamMode == OutputStreamMode.PrivacyPaused;
    public DateTime CreatedAt { get; } = DateTime.Now;

    public OutputWindow(CaptureRegion region, int number)
    {
        InitializeComponent();
        _region = region;
        _number = number;
        _name = DefaultName();
        UpdateTitle();
        _captureEngine = CaptureSettings.Engine;
        _view = LiveCaptureFactory.Create(region);
        // Index 0 and Z index 0 keep the capture image below the over-limit banner (10) and
        // privacy overlay (15).
        CaptureHost.Children.Insert(0, _view.AsImage);
        Panel.SetZIndex(_view.AsImage, 0);
        Panel.SetZIndex(OverLimitBanner, 10);
        Panel.SetZIndex(PrivacyPauseOverlay, 15);
        OverLimitBannerText.Text = SelectionFeedback.FreeLiveClipBanner;

        // The handle exists only after SourceInitialized; code that calls Win32 on _hwnd returns
        // early until then.
        SourceInitialized += (_, _) =>
        {
            _hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            ApplySettings();
        };
        Loaded += (_, _) =>
        {
            PlaceAndSize();
            ApplySettings();
            RefreshPrivacyPauseMessage();
            // Start capture once layout has settled so the first frame
            // isn't captured at a stale size.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(() =>
                {
                    // Tracked outputs start capture from ApplyTracked.
                    if (_tracker is null)
                        _view.Start();
                }));
        };
        StateChanged += (_, _) => SyncCapturePaused();
        Activated += (_, _) => WindowCoordinator.Instance.NotifyActivated(this);
        PreviewKeyDown += OnPreviewKeyDown;
        Closing += (_, _) => RememberBounds();
        Closed += OnClosed;
        SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        EntitlementService.Instance.Changed += OnEntitlementsChanged;
    }

    private void OnEntitlementsChanged()
    {
        // Freeze and privacy pause need presentation controls; losing them forces the output back
        // to live.
        if (!EntitlementService.Instance.Current.PresentationControls &&
            _streamMode != OutputStreamMode.Live)
        {
            // Edition change while output is paused or frozen.
            SetStreamMode(OutputStreamMode.Live);
        }
        if (_tracker is not null)
            ApplyTracked();
        else
            ApplyFixedRegionCapturePolicy();
    }

    public bool IsTracking => _tracker is not null;
    /// <summary>Windows currently feeding this tracked output.</summary>
    public IReadOnlyList<IntPtr> TrackedSources =>
        _tracker is null ? Array.Empty<IntPtr>() : _tracker.Windows.ToList();

    private string DefaultName() => _tracker is null
        ? $"Area {_number}"
        : $"Windows {_number} ({_tracker.Windows.Count} window{(_tracker.Windows.Count == 1 ? "" : "s")})";

    /// <summary>
    /// Capture these windows (native or WSL client rects), cropped to their
    /// bounds and following them live.
    /// </summary>
    public void TrackWindows(IEnumerable<IntPtr> windows)
    {
        // A throwaway tracker checks the free-edition limit first; if an upgrade prompt is needed,
        // return without touching the current tracking.
        using (var probe = new WindowTracker(windows))
        {
            var layout = probe.Compute();
            if (layout.Region is CaptureRegion r &&
                FreeLimitGate.RequiresUpgradePrompt(r))
                return;
        }

        // The old tracker must be unsubscribed and disposed before replacing it, or its events
        // would still drive this window.
        ReleaseTracker();
        _tracker = new WindowTracker(windows);
        _tracker.MovementDetected += OnTrackerMovementDetected;
        _tracker.MovementSettled += OnTrackerMovementSettled;
        _tracker.Changed += OnTrackerLayoutChanged;
        // A name set through Rename or a saved view is kept; only default names follow the window
        // count.
        if (!_customName) _name = DefaultName();
        UpdateTitle();
        ApplyTracked();
    }

    public void StopTracking()
    {
        if (_tracker is null) return;
        ReleaseTracker();
        _view.SetMasks(null);
        _view.SetTrackedBaseMasks(null);
        _view.SetCompositeWindows(null, null);
        if (!_customName) _name = DefaultName();
        UpdateTitle();
        Changed?.Invoke();
    }

    private void OnTrackerMovementDetected()
    {
        // Hold the last captured frame until the movement settles.
        _view.HoldFrameDuringLayout = true;
    }

    private void OnTrackerMovementSettled()
    {
        ApplyTracked(endMovementHold: true);
    }

    private void OnTrackerLayoutChanged() => ApplyTracked();

    private void ApplyTracked(bool endMovementHold = false)
    {
        if (_tracker is null) return;
        // Ignore geometry updates while a movement is in progress; the
        // settle event applies the final layout.
        if (_view.HoldFrameDuringLayout && !endMovementHold)
            return;

        try
        {
            var layout = _tracker.Compute();
            if (layout.Region is not CaptureRegion region)
            {
                // All sources closed or unsharable — show a quiet empty output.
                SetOverFreeLimit(false);
                // Empty, non-null masks, unlike StopTracking which passes null to clear masking
                // entirely.
                _view.SetMasks(Array.Empty<NativeMethods.RECT>());
                _view.SetTrackedBaseMasks(Array.Empty<NativeMethods.RECT>());
                return;
            }

            // Clip to what the current edition allows.
            region = CaptureRegionPolicy.ForLiveCapture(
                region, out var overLimit);
            var masks = CaptureRegionPolicy.ClipMasksToRegion(
                layout.Masks, region.Width, region.Height);
            var trackedWindowMasks = CaptureRegionPolicy.ClipMasksToRegion(
                layout.TrackedWindowMasks, region.Width, region.Height);
            SetOverFreeLimit(overLimit);

            // Compare against the previous region before overwriting it, since resized and moved
            // drive which view update runs below.
            bool resized = region.Width != _region.Width ||
                           region.Height != _region.Height;
            bool moved = region.X != _region.X || region.Y != _region.Y;
            // Assigned before the view is rebuilt or moved so later steps (fit, clear of region)
            // use the new bounds.
            _region = region;    // picture/mask offsets are relative to capture

            // A Direct view can retarget its capture region in place;
            // other views are rebuilt at the new size.
            if (resized && _view is DirectLiveCaptureView direct)
                direct.SetCaptureRegion(region);
            else if (resized)
                ReplaceView(region, startCapture: false);
            else if (moved)
                _view.MoveTo(region.X, region.Y);

            // Masks are set before Start so the first frame is already masked.
            _view.SetMasks(masks);
            _view.SetTrackedBaseMasks(trackedWindowMasks);
            _view.SetCompositeWindows(
                WindowEnumerator.OrderBackToFront(_tracker.Windows),
                WindowEnumerator.OrderBackToFront(_tracker.OwnedWindows));
            // Start is called on every update; tracked outputs begin capture here rather than in
            // Loaded.
            _view.Start();
            if (resized)
            {
                FitToRegion(raiseChanged: false);
                EnsureClearOfRegion();
            }

            if (_border is not null && (resized || moved))
                _border.Update(region);
            if (resized || moved)
                Changed?.Invoke();
            // Release the hold last, after masks and geometry are in place, so the first new frame
            // shown is already correct.
            if (endMovementHold)
                _view.ReleaseLayoutHold();
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Tracking update failed", ex, true);
        }
    }

    /// <summary>
    /// Updates the banner and notifies listeners only when the state changes.
    /// </summary>
    private void SetOverFreeLimit(bool over)
    {
        // Guard keeps repeated calls with the same state from raising Changed.
        if (IsOverFreeLimit == over) return;
        IsOverFreeLimit = over;
        UpdateOverLimitBanner();
        Changed?.Invoke();
    }

    private void UpdateOverLimitBanner()
    {
        // The banner also depends on the edition, so it is hidden after an upgrade even if the
        // flag is still set.
        bool show = IsOverFreeLimit &&
                    EntitlementService.Instance.Edition == Edition.Free;
        OverLimitBanner.Visibility = show
            ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Fixed-region outputs: clip the region to what the current edition
    /// allows and show the banner when clipped.  Called when the region is
    /// set and on edition change (e.g. activation) so the output stops
    /// being clipped after unlock.
    /// </summary>
    private void ApplyFixedRegionCapturePolicy()
    {
        var capped = CaptureRegionPolicy.ForLiveCapture(
            _region, out var over);
        SetOverFreeLimit(over);
        // An unchanged region keeps the current view; only the banner is refreshed, since the
        // edition may have changed.
        if (capped.Width == _region.Width && capped.Height == _region.Height &&
            capped.X == _region.X && capped.Y == _region.Y)
        {
            UpdateOverLimitBanner();
            return;
        }
        _region = capped;
        ReplaceView(capped, startCapture: true);
        // The border was built for the old region, so drop it; ApplySettings recreates it if
        // borders are enabled.
        _border?.Dispose();
        _border = null;
        ApplySettings();
        Changed?.Invoke();
    }

    private void UpdateTitle() => Title = $"WindowThis - {_name}";

    public void RaiseChanged() => Changed?.Invoke();

    public void Rename(string newName)
    {
        if (!EntitlementService.Instance.Current.NamedViews) return;
        newName = newName.Trim();
        if (newName.Length == 0 || newName == _name) return;
        _name = newName;
        _customName = true;
        UpdateTitle();
        Changed?.Invoke();
    }

    public void BindSavedView(Guid id, string displayName)
    {
        SavedViewId = id;
        displayName = displayName.Trim();
        if (displayName.Length == 0) return;
        _name = displayName;
        _customName = true;
        UpdateTitle();
        Changed?.Invoke();
    }

    public void SetKeepOnTop(bool on)
    {
        Topmost = on;
        Changed?.Invoke();
    }

    public void ApplySettings()
    {
        // Keep-on-top: apply the original value on load, and differences
        // after the user changes it in Settings, so per-window changes
        // survive until the setting itself changes.
        if (_lastGlobalKeepOnTop != Settings.KeepOnTop)
        {
            _lastGlobalKeepOnTop = Settings.KeepOnTop;
            Topmost = Settings.KeepOnTop;
        }

        _view.Fps = Settings.FrameRate;
        _view.IncludeCursor = Settings.ShowCursor;
        RefreshPrivacyPauseMessage();

        if (Settings.ShowBorder && _border == null)
            _border = new RegionBorder(_region, 3);
        else if (!Settings.ShowBorder && _border != null)
        {
            _border.Dispose();
            _border = null;
        }

        // Rebuild the view when the capture engine setting changed;
        // tracked outputs restart through ApplyTracked.
        if (CaptureSettings.Engine != _captureEngine)
        {
            _captureEngine = CaptureSettings.Engine;
            // Tracked outputs must not start here; ApplyTracked sets masks first and then starts
            // capture.
            ReplaceView(_region, startCapture: _tracker is null);
            if (_tracker is not null)
                ApplyTracked();
        }

        Changed?.Invoke();
    }

    /// <summary>
    /// Switches the output to a fixed region, ending any window tracking.
    /// </summary>
    public void SetRegion(CaptureRegion region)
    {
        ReleaseTracker();
        _region = region;
        ReplaceView(region, startCapture: true);
        _border?.Dispose();
        _border = null;
        if (!_customName) _name = DefaultName();
        UpdateTitle();
        // Runs after the view is rebuilt so the edition clip and banner apply to the new region.
        ApplyFixedRegionCapturePolicy();
        // The border was dropped above; the settings build it again around the new region.
        ApplySettings();
        FitToRegion();
        EnsureClearOfRegion();
        Changed?.Invoke();
    }

    private void ReplaceView(CaptureRegion region,
                             bool startCapture = true)
    {
        // Take the old view out of the host before disposing it, then insert the new one at index
        // 0 with Z index 0 so it stays under the banner and overlay.
        var old = _view;
        _view = LiveCaptureFactory.Create(region);
        CaptureHost.Children.Remove(old.AsImage);
        old.Dispose();
        CaptureHost.Children.Insert(0, _view.AsImage);
        Panel.SetZIndex(_view.AsImage, 0);
        _view.Fps = Settings.FrameRate;
        _view.IncludeCursor = Settings.ShowCursor;
        // A new view starts unpaused, so reapply minimized and frozen state before it may start.
        SyncCapturePaused();
        if (startCapture) _view.Start();
    }

    public void ToggleFreeze()
    {
        if (!EnsurePresentationControls()) return;
        SetStreamMode(_streamMode == OutputStreamMode.Frozen
            ? OutputStreamMode.Live
            : OutputStreamMode.Frozen);
    }

    public void TogglePrivacyPause()
    {
        if (!EnsurePresentationControls()) return;
        SetStreamMode(_streamMode == OutputStreamMode.PrivacyPaused
            ? OutputStreamMode.Live
            : OutputStreamMode.PrivacyPaused);
    }

    private void SetStreamMode(OutputStreamMode mode)
    {
        if (_streamMode == mode) return;
        _streamMode = mode;
        PrivacyPauseOverlay.Visibility = mode == OutputStreamMode.PrivacyPaused
            ? Visibility.Visible : Visibility.Collapsed;
        SyncCapturePaused();
        Changed?.Invoke();
    }

    private void SyncCapturePaused()
    {
        // Privacy pause does not pause capture; the overlay only covers it, while freeze and
        // minimize stop frames.
        _view.Paused = WindowState == WindowState.Minimized ||
                       _streamMode == OutputStreamMode.Frozen;
    }

    private void RefreshPrivacyPauseMessage()
    {
        var message = Settings.PrivacyPauseMessage.Trim();
        PrivacyPauseText.Text = message.Length > 0
            ? message
            : Properties.Strings.Output_PrivacyPause_DefaultMessage;
    }

    private static bool EnsurePresentationControls()
    {
        if (EntitlementService.Instance.Current.PresentationControls)
            return true;
        FreeLimitGate.ShowPresentationControlsPrompt();
        return false;
    }

    /// <summary>Save this output's position/size so it reopens the same way.</summary>
    private void RememberBounds()
    {
        var rb = RestoreBounds;
        // Skip empty restore bounds so a zero size is never saved.
        if (rb.Width <= 0 || rb.Height <= 0) return;
        Settings.OutLeft = rb.Left;
        Settings.OutTop = rb.Top;
        Settings.OutWidth = rb.Width;
        Settings.OutHeight = rb.Height;
    }

    private void PlaceAndSize()
    {
        FitToRegion(raiseChanged: false);
        var s = Settings;
        // Saved position is used only when both coordinates exist; size always comes from the
        // region.
        if (s.RememberSizeAndPosition && s.OutLeft is double l && s.OutTop is double t)
        {
            Left = l;
            Top = t;
        }

        UpdateLayout();
        EnsureClearOfRegion();
    }

    private void FitToRegion(bool raiseChanged = true)
    {
        ResizeToScale(1.0, raiseChanged);
    }

    /// <summary>
    /// Sets this output's displayed size (native-capture:display), limited
    /// to the work area, and keeps the window clear of the captured region.
    /// </summary>
    public void ResizeToScale(double scale, bool raiseChanged = true)
    {
        // Width and Height only take effect on a normal window, so leave minimized or maximized
        // first.
        if (WindowState != WindowState.Normal)
            WindowState = WindowState.Normal;
        // Floor at 0.05 so a zero or negative scale cannot produce an empty or inverted size.
        scale = Math.Max(0.05, scale);

        double dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;
        UpdateLayout();
        // Chrome is whatever the window adds around the capture host; measured after UpdateLayout
        // so it reflects the current style.
        double chromeW = Math.Max(0, ActualWidth - CaptureHost.ActualWidth);
        double chromeH = Math.Max(0, ActualHeight - CaptureHost.ActualHeight);
        // Region size is in device pixels; dividing by the DPI scale gives WPF units. Example: a
        // 1920-pixel region at 150% is 1280 units wide.
        double wantCaptureW = _region.Width * scale / dpi;
        double wantCaptureH = _region.Height * scale / dpi;
        var work = SystemParameters.WorkArea;
        double availW = Math.Max(1, work.Width - chromeW);
        double availH = Math.Max(1, work.Height - chromeH);
        // Shrink uniformly so both sides fit the work area, never enlarge past the requested
        // scale. Example: region 3000x1000 at DPI 1.0 on a 1900x1000 area with no chrome gives
        // min(1, 1900/3000, 1000/1000) = 0.633.
        double fitRatio = Math.Min(1.0, Math.Min(availW / wantCaptureW, availH / wantCaptureH));
        Width = Math.Max(MinWidth, chromeW + wantCaptureW * fitRatio);
        Height = Math.Max(MinHeight, chromeH + wantCaptureH * fitRatio);
        UpdateLayout();
        EnsureClearOfRegion();
        if (raiseChanged) Changed?.Invoke();
    }

    private static List<(IntPtr M, NativeMethods.RECT R)> Monitors()
    {
        var list = new List<(IntPtr, NativeMethods.RECT)>();
        NativeMethods.EnumDisplayMonitors(
            IntPtr.Zero, IntPtr.Zero,
            (m, _, _, _) =>
            {
                var mi = new NativeMethods.MONITORINFO
                {
                    cbSize = System.Runtime.InteropServices.Marshal.SizeOf<
                        NativeMethods.MONITORINFO>()
                };
                if (NativeMethods.GetMonitorInfoW(m, ref mi))
                    list.Add((m, mi.rcWork));
                return true;
            }, IntPtr.Zero);
        // Sort by left, then top, so "next monitor" steps through displays in a stable spatial
        // order.
        return list.OrderBy(x => x.Item2.Left).ThenBy(x => x.Item2.Top).ToList();
    }

    /// <summary>Whether a window can be moved to another monitor.</summary>
    public static bool HasMultipleMonitors => Monitors().Count > 1;

    /// <summary>
    /// Move this output window to the next display, centered in its work area.
    /// </summary>
    public void MoveToNextMonitor()
    {
        var monitors = Monitors();
        if (monitors.Count < 2 || _hwnd == IntPtr.Zero) return;
        if (WindowState != WindowState.Normal) WindowState = WindowState.Normal;

        var current = NativeMethods.MonitorFromWindow(_hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST);
        int idx = monitors.FindIndex(m => m.M == current);
        // An unknown current monitor gives index -1, so the wrap-around picks the first monitor in
        // left-to-right order.
        var target = monitors[(idx + 1) % monitors.Count].R;

        NativeMethods.GetWindowRect(_hwnd, out var me);
        int ww = me.Right - me.Left, wh = me.Bottom - me.Top;
        // Centre in the target work area; when the window is larger, Math.Max pins it to the
        // top-left corner instead of a negative offset.
        int x = target.Left + Math.Max(0, (target.Right - target.Left - ww) / 2);
        int y = target.Top + Math.Max(0, (target.Bottom - target.Top - wh) / 2);
        NativeMethods.SetWindowPos(_hwnd, IntPtr.Zero, x, y, 0, 0,
            NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE);
        EnsureClearOfRegion();
        Activate();
    }

    /// <summary>
    /// If this output's window sits on top of its own captured region or
    /// leaves the virtual screen, move it to the first free spot beside the
    /// region (same size).  If nothing fits, the window stays where it is.
    /// </summary>
    private void EnsureClearOfRegion()
    {
        if (_hwnd == IntPtr.Zero ||
            !NativeMethods.GetWindowRect(_hwnd, out var rc)) return;
        int w = rc.Right - rc.Left, h = rc.Bottom - rc.Top;
        int gap = 16;

        int vx = NativeMethods.GetSystemMetrics(NativeMethods.SM_XVIRTUALSCREEN);
        int vy = NativeMethods.GetSystemMetrics(NativeMethods.SM_YVIRTUALSCREEN);
        int vr = vx + NativeMethods.GetSystemMetrics(NativeMethods.SM_CXVIRTUALSCREEN);
        int vb = vy + NativeMethods.GetSystemMetrics(NativeMethods.SM_CYVIRTUALSCREEN);

        // Half-open rectangle test: touching edges do not count as overlap.
        bool Overlaps(int x, int y) =>
            x < _region.Right && x + w > _region.X &&
            y < _region.Bottom && y + h > _region.Y;
        bool Inside(int x, int y) =>
            x >= vx && y >= vy && x + w <= vr && y + h <= vb;

        // Nothing to do when the window already avoids the region and lies fully inside the
        // virtual screen.
        if (!Overlaps(rc.Left, rc.Top) && Inside(rc.Left, rc.Top)) return;

        // Clamp the cross-axis coordinate so a side spot stays on screen; Math.Max keeps the upper
        // bound at or above the lower one when the window is larger than the virtual screen, which
        // Math.Clamp would otherwise reject.
        int cy = Math.Clamp(_region.Y, vy, Math.Max(vy, vb - h));
        int cx = Math.Clamp(_region.X, vx, Math.Max(vx, vr - w));
        (int X, int Y)[] spots =
        {
            (_region.Right + gap, cy),          // right of the region
            (_region.X - w - gap, cy),          // left of the region
            (cx, _region.Bottom + gap),         // below the region
            (cx, _region.Y - h - gap),          // above the region
        };
        foreach (var s in spots)
        {
            if (Overlaps(s.X, s.Y) || !Inside(s.X, s.Y)) continue;
            NativeMethods.SetWindowPos(_hwnd, IntPtr.Zero, s.X, s.Y, 0, 0,
                NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOZORDER |
                NativeMethods.SWP_NOACTIVATE);
            // Only the first spot that clears the region and stays inside the virtual screen is
            // used; the order right, left, below, above sets the preference.
            return;
        }
        // Nowhere fits (region covers every monitor): stay put on top.
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.F11)
        {
            SetPresentation(!_presenting);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape && _presenting)
        {
            SetPresentation(false);
            e.Handled = true;
        }
    }

    private void SetPresentation(bool on)
    {
        if (_presenting == on) return;
        _presenting = on;
        if (on)
        {
            // Remember resize mode so leaving presentation restores what the user had.
            _savedResizeMode = ResizeMode;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
        }
        else
        {
            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = _savedResizeMode;
        }
        // SWP_FRAMECHANGED makes Windows recompute the non-client frame after the style change
        // without moving, sizing or activating.
        if (_hwnd != IntPtr.Zero)
            NativeMethods.SetWindowPos(_hwnd, IntPtr.Zero, 0, 0, 0, 0,
                NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE |
                NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE |
                NativeMethods.SWP_FRAMECHANGED);
    }

    private void ReleaseTracker()
    {
        if (_tracker is null) return;
        _tracker.Changed -= OnTrackerLayoutChanged;
        _tracker.MovementSettled -= OnTrackerMovementSettled;
        _tracker.MovementDetected -= OnTrackerMovementDetected;
        _tracker.Dispose();
        _tracker = null;
    }

    private void OnDisplaySettingsChanged(object sender, EventArgs e)
    {
        // Deferred to the dispatcher so the work runs on the UI thread after the display change.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            try
            {
                if (_tracker is not null) { ApplyTracked(); return; }

                var clamped = _region.ClampToVirtualScreen();
                if (clamped is not CaptureRegion r)
                {
                    // ClampToVirtualScreen returning null means no part of the region is on any
                    // display.
                    Close();    // entirely off-screen now
                    return;
                }
                if (r.X == _region.X && r.Y == _region.Y &&
                    r.Width == _region.Width && r.Height == _region.Height)
                    return;
                _region = r;
                ReplaceView(r, startCapture: true);
                _border?.Update(r);
                Changed?.Invoke();
            }
            catch (Exception ex)
            {
                ErrorLog.Write("Display change handling failed", ex, true);
            }
        }));
    }

    private void OnClosed(object sender, EventArgs e)
    {
        // Unsubscribe from static and singleton events so they do not keep this closed window
        // alive or call into it.
        EntitlementService.Instance.Changed -= OnEntitlementsChanged;
        SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
        ReleaseTracker();
        _border?.Dispose();
        _border = null;
        _view.Dispose();
    }
}

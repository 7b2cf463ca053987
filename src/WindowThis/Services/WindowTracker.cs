using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using WindowThis.Interop;
using WindowThis.Models;

namespace WindowThis.Services;

/// <summary>
/// Hooks move/size/show/hide/destroy/minimize events on the tracked windows. Any change schedules a
/// debounced recompute of the combined capture layout, delivered via <see cref="Changed"/>.
/// A significant location change of a tracked window is reported as movement instead.
/// </summary>
public sealed class WindowTracker : IDisposable
{
    private const uint EventSystemMinimizeEnd = 0x0017;

    private readonly HashSet<IntPtr> _windows;
    private HashSet<IntPtr> _owned = new();
    private Models.CaptureRegion? _popupRegionEnvelope;
    private readonly NativeMethods.WinEventProc _proc;

    /// <summary>Fires (debounced) when the combined layout may have changed.</summary>
    public event Action? Changed;

    /// <summary>
    /// Fires when a window location change starts a movement (live capture should pause).
    /// </summary>
    public event Action? MovementDetected;

    /// <summary>
    /// Fires after moving has settled (debounced) when live capture should resume.
    /// </summary>
    public event Action? MovementSettled;

    /// <summary>The windows this tracker was created for.</summary>
    public IReadOnlyCollection<IntPtr> Windows => _windows;

    /// <summary>
    /// Popups we learned belong to a tracked window (by ownership or tight positional match).
    /// Included in the bounding box AND in the per-window masks, so the popup itself stays
    /// visible while the rest of the desktop gets black-masked.
    /// </summary>
    public IReadOnlyCollection<IntPtr> OwnedWindows => _owned;

    private readonly List<IntPtr> _hooks = new();
    private readonly DispatcherTimer _debounce = new(DispatcherPriority.Background)
    {
        Interval = TimeSpan.FromMilliseconds(80)
    };
    private bool _locationChangePending;
    private readonly Dictionary<long, NativeMethods.RECT> _lastTrackedBounds = new();

    public WindowTracker(IEnumerable<IntPtr> windows)
    {
        _windows = new HashSet<IntPtr>(windows);
        foreach (var hwnd in _windows)
        {
            if (WindowEnumerator.TryGetBounds(hwnd, out var rect))
                _lastTrackedBounds[hwnd.ToInt64()] = rect;
        }

        // The delegate is kept in a field so it stays alive while the native hooks hold a pointer
        // to it; a temporary lambda could be collected and the callbacks would then fail.
        _proc = OnWinEvent;
        _debounce.Tick += OnDebounceTick;

        // System-wide (0 = all processes/threads). OUTOFCONTEXT delivers on this thread's dispatcher.
        _hooks.Add(NativeMethods.SetWinEventHook(
            NativeMethods.EVENT_SYSTEM_MINIMIZESTART, EventSystemMinimizeEnd,
            IntPtr.Zero, _proc, 0, 0, NativeMethods.WINEVENT_OUTOFCONTEXT));
        _hooks.Add(NativeMethods.SetWinEventHook(
            NativeMethods.EVENT_OBJECT_LOCATIONCHANGE, NativeMethods.EVENT_OBJECT_LOCATIONCHANGE,
            IntPtr.Zero, _proc, 0, 0, NativeMethods.WINEVENT_OUTOFCONTEXT));
        _hooks.Add(NativeMethods.SetWinEventHook(
            NativeMethods.EVENT_OBJECT_DESTROY, NativeMethods.EVENT_OBJECT_DESTROY,
            IntPtr.Zero, _proc, 0, 0, NativeMethods.WINEVENT_OUTOFCONTEXT));
        _hooks.Add(NativeMethods.SetWinEventHook(
            NativeMethods.EVENT_OBJECT_SHOW, NativeMethods.EVENT_OBJECT_HIDE,
            IntPtr.Zero, _proc, 0, 0, NativeMethods.WINEVENT_OUTOFCONTEXT));
        _hooks.Add(NativeMethods.SetWinEventHook(
            NativeMethods.EVENT_SYSTEM_FOREGROUND, NativeMethods.EVENT_SYSTEM_FOREGROUND,
            IntPtr.Zero, _proc, 0, 0, NativeMethods.WINEVENT_OUTOFCONTEXT));
    }

    private void OnWinEvent(IntPtr hook, uint evt, IntPtr hwnd, int idObject, int idChild, uint thread, uint time)
    {
        // Foreground changes only matter for tracked windows and their popups.
        if (evt == NativeMethods.EVENT_SYSTEM_FOREGROUND)
        {
            if (!_windows.Contains(hwnd) && !IsOwnedByTracked(hwnd)) return;
            // A pending movement takes precedence: scheduling here would only restart the timer,
            // and the tick reports settling rather than a layout change.
            if (_locationChangePending) return;
            ScheduleLayoutUpdate(locationChange: false);
            return;
        }

        if (idObject != NativeMethods.OBJID_WINDOW)
            return;

        var trackedOrDialogWindow = _windows.Contains(hwnd) || WindowEnumerator.IsMenuOrDialogClass(hwnd);
        if (!trackedOrDialogWindow)
        {
            // Owned popups (toast, tooltip, combo drop-down) belong to the tracked app's
            // windows — let those through too.
            if (!IsOwnedByTracked(hwnd) || !WindowEnumerator.IsOwnedPopupWeTrackForLayout(hwnd))
                return;
        }

        var locationChange = evt == NativeMethods.EVENT_OBJECT_LOCATIONCHANGE;
        // Only tracked windows and menu or dialog class windows are tested against the tolerance;
        // owned popups always count as movement when their location changes.
        if (locationChange && trackedOrDialogWindow)
        {
            // If bounds cannot be read, the event is treated as a plain layout change, so capture
            // is not paused for a window that may be gone.
            if (!WindowEnumerator.TryGetBounds(hwnd, out var bounds))
                locationChange = false;
            else
            {
                var key = hwnd.ToInt64();
                // The first sighting of a window with no stored bounds counts as movement and
                // seeds the baseline.
                if (_lastTrackedBounds.TryGetValue(key, out var prev) &&
                    !BoundsMovedSignificantly(prev, bounds))
                    locationChange = false;
                else
                    _lastTrackedBounds[key] = bounds;
            }
        }

        ScheduleLayoutUpdate(locationChange);
    }

    /// <summary>Ignore cursor jitter and +/-1px DWM bounds noise on tracked windows (e.g. Photos filter).</summary>
    private const int MovementTolerance = 4;

    /// <summary>
    /// With a tolerance of 4, a left edge moving from 100 to 103 is ignored, while 100 to 104
    /// counts as movement.
    /// </summary>
    private static bool BoundsMovedSignificantly(NativeMethods.RECT prev, NativeMethods.RECT next) =>
        Math.Abs(prev.Left - next.Left) >= MovementTolerance ||
        Math.Abs(prev.Top - next.Top) >= MovementTolerance ||
        Math.Abs(prev.Right - next.Right) >= MovementTolerance ||
        Math.Abs(prev.Bottom - next.Bottom) >= MovementTolerance;

    private void ScheduleLayoutUpdate(bool locationChange)
    {
        if (locationChange)
        {
            _locationChangePending = true;
            MovementDetected?.Invoke();
        }

        // Stop then Start restarts the 80 ms interval, so a burst of events produces a single tick
        // 80 ms after the last one.
        _debounce.Stop();
        _debounce.Start();
    }

    private void OnDebounceTick(object? sender, EventArgs e)
    {
        _debounce.Stop();
        // A settled movement is reported instead of Changed, never together with it; the consumer
        // is expected to recompute on resume.
        if (_locationChangePending)
        {
            _locationChangePending = false;
            MovementSettled?.Invoke();
            return;
        }

        Changed?.Invoke();
    }

    private bool IsOwnedByTracked(IntPtr hwnd)
    {
        if (_windows.Contains(hwnd)) return true;

        // Owner-chain: toast popups (Photos share HUD, dialog confirmations) typically use GW_OWNER.
        for (var owner = hwnd; owner != IntPtr.Zero; owner = NativeMethods.GetWindow(owner, NativeMethods.GW_OWNER))
        {
            if (_windows.Contains(owner)) return true;
        }

        // Parent-chain: tooltips and some popups are parented to the tracked window.
        for (var parent = hwnd; parent != IntPtr.Zero; parent = NativeMethods.GetParent(parent))
        {
            if (_windows.Contains(parent)) return true;
        }

        return false;
    }

    private static bool IsOwnedByKnownPopup(IntPtr hwnd, HashSet<IntPtr> ownedPopups)
    {
        for (var owner = hwnd; owner != IntPtr.Zero; owner = NativeMethods.GetWindow(owner, NativeMethods.GW_OWNER))
        {
            if (ownedPopups.Contains(owner)) return true;
        }

        for (var parent = hwnd; parent != IntPtr.Zero; parent = NativeMethods.GetParent(parent))
        {
            if (ownedPopups.Contains(parent)) return true;
        }

        return false;
    }

    /// <summary>
    /// Recomputes the combined layout from the current window list.
    /// Expands the capture region to include any popup window owned by (or positionally
    /// attached to) one of the tracked windows. Masks are relative to the capture region.
    /// </summary>
    public TrackedLayout Compute()
    {
        var trackedRects = new List<NativeMethods.RECT>();
        foreach (var hwnd in _windows)
        {
            if (!WindowEnumerator.IsShown(hwnd) || !WindowEnumerator.TryGetBounds(hwnd, out var rect))
                continue;
            trackedRects.Add(rect);
        }

        if (trackedRects.Count == 0)
        {
            _owned = new HashSet<IntPtr>();
            return new TrackedLayout(null, Array.Empty<NativeMethods.RECT>(), Array.Empty<NativeMethods.RECT>());
        }

        var rects = new List<NativeMethods.RECT>(trackedRects);
        var owned = new HashSet<IntPtr>();

        // Repeat so popups owned by already-attached popups are picked up too.
        for (var pass = 0; pass < 8; pass++)
        {
            var countBefore = owned.Count;
            NativeMethods.EnumWindows((hwnd, _) =>
            {
                if (_windows.Contains(hwnd) || owned.Contains(hwnd)) return true;
                if (!WindowEnumerator.IsShown(hwnd)) return true;
                if (!WindowEnumerator.TryGetOwnedPopupBounds(hwnd, out var popup)) return true;

                var linked = IsOwnedByTracked(hwnd) || IsOwnedByKnownPopup(hwnd, owned);
                // Unlinked windows still qualify if they are system popups near a tracked
                // rectangle; proximity is measured against tracked windows only, not against
                // popups already attached.
                if (!linked && !WindowEnumerator.IsSystemPopupNearTracked(hwnd, popup, trackedRects))
                    return true;

                if (!WindowEnumerator.IsOwnedPopupForCapture(hwnd, popup, trackedRects))
                    return true;

                rects.Add(popup);
                owned.Add(hwnd);
                return true;
            }, IntPtr.Zero);

            if (owned.Count == countBefore)
                break;
        }

        _owned = owned;

        // Popup rectangles enter the bounding box only when at least one popup was attached;
        // otherwise the tracked rectangles alone define it.
        var coverage = owned.Count > 0 ? rects : trackedRects;
        var left = coverage.Min(r => r.Left);
        var top = coverage.Min(r => r.Top);
        var right = coverage.Max(r => r.Right);
        var bottom = coverage.Max(r => r.Bottom);

        // Clamp the bounding box to the virtual screen; nothing visible means no layout.
        var region = new CaptureRegion(left, top, right - left, bottom - top).ClampToVirtualScreen();
        if (region == null)
            return new TrackedLayout(null, Array.Empty<NativeMethods.RECT>(), Array.Empty<NativeMethods.RECT>());

        // While popups are attached the region only grows, so it does not jump as popups come and go.
        region = owned.Count > 0 && _popupRegionEnvelope is { } envelope
            ? envelope.Union(region.Value).ClampToVirtualScreen() ?? region.Value
            : region.Value;
        _popupRegionEnvelope = owned.Count > 0 ? region : null;

        List<NativeMethods.RECT> ToMasks(IEnumerable<NativeMethods.RECT> screenRects)
        {
            var masks = new List<NativeMethods.RECT>();
            foreach (var r in screenRects)
            {
                // Each rectangle is clipped to the region and translated to region-relative
                // coordinates; e.g. a window at 50..250 inside a region starting at X=100 gives a
                // mask of 0..150.
                var l = Math.Max(r.Left, region.Value.X) - region.Value.X;
                var t = Math.Max(r.Top, region.Value.Y) - region.Value.Y;
                var rt = Math.Min(r.Right, region.Value.Right) - region.Value.X;
                var b = Math.Min(r.Bottom, region.Value.Bottom) - region.Value.Y;
                // Rectangles that end up empty after clipping are dropped, so the mask arrays can
                // be shorter than the input lists.
                if (rt > l && b > t)
                    masks.Add(new NativeMethods.RECT { Left = l, Top = t, Right = rt, Bottom = b });
            }
            return masks;
        }

        // The first mask set includes attached popups so they stay visible; the second holds only
        // the tracked windows.
        return new TrackedLayout(region, ToMasks(rects).ToArray(), ToMasks(trackedRects).ToArray());
    }

    public void Dispose()
    {
        // Stopping the timer first prevents a late tick from raising events after the hooks have
        // been removed.
        _debounce.Stop();
        foreach (var hook in _hooks)
        {
            if (hook != IntPtr.Zero)
                NativeMethods.UnhookWinEvent(hook);
        }
        _hooks.Clear();
    }
}

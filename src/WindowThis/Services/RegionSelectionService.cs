/*
 * Runs a full-screen, two-window overlay that lets the user either drag out a screen rectangle or
 * click windows to combine, and hands the outcome back through a task. SelectAsync or
 * PickWindowsAsync opens both overlay windows with Open. A static window procedure routes every
 * message to the single active instance. Mouse and keyboard input arrives only on the dim window.
 * Painting draws off-screen into a Surface per window and then copies it. A session ends through
 * FinishRegion or FinishPick, which tear down both windows before completing the pending task, so
 * the service can be reused.
 */
using System.Runtime.InteropServices;
using System.Windows;
using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Models;
using WindowThis.Properties;
using static WindowThis.Interop.NativeMethods;

namespace WindowThis.Services;

/// <summary>
/// Full-screen overlay for two jobs: dragging out a region, or clicking windows to combine them.
/// Crisp borders, handles, and size readout live in a separate, fully opaque color-keyed overlay.
/// </summary>
public sealed class RegionSelectionService
{
    private const string ClassName = "WindowThis.SelectionOverlay";
    private const uint KeyColor = 0x00FF00FF; // magenta = transparent in the layered dim window
    private const uint AccentColor = 0x00FE620F; // #0F62FE as BGR
    private const uint HoverColor = 0x00FFAA78;  // lighter blue for hover outline
    private const uint IncludedGreen = 0x0082C784; // #84C782 as BGR — signals "added to the shot"
    private const uint White = 0x00FFFFFF;       // BGR white
    private const int IDC_ARROW = 32512;
    private const int IDC_HAND = 32649;

    /// <summary>
    /// Keeps the delegate handed to RegisterClassExW in a static field, so the garbage collector
    /// cannot reclaim it while native code still holds the function pointer.
    /// </summary>
    private static WndProc? s_proc;
    private static bool s_registered;
    /// <summary>
    /// The window class is registered once and shared, so this is how StaticWndProc finds the
    /// owning instance; only one session can be live at a time.
    /// </summary>
    private static RegionSelectionService? s_active;

    // Two sibling overlays sharing the virtual-screen rect:
    //  - _dim     : WS_EX_LAYERED with alpha, dims the desktop and carries the magenta cut-out.
    //  - _crisp   : color-keyed at full opacity, so every border, handle, and label stays sharp.
    // Exclusions (WS_EX_TOOLWINDOW + WDA_EXCLUDEFROMCAPTURE) keep both out of screenshots.
    private nint _dim;
    private nint _crisp;
    private Surface? _dimSurface;
    private Surface? _crispSurface;
    private Mode _mode;
    private TaskCompletionSource<CaptureRegion?>? _tcs;
    private TaskCompletionSource<List<nint>?>? _pickTcs;
    /// <summary>
    /// Virtual-screen origin and size; overlay client coordinates equal screen coordinates minus
    /// (_vx, _vy), which can be negative on multi-monitor layouts.
    /// </summary>
    private int _vx, _vy, _vw, _vh;
    /// <summary>
    /// System DPI divided by 96, used to scale every layout constant; at 144 DPI this is 1.5.
    /// </summary>
    private double _scale = 1.0;
    private bool _dragging;
    private bool _shown;
    private int _dragStartX, _dragStartY, _dragX, _dragY;
    /// <summary>
    /// Order matters: it decides the numbered badges and the order of the returned list, and
    /// toggling a window out renumbers the ones after it.
    /// </summary>
    private readonly List<nint> _picked = new();
    private nint _hover;
    /// <summary>
    /// Top-down snapshot of pickable windows for keyboard cycling; _cycleIndex is -1 when the hover
    /// is not in the list.
    /// </summary>
    private List<nint> _pickableCycle = new();
    private int _cycleIndex = -1;
    /// <summary>
    /// Bar and DONE-button rectangles in overlay client coordinates, recomputed by ComputeBar on
    /// each Open.
    /// </summary>
    private RECT _barRect, _doneRect;
    private bool _hoverDone;
    /// <summary>
    /// Cached result of the free-size check, refreshed whenever the picked set changes and read by
    /// DrawPickBar to show the warning.
    /// </summary>
    private bool _combineOverFreeLimit;

    public bool IsActive => _mode != Mode.None;

    public Task<CaptureRegion?> SelectAsync()
    {
        // A second call while any session is open gets the pending task back; if the open session
        // is a window pick, _tcs is null, so this call gets an already-completed null.
        if (IsActive) return _tcs?.Task ?? Task.FromResult<CaptureRegion?>(null);
        // Continuations run asynchronously so awaiting code never resumes inline inside the window
        // procedure that calls SetResult.
        _tcs = new TaskCompletionSource<CaptureRegion?>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!Open(Mode.Region))
        {
            // Open failed, so the task is detached and completed with null; IsActive is already
            // false again because Open reset _mode.
            var t = _tcs; _tcs = null;
            t.SetResult(null);
            return t.Task;
        }
        return _tcs.Task;
    }

    /// <param name="initialSelection">Preserves mix state from the previous combine session, so re-entering never wipes windows you already included.</param>
    public Task<List<nint>?> PickWindowsAsync(IReadOnlyList<nint>? initialSelection = null)
    {
        if (IsActive) return _pickTcs?.Task ?? Task.FromResult<List<nint>?>(null);
        _pickTcs = new TaskCompletionSource<List<nint>?>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The previous picked list is cleared and then rebuilt from initialSelection, keeping only
        // nonzero handles that are still pickable and dropping duplicates.
        _picked.Clear();
        if (initialSelection is { Count: > 0 })
        {
            foreach (var h in initialSelection)
                if (h != 0 && WindowEnumerator.IsPickable(h) && !_picked.Contains(h))
                    _picked.Add(h);
            // The free-limit flag is computed up front, so a re-entered session that is already
            // too large shows its warning on the first paint.
            _combineOverFreeLimit = IsPickedUnionOverFreeLimit();
        }
        else
            _combineOverFreeLimit = false;
        // The hover and cycle state from any earlier session are reset; Open then chooses the
        // starting hover.
        _hover = 0;
        _pickableCycle.Clear();
        _cycleIndex = -1;
        if (!Open(Mode.Windows))
        {
            var t = _pickTcs; _pickTcs = null;
            t.SetResult(null);
            return t.Task;
        }
        return _pickTcs.Task;
    }

    private void ComputeBar(Mode mode)
    {
        // The pick bar is larger than the region bar because it holds the status, the size, a
        // warning and the DONE button.
        int barW = mode == Mode.Windows ? (int)(720 * _scale) : (int)(560 * _scale);
        int barH = mode == Mode.Windows ? (int)(128 * _scale) : (int)(76 * _scale);
        // Centres the bar on the primary screen, expressed in client coordinates. Example at scale
        // 1: _vx = -1920, primary width 1920, barW 720 gives bx = 1920 + 960 - 360 = 2520.
        int bx = -_vx + (GetSystemMetrics(SM_CXSCREEN) / 2) - (barW / 2);
        int by = -_vy + GetSystemMetrics(SM_CYSCREEN) - (int)(150 * _scale);
        _barRect = new RECT { Left = bx, Top = by, Right = bx + barW, Bottom = by + barH };
        // The DONE button sits 14 px (scaled) from the bar's right edge. With barW 720 it spans
        // bx+536 to bx+706, and with barH 128 it starts 40 px down so it is centred vertically.
        int doneW = (int)(170 * _scale), doneH = (int)(48 * _scale), doneInset = (int)(14 * _scale);
        int doneTop = by + (barH - doneH) / 2;
        _doneRect = new RECT { Left = bx + barW - doneInset - doneW, Top = doneTop, Right = bx + barW - doneInset, Bottom = doneTop + doneH };
    }

    private bool Open(Mode mode)
    {
        EnsureClass();
        // Both overlays cover the whole virtual screen, and all later hit tests and painting use
        // coordinates relative to this origin.
        _vx = GetSystemMetrics(SM_XVIRTUALSCREEN);
        _vy = GetSystemMetrics(SM_YVIRTUALSCREEN);
        _vw = GetSystemMetrics(SM_CXVIRTUALSCREEN);
        _vh = GetSystemMetrics(SM_CYVIRTUALSCREEN);
        _scale = GetDpiForSystem() / 96.0;
        _mode = mode;
        ComputeBar(mode);
        _hoverDone = false;
        _dragging = _shown = false;
        // Set before the windows are created, so creation-time messages already reach
        // HandleMessage; with _dim still 0 they fall through to DefWindowProcW.
        s_active = this;

        var hInst = GetModuleHandleW(null);
        // Only this window takes focus and input; every mouse and key handler checks for it.
        _dim = CreateWindowExW(WS_EX_LAYERED | WS_EX_TOOLWINDOW | WS_EX_TOPMOST,
            ClassName, "WindowThis Selection", WS_POPUP, _vx, _vy, _vw, _vh, 0, 0, hInst, 0);
        // WS_EX_TRANSPARENT on a layered window makes it click-through, so the crisp layer never
        // steals mouse input from the dim window beneath.
        _crisp = CreateWindowExW(WS_EX_LAYERED | WS_EX_TOOLWINDOW | WS_EX_TOPMOST | WS_EX_TRANSPARENT | WS_EX_NOACTIVATE,
            ClassName, "WindowThis Selection Outline", WS_POPUP, _vx, _vy, _vw, _vh, 0, 0, hInst, 0);
        // If either creation failed, whichever window exists is destroyed and the instance goes
        // back to idle before false is returned.
        if (_dim == 0 || _crisp == 0)
        {
            if (_dim != 0) DestroyWindow(_dim);
            if (_crisp != 0) DestroyWindow(_crisp);
            _dim = _crisp = 0; _mode = Mode.None; s_active = null;
            return false;
        }

        // Region: only the kept area is see-through. Window combine: a lighter, uniform dim
        // over everything.
        if (mode == Mode.Region)
            SetLayeredWindowAttributes(_dim, KeyColor, 120, LWA_COLORKEY | LWA_ALPHA);
        else
            SetLayeredWindowAttributes(_dim, 0, 70, LWA_ALPHA);
        // Full opacity with a colour key means only pixels painted in a colour other than magenta
        // show, and they show at full strength.
        SetLayeredWindowAttributes(_crisp, KeyColor, 255, LWA_COLORKEY);
        // Each surface is a full virtual-screen bitmap, so the paint code draws in client
        // coordinates without translation.
        _dimSurface = Surface.Create(_dim, _vw, _vh);
        _crispSurface = Surface.Create(_crisp, _vw, _vh);

        // Our own chrome must never appear in a screenshot.
        ExcludeFromCapture(_dim);
        ExcludeFromCapture(_crisp);

        ShowWindow(_dim, SW_SHOW);
        SetWindowPos(_dim, HWND_TOPMOST, _vx, _vy, _vw, _vh, SWP_SHOWWINDOW);
        ShowWindow(_crisp, SW_SHOWNOACTIVATE);
        SetWindowPos(_crisp, HWND_TOPMOST, _vx, _vy, _vw, _vh, SWP_NOACTIVATE | SWP_SHOWWINDOW);
        // The dim window must be foreground and focused, or key messages would not reach
        // HandleRegionMessage or HandlePickMessage.
        SetForegroundWindow(_dim);
        SetFocus(_dim);
        // Set only after showing, because activation changes during ShowWindow or
        // SetForegroundWindow would otherwise trip the deactivation cancel in WM_ACTIVATE.
        _shown = true;

        // Window combine: start hovering the first included window, else the topmost pickable one.
        if (mode == Mode.Windows)
        {
            // Starts on the first already-picked window, so keyboard cycling continues from it;
            // otherwise it starts on the topmost pickable one.
            RefreshPickableCycle();
            if (_picked.Count > 0)
            {
                _hover = _picked[0];
                SyncCycleIndexToHover();
            }
            else if (_pickableCycle.Count > 0) { _cycleIndex = 0; _hover = _pickableCycle[0]; }
        }
        // Both windows are invalidated at the end, so the first paint already reflects the chosen
        // mode and hover.
        InvalidateRect(_dim, 0, false);
        InvalidateRect(_crisp, 0, false);
        return true;
    }

    private static void EnsureClass()
    {
        if (s_registered) return;
        // The delegate is stored before registration; later sessions skip all of this because of
        // s_registered.
        s_proc = StaticWndProc;
        var wc = new WNDCLASSEX
        {
            cbSize = Marshal.SizeOf<WNDCLASSEX>(),
            lpfnWndProc = s_proc,
            hInstance = GetModuleHandleW(null),
            hCursor = LoadCursorW(0, IDC_CROSS),
            lpszClassName = ClassName
        };
        // RegisterClassExW returns zero on failure, and the Win32 error code is put in the
        // exception message.
        if (RegisterClassExW(ref wc) == 0)
            throw new InvalidOperationException("RegisterClassEx failed: " + Marshal.GetLastWin32Error());
        s_registered = true;
    }

    private static nint StaticWndProc(nint hwnd, uint msg, nint wParam, nint lParam)
    {
        // While no session is active, or during the window between two sessions, messages get
        // default handling.
        var inst = s_active;
        return inst is null ? DefWindowProcW(hwnd, msg, wParam, lParam) : inst.HandleMessage(hwnd, msg, wParam, lParam);
    }

    // Sign-extend: screen coordinates are signed 16-bit (multi-monitor can be negative).
    private static int LoX(nint l) => (short)(l.ToInt64() & 0xFFFF);
    /// <summary>
    /// Casting to short sign-extends each 16-bit half; a low word of 0xFFF6 gives -10 instead of
    /// 65526.
    /// </summary>
    private static int HiY(nint l) => (short)((l.ToInt64() >> 16) & 0xFFFF);

    private nint HandleMessage(nint hwnd, uint msg, nint wParam, nint lParam)
    {
        switch (msg)
        {
            // Returning nonzero skips background erasing; the paint handlers overwrite the whole
            // client area from their surfaces, so erasing would only add flicker.
            case WM_ERASEBKGND: return 1;
            case WM_SETCURSOR:
                // Pick mode uses a hand cursor over windows / the DONE button and an arrow elsewhere; region mode uses crosshair.
                SetCursor(LoadCursorW(0, _mode == Mode.Windows ? (_hover != 0 || _hoverDone ? IDC_HAND : IDC_ARROW) : IDC_CROSS));
                return 1;
            // Both windows share this class and procedure, so the handle decides which surface is
            // painted.
            case WM_PAINT:
                if (hwnd == _crisp) PaintCrisp(hwnd); else PaintDim(hwnd);
                return 0;
            default:
                // Input and activation handling is limited to the dim window; the crisp window
                // only paints.
                if (hwnd != _dim) return DefWindowProcW(hwnd, msg, wParam, lParam);
                return _mode == Mode.Windows ? HandlePickMessage(hwnd, msg, wParam, lParam) : HandleRegionMessage(hwnd, msg, wParam, lParam);
        }
    }

    private nint HandleRegionMessage(nint hwnd, uint msg, nint wParam, nint lParam)
    {
        switch (msg)
        {
            case WM_LBUTTONDOWN:
                // Starting and current points are set equal, so the rectangle begins empty and
                // CurrentRect normalises any drag direction later.
                _dragStartX = _dragX = LoX(lParam); _dragStartY = _dragY = HiY(lParam);
                // Capture keeps mouse moves and the release coming to this window even if the
                // cursor leaves it.
                _dragging = true; SetCapture(hwnd); Invalidate(); return 0;
            case WM_MOUSEMOVE:
                // Moves without a button press fall through to default handling.
                if (!_dragging) break;
                UpdateDragPoint(LoX(lParam), HiY(lParam));
                Invalidate(); return 0;
            case WM_LBUTTONUP:
                if (!_dragging) break;
                UpdateDragPoint(LoX(lParam), HiY(lParam));
                _dragging = false; ReleaseCapture();
                var rect = CurrentRect();
                int w = rect.Right - rect.Left, h = rect.Bottom - rect.Top;
                // A selection narrower or shorter than 8 px counts as a click and ends the session
                // with null.
                if (w < 8 || h < 8) FinishRegion(null);
                else FinishRegion(new CaptureRegion(rect.Left + _vx, rect.Top + _vy, w, h));
                return 0;
            case WM_RBUTTONDOWN:
                Cancel(); return 0;
            case WM_KEYDOWN:
                if ((int)wParam == 27) { Cancel(); return 0; }
                break;
            case WM_ACTIVATE:
                // A low word of zero in WM_ACTIVATE means the overlay is losing activation, for
                // example by switching apps; once shown, that cancels the session.
                if (_shown && ((long)wParam & 0xFFFF) == 0) { Cancel(); return 0; }
                break;
        }
        return DefWindowProcW(hwnd, msg, wParam, lParam);
    }

    private void RefreshPickableCycle()
    {
        // The list is re-read each time because windows may have opened, closed or moved since the
        // last snapshot.
        _pickableCycle = WindowEnumerator.ListPickableTopDown();
        // Clamps a stale index when the list shrank; with an empty list this gives -1.
        if (_cycleIndex >= _pickableCycle.Count)
            _cycleIndex = _pickableCycle.Count - 1;
    }

    private void CyclePickable(int delta)
    {
        RefreshPickableCycle();
        if (_pickableCycle.Count == 0)
        {
            _hover = 0;
            InvalidateRect(_crisp, 0, false);
            return;
        }

        // With no current index, forward starts at the top and backward starts at the bottom.
        if (_cycleIndex < 0)
            _cycleIndex = delta > 0 ? 0 : _pickableCycle.Count - 1;
        else
            _cycleIndex = (_cycleIndex + delta + _pickableCycle.Count) % _pickableCycle.Count;

        _hover = _pickableCycle[_cycleIndex];
        // Keyboard cycling clears any DONE-button hover state set earlier by the mouse.
        _hoverDone = false;
        InvalidateRect(_crisp, 0, false);
    }

    private void SyncCycleIndexToHover()
    {
        if (_hover == 0) { _cycleIndex = -1; return; }
        RefreshPickableCycle();
        // IndexOf returns -1 when the hovered window is not in the fresh list, which the cycle
        // code treats as having no position.
        _cycleIndex = _pickableCycle.IndexOf(_hover);
    }

    private void ToggleHoverPick()
    {
        if (_hover == 0) return;
        // Remove returning false means the window was not picked, so the same call adds it; one
        // handler toggles both ways.
        if (!_picked.Remove(_hover)) _picked.Add(_hover);
        _combineOverFreeLimit = IsPickedUnionOverFreeLimit();
        InvalidateRect(_crisp, 0, false);
    }

    private nint HandlePickMessage(nint hwnd, uint msg, nint wParam, nint lParam)
    {
        switch (msg)
        {
            case WM_MOUSEMOVE:
            {
                int cx = LoX(lParam), cy = HiY(lParam);
                bool onBar = InRect(_barRect, cx, cy);
                bool onDone = CanCompletePick() && InRect(_doneRect, cx, cy);
                // Hover is suppressed over the bar so no window outline appears behind it; hit
                // testing needs screen coordinates, hence the offset.
                nint next = onBar ? 0 : WindowEnumerator.PickableWindowAt(cx + _vx, cy + _vy);
                // Only repaints and resyncs when the hovered window or the DONE-hover state
                // actually changed, so ordinary mouse moves stay cheap.
                if (next != _hover || onDone != _hoverDone)
                {
                    _hover = next; _hoverDone = onDone; SyncCycleIndexToHover(); InvalidateRect(_crisp, 0, false);
                }
                return 0;
            }
            case WM_LBUTTONDOWN:
            {
                int cx = LoX(lParam), cy = HiY(lParam);
                if (InRect(_barRect, cx, cy))
                {
                    // Clicks anywhere on the bar are swallowed, but only a click inside the DONE
                    // button with at least one pick finishes.
                    if (_picked.Count > 0 && InRect(_doneRect, cx, cy)) TryFinishPick();
                    return 0;
                }
                if (_hover != 0)
                {
                    // Same toggle-and-recheck sequence as ToggleHoverPick, applied to the window
                    // under the pointer.
                    if (!_picked.Remove(_hover)) _picked.Add(_hover);
                    _combineOverFreeLimit = IsPickedUnionOverFreeLimit();
                    InvalidateRect(_crisp, 0, false);
                }
                return 0;
            }
            case WM_RBUTTONDOWN: Cancel(); return 0;
            case WM_KEYDOWN:
                // With no picks this key is swallowed without finishing.
                if ((int)wParam == 13) { if (_picked.Count > 0) TryFinishPick(); return 0; }
                if ((int)wParam == 9)
                {
                    // The high bit of GetAsyncKeyState is set while key 0x10 is held down, which
                    // reverses the cycling direction.
                    CyclePickable((GetAsyncKeyState(0x10) & 0x8000) != 0 ? -1 : 1);
                    return 0;
                }
                if ((int)wParam is 0x27 or 0x28)
                {
                    CyclePickable(1);
                    return 0;
                }
                if ((int)wParam is 0x25 or 0x26)
                {
                    CyclePickable(-1);
                    return 0;
                }
                if ((int)wParam == 0x20)
                {
                    ToggleHoverPick();
                    return 0;
                }
                if ((int)wParam == 27) { Cancel(); return 0; }
                break;
            case WM_ACTIVATE:
                // Same deactivation rule as region mode: losing activation after the overlay is
                // shown cancels the pick.
                if (_shown && ((long)wParam & 0xFFFF) == 0) { Cancel(); return 0; }
                break;
        }
        return DefWindowProcW(hwnd, msg, wParam, lParam);
    }

    private void Invalidate()
    {
        // Both layers are repainted because the drag changes the dim cut-out and the crisp marquee
        // together.
        InvalidateRect(_dim, 0, false);
        InvalidateRect(_crisp, 0, false);
    }

    /// <summary>
    /// Normalises the drag, so dragging up or left still gives Left &lt;= Right and Top &lt;=
    /// Bottom.
    /// </summary>
    private RECT CurrentRect() => new()
    {
        Left = Math.Min(_dragStartX, _dragX), Top = Math.Min(_dragStartY, _dragY),
        Right = Math.Max(_dragStartX, _dragX), Bottom = Math.Max(_dragStartY, _dragY)
    };

    /// <summary>Applies the raw mouse coords without clamping.</summary>
    private void UpdateDragPoint(int rawX, int rawY)
    {
        _dragX = rawX;
        _dragY = rawY;
    }

    private static void FillR(nint dc, int l, int t, int r, int b, nint brush)
    {
        var rc = new RECT { Left = l, Top = t, Right = r, Bottom = b };
        FillRect(dc, ref rc, brush);
    }

    // Dashed rectangle outline.
    private static void DashRect(nint dc, int l, int t, int r, int b, int th, int dash, int gap, nint brush)
    {
        // Top & bottom dashes
        for (int x = l; x < r; x += dash + gap)
        {
            // The last dash is clipped at the edge. With l = 0, r = 20, dash 8 and gap 6, the
            // dashes cover 0..8 and 14..20.
            int w = Math.Min(x + dash, r) - x;
            FillR(dc, x, t, x + w, t + th, brush);
            FillR(dc, x, b - th, x + w, b, brush);
        }
        for (int y = t; y < b; y += dash + gap)
        {
            int h = Math.Min(y + dash, b) - y;
            FillR(dc, l, y, l + th, y + h, brush);
            FillR(dc, r - th, y, r, y + h, brush);
        }
    }

    private static void FrameR(nint dc, int l, int t, int r, int b, int th, nint brush)
    {
        // The four strips lie inside the rectangle, so the frame's thickness grows inward.
        FillR(dc, l, t, r, t + th, brush);
        FillR(dc, l, b - th, r, b, brush);
        FillR(dc, l, t, l + th, b, brush);
        FillR(dc, r - th, t, r, b, brush);
    }

    private void PaintDim(nint hwnd)
    {
        nint dc = BeginPaint(hwnd, out var ps);
        if (_dimSurface is { Dc: not 0 } s)
        {
            // Black at the window's alpha is what dims the desktop; in window-pick mode it is the
            // whole effect.
            nint bg = CreateSolidBrush(0x00000000);
            FillR(s.Dc, 0, 0, _vw, _vh, bg);
            DeleteObject(bg);
            // Region-capture mode keeps its magenta cut-out here.
            if (_mode == Mode.Region && _dragging)
            {
                var r = CurrentRect();
                nint key = CreateSolidBrush(KeyColor);
                FillRect(s.Dc, ref r, key);
                DeleteObject(key);
            }
            // The finished frame is copied in one blit from the memory surface to avoid flicker.
            BitBlt(dc, 0, 0, _vw, _vh, s.Dc, 0, 0, SRCCOPY);
        }
        EndPaint(hwnd, ref ps);
    }

    private void PaintCrisp(nint hwnd)
    {
        nint dc = BeginPaint(hwnd, out var ps);
        if (_crispSurface is { Dc: not 0 } s)
        {
            nint hdc = s.Dc;
            nint key = CreateSolidBrush(KeyColor);
            nint white = CreateSolidBrush(White);
            nint accent = CreateSolidBrush(AccentColor);
            nint hover = CreateSolidBrush(HoverColor);
            // Starts from all-magenta, so everything not painted below stays invisible on the
            // colour-keyed crisp layer.
            FillR(hdc, 0, 0, _vw, _vh, key);
            if (_mode == Mode.Region)
            {
                if (_dragging)
                {
                    PaintDragSelection(hdc, white, accent);
                    DrawDragSizeLabel(hdc);
                }
                DrawHintPill(hdc, white, Strings.Region_DragHint, Strings.Region_EscHint);
            }
            else
            {
                PaintPickedWindows(hdc, white, accent, hover);
                DrawPickBar(hdc, white, accent);
            }
            // The brushes are created for this paint only and deleted before the blit, so no GDI
            // objects accumulate across repaints.
            DeleteObject(key); DeleteObject(white); DeleteObject(accent); DeleteObject(hover);
            BitBlt(dc, 0, 0, _vw, _vh, hdc, 0, 0, SRCCOPY);
        }
        EndPaint(hwnd, ref ps);
    }

    /// <summary>Live marquee selection with drag handles.</summary>
    private void PaintDragSelection(nint dc, nint white, nint accent)
    {
        var r = CurrentRect();
        // Border thickness is at least 2 px. At scale 1.5 it rounds to 3, giving an outset of 4
        // px.
        int th = Math.Max(2, (int)Math.Round(2 * _scale));
        int outset = th + 1; // marquee sits just outside the captured rectangle
        // The marquee is pushed outward, so its pixels never overlap the magenta cut-out that
        // marks the kept area.
        int L = r.Left - outset, T = r.Top - outset, R = r.Right + outset, B = r.Bottom + outset;

        DashRect(dc, L, T, R, B, th, (int)(8 * _scale), (int)(6 * _scale), white);

        int handleSize = (int)Math.Round(10 * _scale);
        int outline = Math.Max(2, (int)Math.Round(2 * _scale));
        int midX = (L + R) / 2, midY = (T + B) / 2;
        var handles = new List<(int x, int y)> { (L, T), (R, T), (L, B), (R, B) };
        // Midpoint handles appear only once the marquee is wider or taller than 60 px (scaled), so
        // they don't crowd the corner handles.
        if (R - L > 60 * _scale) { handles.Add((midX, T)); handles.Add((midX, B)); }
        if (B - T > 60 * _scale) { handles.Add((L, midY)); handles.Add((R, midY)); }
        foreach (var (hx, hy) in handles)
        {
            // An accent square is drawn first and a smaller white square over it, which leaves an
            // accent outline of width outline.
            FillR(dc, hx - handleSize / 2 - outline, hy - handleSize / 2 - outline, hx + handleSize / 2 + outline, hy + handleSize / 2 + outline, accent);
            FillR(dc, hx - handleSize / 2, hy - handleSize / 2, hx + handleSize / 2, hy + handleSize / 2, white);
        }
    }

    private void DrawDragSizeLabel(nint dc)
    {
        var rect = CurrentRect();
        // Converted to screen coordinates because the measurer works with screen regions; the pill
        // itself is anchored in client coordinates.
        var region = new CaptureRegion(rect.Left + _vx, rect.Top + _vy, rect.Right - rect.Left, rect.Bottom - rect.Top);
        // Uses the same 8 px threshold as the mouse-up handler, so no size is shown for a drag
        // that would be discarded.
        if (region.Width < 8 || region.Height < 8) return;
        var size = ViewSizeMeasurer.Measure(region);
        DrawSizePill(dc, rect.Left, rect.Top, SelectionFeedback.FormatDimensions(size));
    }

    private bool IsPickedUnionOverFreeLimit()
    {
        // Only the Free edition is limited; other editions never see the warning.
        if (EntitlementService.Instance.Edition != Edition.Free) return false;
        if (!TryGetPickedUnion(out var region)) return false;
        return SelectionFeedback.IsOverFreeLimit(
            ViewSizeMeasurer.Measure(region), EntitlementService.Instance.Current);
    }

    private bool CanCompletePick() => _picked.Count > 0;

    private void TryFinishPick()
    {
        if (CanCompletePick())
        {
            FinishPick(new List<nint>(_picked));
            return;
        }

        // Sets the warning flag and repaints instead of finishing when completion isn't allowed.
        _combineOverFreeLimit = true;
        InvalidateRect(_crisp, 0, false);
    }

    private bool TryGetPickedUnion(out CaptureRegion region)
    {
        region = default;
        if (_picked.Count == 0) return false;
        // Takes the bounding box of every picked window whose bounds can be read; windows whose
        // lookup fails are skipped.
        int minL = int.MaxValue, minT = int.MaxValue, maxR = int.MinValue, maxB = int.MinValue;
        foreach (var h in _picked)
        {
            if (!WindowEnumerator.TryGetBounds(h, out var b)) continue;
            minL = Math.Min(minL, b.Left); minT = Math.Min(minT, b.Top);
            maxR = Math.Max(maxR, b.Right); maxB = Math.Max(maxB, b.Bottom);
        }
        // The same under-8-px rule as region selection, so a degenerate union counts as no region.
        if (maxR - minL < 8 || maxB - minT < 8) return false;
        region = new CaptureRegion(minL, minT, maxR - minL, maxB - minT);
        return true;
    }

    /// <summary>Rounded pill with the measured dimensions, drawn on the crisp layer.</summary>
    private void DrawSizePill(nint dc, int anchorClientX, int anchorClientY, string sizeLine)
    {
        int pad = (int)(12 * _scale), padY = (int)(8 * _scale), fontPx = (int)(16 * _scale);
        nint font = CreateFontW(-fontPx, 0, 0, 0, 600, 0, 0, 0, DEFAULT_CHARSET, 0, 0, CLEARTYPE_QUALITY, 0, "Segoe UI");
        nint oldFont = SelectObject(dc, font);
        SetBkMode(dc, TRANSPARENT);

        // Width is a per-character estimate rather than a text measurement, with a floor of 100 px
        // (scaled).
        int labelW = (int)(sizeLine.Length * 8.5 * _scale) + pad * 2;
        labelW = Math.Max(labelW, (int)(100 * _scale));
        int labelH = padY * 2 + fontPx;
        int px = anchorClientX;
        int py = anchorClientY - labelH - (int)(10 * _scale);
        // When the pill would go above the top margin, it flips below the anchor instead.
        if (py < (int)(6 * _scale)) py = anchorClientY + (int)(14 * _scale);
        // Clamps the pill within a 6 px margin of the overlay; the Math.Max keeps the upper bound
        // from dropping below the lower one when the pill is wider than the screen.
        px = Math.Clamp(px, (int)(6 * _scale), Math.Max((int)(6 * _scale), _vw - labelW - (int)(6 * _scale)));
        py = Math.Clamp(py, (int)(6 * _scale), Math.Max((int)(6 * _scale), _vh - labelH - (int)(6 * _scale)));

        nint bg = CreateSolidBrush(0x002B2B2B);
        nint oldBrush = SelectObject(dc, bg);
        // A null pen makes RoundRect fill without drawing an outline.
        nint oldPen = SelectObject(dc, GetStockObject(NULL_PEN));
        int rad = (int)(10 * _scale);
        RoundRect(dc, px, py, px + labelW, py + labelH, rad, rad);
        SelectObject(dc, oldPen);
        SelectObject(dc, oldBrush);
        DeleteObject(bg);

        SetTextColor(dc, White);
        TextOutW(dc, px + pad, py + padY, sizeLine, sizeLine.Length);
        SelectObject(dc, oldFont);
        DeleteObject(font);
    }

    /// <summary>Numbered outlines around each window already added to the combined capture, plus the hover outline.</summary>
    private void PaintPickedWindows(nint dc, nint white, nint accent, nint hover)
    {
        int frameThick = Math.Max(3, (int)Math.Round(4 * _scale));

        // Only a hovered window that is not already picked gets the lighter outline; picked
        // windows get the numbered accent frame below.
        if (_hover != 0 && !_picked.Contains(_hover) && WindowEnumerator.TryGetBounds(_hover, out var hb))
            FrameR(dc, hb.Left - _vx, hb.Top - _vy, hb.Right - _vx, hb.Bottom - _vy, Math.Max(2, frameThick - 1), hover);

        nint numFont = CreateFontW(-(int)(15 * _scale), 0, 0, 0, 700, 0, 0, 0, DEFAULT_CHARSET, 0, 0, CLEARTYPE_QUALITY, 0, "Segoe UI");
        nint oldFont = SelectObject(dc, numFont);
        SetBkMode(dc, TRANSPARENT);
        SetTextColor(dc, White);
        // Badges are numbered from 1 in pick order; windows whose bounds cannot be read are
        // skipped but still use up their number.
        for (int i = 0; i < _picked.Count; i++)
        {
            if (!WindowEnumerator.TryGetBounds(_picked[i], out var b)) continue;
            int l = b.Left - _vx, t = b.Top - _vy;
            FrameR(dc, l, t, b.Right - _vx, b.Bottom - _vy, frameThick, accent);
            int badge = (int)(26 * _scale);
            FillR(dc, l + frameThick, t + frameThick, l + frameThick + badge, t + frameThick + badge, accent);
            string num = (i + 1).ToString();
            // Centres the number using an estimate of 9 px (scaled) per digit rather than
            // measuring the text.
            TextOutW(dc, l + frameThick + (badge - (int)(9 * _scale) * num.Length) / 2, t + frameThick + (int)(4 * _scale), num, num.Length);
        }
        SelectObject(dc, oldFont);
        DeleteObject(numFont);
    }

    private static void DrawWrappedText(nint dc, string text, RECT area, uint color, uint format = DT_WORDBREAK | DT_NOPREFIX)
    {
        SetTextColor(dc, color);
        SetBkMode(dc, TRANSPARENT);
        // DT_WORDBREAK wraps inside area and DT_NOPREFIX prints ampersands literally.
        DrawTextW(dc, text, text.Length, ref area, format);
    }

    private void DrawPickBar(nint dc, nint white, nint accent)
    {
        int count = _picked.Count;
        var bar = _barRect;
        var donebtn = _doneRect;
        bool canComplete = CanCompletePick();
        double sc = _scale;

        // Solid dark bar with a thin grey border.
        nint barBr = CreateSolidBrush(0x00121212);
        // The bar is filled as a plain rectangle, then drawn rounded with the same brush and
        // framed with a thin border.
        FillR(dc, bar.Left, bar.Top, bar.Right, bar.Bottom, barBr);
        nint oldPen = SelectObject(dc, GetStockObject(NULL_PEN));
        nint oldBrush = SelectObject(dc, barBr);
        int rad = (int)(16 * sc);
        RoundRect(dc, bar.Left, bar.Top, bar.Right, bar.Bottom, rad, rad);
        nint borderBrush = CreateSolidBrush(0x00404040);
        FrameR(dc, bar.Left, bar.Top, bar.Right, bar.Bottom, Math.Max(1, (int)sc), borderBrush);
        DeleteObject(borderBrush);
        SelectObject(dc, oldPen); SelectObject(dc, oldBrush); DeleteObject(barBr);

        // DONE button: grey when disabled, lighter blue on hover, accent otherwise.
        nint bg = CreateSolidBrush(
            !canComplete ? 0x00555555 : (_hoverDone ? 0x00FF8A3D : AccentColor));
        // The old pen and brush saved before the bar are still the ones restored after the button.
        SelectObject(dc, bg);
        int bRad = (int)(14 * sc);
        RoundRect(dc, donebtn.Left, donebtn.Top, donebtn.Right, donebtn.Bottom, bRad, bRad);
        SelectObject(dc, oldPen); SelectObject(dc, oldBrush); DeleteObject(bg);

        nint fBold = CreateFontW(-(int)(19 * sc), 0, 0, 0, 700, 0, 0, 0, DEFAULT_CHARSET, 0, 0, CLEARTYPE_QUALITY, 0, "Segoe UI");
        nint fMeta = CreateFontW(-(int)(15 * sc), 0, 0, 0, 600, 0, 0, 0, DEFAULT_CHARSET, 0, 0, CLEARTYPE_QUALITY, 0, "Segoe UI");
        nint fHint = CreateFontW(-(int)(14 * sc), 0, 0, 0, 400, 0, 0, 0, DEFAULT_CHARSET, 0, 0, CLEARTYPE_QUALITY, 0, "Segoe UI");
        nint oldFont = SelectObject(dc, fBold);
        SetBkMode(dc, TRANSPARENT);

        // mix status — wraps within the left column (before the DONE button)
        int leftPad = (int)(20 * sc);
        // Text columns stop 12 px (scaled) left of the DONE button so wrapped text never runs
        // under it.
        int leftRight = donebtn.Left - (int)(12 * sc);
        var statusRect = new RECT { Left = bar.Left + leftPad, Top = bar.Top + (int)(10 * sc), Right = leftRight, Bottom = bar.Bottom - (int)(8 * sc) };
        // The plural suffix is passed as a format argument: empty for one window, "s" otherwise.
        string status = count == 0
            ? Strings.Picker_ClickWindows
            : string.Format(Strings.Picker_WindowsPickedFormat, count, count == 1 ? "" : "s");
        DrawWrappedText(dc, status, statusRect with { Bottom = statusRect.Top + (int)(24 * sc) }, White);

        // combined capture size (above the hint line)
        var metaRect = new RECT { Left = bar.Left + leftPad, Top = statusRect.Top + (int)(26 * sc), Right = leftRight, Bottom = statusRect.Bottom - (int)(18 * sc) };
        if (count > 0 && TryGetPickedUnion(out var bounds))
        {
            SelectObject(dc, fMeta);
            var size = ViewSizeMeasurer.Measure(bounds);
            string dims = SelectionFeedback.FormatDimensions(size);
            DrawWrappedText(dc, dims, metaRect with { Bottom = metaRect.Top + (int)(22 * sc) }, White);

            // Shows the warning if the cached flag is set or a fresh check finds the union too
            // large.
            if (_combineOverFreeLimit || IsPickedUnionOverFreeLimit())
            {
                SelectObject(dc, fHint);
                var warnRect = new RECT
                {
                    Left = bar.Left + leftPad,
                    Top = metaRect.Top + (int)(24 * sc),
                    Right = leftRight,
                    Bottom = metaRect.Bottom
                };
                DrawWrappedText(dc, "Too large for WindowThis Free. Remove a window to continue.", warnRect, 0x00B0B0B0);
            }
        }

        // hint pinned to bar's lower edge (two-line wrap for longer lines)
        SelectObject(dc, fHint);
        // The hint is placed from the bar's bottom edge, so it stays put whether or not the size
        // and warning lines appear.
        var hintRect = new RECT
        {
            Left = bar.Left + leftPad,
            Top = bar.Bottom - (int)(28 * sc),
            Right = leftRight,
            Bottom = bar.Bottom - (int)(6 * sc)
        };
        string hint = count == 0 ? Strings.Picker_HintNone : Strings.Picker_HintSome;
        DrawWrappedText(dc, hint, hintRect, 0x00D0D0D0);

        // DONE text
        SelectObject(dc, fBold);
        SetTextColor(dc, canComplete ? White : 0x00999999);
        // Chooses the label for the DONE button from the pick count and whether the pick can be
        // completed.
        string done = count == 0
            ? Strings.Picker_Done
            : (canComplete ? Strings.Picker_DoneEnter : Strings.Picker_Done);
        // Centres the label using an estimated 9.6 px (scaled) per character.
        int tx = donebtn.Left + (int)((donebtn.Right - donebtn.Left - done.Length * (9.6 * sc)) / 2);
        TextOutW(dc, tx, donebtn.Top + (int)(14 * sc), done, done.Length);

        SelectObject(dc, oldFont);
        DeleteObject(fBold); DeleteObject(fMeta); DeleteObject(fHint);
    }

    /// <summary>
    /// A floating key-hint pill near the bottom of the primary screen, used by the region marquee.
    /// </summary>
    private void DrawHintPill(nint dc, nint white, string line1, string line2, bool emphasizeStatus = false)
    {
        int labelW = emphasizeStatus ? (int)(520 * _scale) : (int)(300 * _scale);
        int labelH = emphasizeStatus ? (int)(68 * _scale) : (int)(54 * _scale);
        // Uses the same primary-screen centring as ComputeBar, but sits 130 px (scaled) above the
        // bottom instead of 150.
        int px = -_vx + (GetSystemMetrics(SM_CXSCREEN) / 2) - (labelW / 2);
        int py = -_vy + GetSystemMetrics(SM_CYSCREEN) - (int)(130 * _scale);
        nint bg = CreateSolidBrush(0x002B2B2B);
        nint oldBrush = SelectObject(dc, bg);
        nint oldPen = SelectObject(dc, GetStockObject(NULL_PEN));
        int rad = (int)(14 * _scale);
        RoundRect(dc, px, py, px + labelW, py + labelH, rad, rad);
        SelectObject(dc, oldPen); SelectObject(dc, oldBrush); DeleteObject(bg);

        // small dashed square, echoing the marquee
        int tick = (int)(20 * _scale);
        int ix = px + (int)(16 * _scale);
        int iy = py + (labelH - tick) / 2;
        DashRect(dc, ix, iy, ix + tick, iy + tick,
            Math.Max(1, (int)_scale), (int)(3 * _scale), (int)(2 * _scale), white);

        nint font = CreateFontW(-(int)(15 * _scale), 0, 0, 0, 400, 0, 0, 0, DEFAULT_CHARSET, 0, 0, CLEARTYPE_QUALITY, 0, "Segoe UI");
        nint oldFont = SelectObject(dc, font);
        SetBkMode(dc, TRANSPARENT);
        SetTextColor(dc, White);
        int tx = px + (int)(52 * _scale);
        TextOutW(dc, tx, py + (int)(8 * _scale), line1, line1.Length);
        // The second line is drawn in a dimmer grey unless emphasizeStatus asks for the green
        // highlight.
        SetTextColor(dc, emphasizeStatus ? IncludedGreen : 0x00C8C8C8);
        TextOutW(dc, tx, py + (int)((emphasizeStatus ? 30 : 28) * _scale), line2, line2.Length);
        SelectObject(dc, oldFont);
        DeleteObject(font);
    }

    private void Cancel()
    {
        // Cancelling completes whichever task belongs to the current mode with null.
        if (_mode == Mode.Windows) FinishPick(null);
        else FinishRegion(null);
    }

    private void FinishRegion(CaptureRegion? result)
    {
        var t = _tcs;
        // Returns early when no task is pending, so repeated cancel or finish messages do nothing.
        if (t is null) return;
        // The task is detached before teardown, so any message re-entered during DestroyWindow
        // finds nothing to complete.
        _tcs = null;
        Teardown();
        // The result is set only after teardown, so continuations already see IsActive false and
        // can start a new session.
        t.SetResult(result);
    }

    private void FinishPick(List<nint>? result)
    {
        var t = _pickTcs;
        if (t is null) return;
        _pickTcs = null;
        Teardown();
        t.SetResult(result);
    }

    private void Teardown()
    {
        _shown = false;
        nint dim = _dim, crisp = _crisp;
        // Handles are cleared before destroying, so messages sent during DestroyWindow no longer
        // match _dim or _crisp and fall to default handling.
        _dim = _crisp = 0;
        _dimSurface?.Dispose(); _crispSurface?.Dispose();
        _dimSurface = _crispSurface = null;
        _mode = Mode.None;
        _hover = 0;
        // The crisp window is destroyed first and the dim window last; s_active is cleared only
        // afterwards, so destruction messages still route through HandleMessage.
        DestroyWindow(crisp); DestroyWindow(dim);
        s_active = null;
    }

    /// <summary>
    /// Half-open test: a point on the right or bottom edge is outside, matching how FillRect treats
    /// RECT.
    /// </summary>
    private static bool InRect(RECT r, int x, int y) => x >= r.Left && x < r.Right && y >= r.Top && y < r.Bottom;

    /// <summary>Off-screen memory DC + bitmap used for flicker-free double-buffered painting.</summary>
    private sealed class Surface
    {
        /// <summary>
        /// Old holds the bitmap that was selected into the memory DC at creation, so it can be put
        /// back before the DC's own bitmap is deleted.
        /// </summary>
        public nint Dc, Bitmap, Old;
        public static Surface Create(nint hwnd, int w, int h)
        {
            nint hdc = GetDC(hwnd);
            var s = new Surface { Dc = CreateCompatibleDC(hdc) };
            s.Bitmap = CreateCompatibleBitmap(hdc, w, h);
            // The new bitmap must be selected for drawing on Dc to land in it; the window DC is
            // only borrowed to make compatible objects and is released right away.
            s.Old = SelectObject(s.Dc, s.Bitmap);
            ReleaseDC(hwnd, hdc);
            return s;
        }
        public void Dispose()
        {
            // Dc is zeroed after release, so calling Dispose again does nothing.
            if (Dc == 0) return;
            SelectObject(Dc, Old);
            DeleteObject(Bitmap);
            DeleteDC(Dc);
            Dc = 0;
        }
    }

    private enum Mode
    {
        /// <summary>
        /// None means no session is open; IsActive and the Teardown reset both rely on it.
        /// </summary>
        None,
        Region,
        Windows
    }
}

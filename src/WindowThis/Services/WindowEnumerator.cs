using System.Diagnostics;
using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Models;

namespace WindowThis.Services;

/// <summary>
/// Top-level window queries for picking, tracking and compositing windows: bounds, visibility,
/// z-order, and the menus, drop-downs and dialogs that belong to tracked windows.
/// </summary>
public static class WindowEnumerator
{
    /// <summary>Popups drawn by the system or common controls: menus, drop-down lists, tooltips.</summary>
    private static readonly HashSet<string> PopupClasses = new(StringComparer.Ordinal)
    {
        "#32768", "ComboLBox", "tooltips_class32", "DropDown", "Xaml_WindowedPopupClass"
    };

    private const string DialogClass = "#32770";

    private static readonly HashSet<string> ShellClasses = new(StringComparer.Ordinal)
    {
        "Progman", "WorkerW", "Shell_TrayWnd", "Shell_SecondaryTrayWnd"
    };

    /// <summary>How far a popup may lie from a tracked window and still belong to it.</summary>
    private const int NearMargin = 16;

    /// <summary>
    /// The window's visible bounds in screen pixels: the DWM frame without its drop shadow, or
    /// the window rectangle when DWM has none.
    /// </summary>
    public static bool TryGetBounds(nint hwnd, out NativeMethods.RECT rect)
    {
        if (NativeMethods.DwmGetWindowAttribute(hwnd, NativeMethods.DWMWA_EXTENDED_FRAME_BOUNDS,
                out rect, System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.RECT>()) == 0)
            return true;
        return NativeMethods.GetWindowRect(hwnd, out rect);
    }

    /// <summary>Visible, not minimized and not cloaked by DWM (e.g. on another virtual desktop).</summary>
    public static bool IsShown(nint hwnd) =>
        NativeMethods.IsWindowVisible(hwnd) && !NativeMethods.IsIconic(hwnd) && !IsCloaked(hwnd);

    private static bool IsCloaked(nint hwnd) =>
        NativeMethods.DwmGetWindowAttribute(hwnd, NativeMethods.DWMWA_CLOAKED, out int cloaked, sizeof(int)) == 0
        && cloaked != 0;

    /// <summary>A shown application window of another process that can be picked for Combine Windows.</summary>
    public static bool IsPickable(nint hwnd) => IsShown(hwnd) && IsAppWindow(hwnd);

    /// <summary>
    /// A visible (perhaps minimized or cloaked) top-level window of another process: not a tool
    /// window, not owned unless it is an app window, not empty, not the shell.
    /// </summary>
    private static bool IsAppWindow(nint hwnd)
    {
        if (!NativeMethods.IsWindowVisible(hwnd) || !IsTopLevel(hwnd) || IsOwnProcess(hwnd)) return false;
        int exStyle = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
        if ((exStyle & NativeMethods.WS_EX_TOOLWINDOW) != 0) return false;
        if (NativeMethods.GetWindow(hwnd, NativeMethods.GW_OWNER) != 0 &&
            (exStyle & NativeMethods.WS_EX_APPWINDOW) == 0) return false;
        if (!TryGetBounds(hwnd, out var r) || r.Right <= r.Left || r.Bottom <= r.Top) return false;
        return !ShellClasses.Contains(GetClassName(hwnd));
    }

    /// <summary>The topmost pickable window containing the screen point, or 0.</summary>
    public static nint PickableWindowAt(int x, int y)
    {
        foreach (var hwnd in ListPickableTopDown())
        {
            if (TryGetBounds(hwnd, out var r) && x >= r.Left && x < r.Right && y >= r.Top && y < r.Bottom)
                return hwnd;
        }
        return 0;
    }

    /// <summary>Pickable windows, topmost first.</summary>
    public static List<nint> ListPickableTopDown() => ListTopLevelTopDown().Where(IsPickable).ToList();

    /// <summary>
    /// App windows as the picker takes them, minimized and cloaked ones too (for saving and opening
    /// saved views), topmost first, with process name (without ".exe"), class and title; the
    /// z-order is the position in this list. Windows whose process has ended are left out.
    /// </summary>
    public static IReadOnlyList<WindowCandidate> ListCandidates()
    {
        var candidates = new List<WindowCandidate>();
        foreach (var hwnd in ListTopLevelTopDown().Where(IsAppWindow))
        {
            NativeMethods.GetWindowThreadProcessId(hwnd, out uint pid);
            string processName;
            try
            {
                using var process = Process.GetProcessById((int)pid);
                processName = process.ProcessName;
            }
            catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
            {
                continue;
            }
            candidates.Add(new WindowCandidate(hwnd, processName, GetClassName(hwnd), GetTitle(hwnd), candidates.Count));
        }
        return candidates;
    }

    /// <summary>The given windows ordered bottom-most first; windows no longer listed go first.</summary>
    public static IReadOnlyList<nint> OrderBackToFront(IEnumerable<nint> windows)
    {
        var topDown = ListTopLevelTopDown();
        var index = new Dictionary<nint, int>(topDown.Count);
        for (int i = 0; i < topDown.Count; i++)
            index[topDown[i]] = i;
        return windows.OrderByDescending(h => index.TryGetValue(h, out int i) ? i : int.MaxValue).ToList();
    }

    /// <summary>Bounds of a possible popup; false when it has no area.</summary>
    public static bool TryGetOwnedPopupBounds(nint hwnd, out NativeMethods.RECT rect) =>
        TryGetBounds(hwnd, out rect) && rect.Right > rect.Left && rect.Bottom > rect.Top;

    /// <summary>Menus, dialogs, drop-down lists and tooltips, by window class.</summary>
    public static bool IsMenuOrDialogClass(nint hwnd)
    {
        string cls = GetClassName(hwnd);
        return cls == DialogClass || PopupClasses.Contains(cls);
    }

    /// <summary>
    /// A top-level window (not a child control), so an owned toast, tooltip or drop-down changes
    /// the layout while child controls moving inside a tracked window do not.
    /// </summary>
    public static bool IsOwnedPopupWeTrackForLayout(nint hwnd) => IsTopLevel(hwnd);

    /// <summary>
    /// An unowned menu, drop-down or tooltip of another process that overlaps a tracked window
    /// or lies within a few pixels of one (a context menu opened at its edge).
    /// </summary>
    public static bool IsSystemPopupNearTracked(
        nint hwnd, NativeMethods.RECT popup, IReadOnlyList<NativeMethods.RECT> tracked) =>
        NativeMethods.GetWindow(hwnd, NativeMethods.GW_OWNER) == 0
        && PopupClasses.Contains(GetClassName(hwnd))
        && !IsOwnProcess(hwnd)
        && IsNearAny(popup, tracked);

    /// <summary>
    /// A popup that overlaps or adjoins a tracked window and does not cover a whole monitor, so a
    /// full-screen overlay never blows the capture area up.
    /// </summary>
    public static bool IsOwnedPopupForCapture(
        nint hwnd, NativeMethods.RECT popup, IReadOnlyList<NativeMethods.RECT> tracked)
    {
        if (!IsNearAny(popup, tracked)) return false;
        var region = new CaptureRegion(popup.Left, popup.Top, popup.Right - popup.Left, popup.Bottom - popup.Top);
        if (!MonitorMetrics.TryGetMonitorOf(region, out _, out var m)) return true;
        return popup.Right - popup.Left < m.Right - m.Left || popup.Bottom - popup.Top < m.Bottom - m.Top;
    }

    /// <summary>
    /// Shown menus, drop-down lists, tooltips and dialogs that belong to the composite windows (by
    /// owner or parent, or, except dialogs, by lying on or beside them), back to front, to paste
    /// from the desktop over the window layers.
    /// </summary>
    public static IReadOnlyList<nint> FindLiveCapturePopups(IReadOnlyList<nint> composite)
    {
        var anchors = new List<NativeMethods.RECT>();
        foreach (var hwnd in composite)
        {
            if (IsShown(hwnd) && TryGetBounds(hwnd, out var r))
                anchors.Add(r);
        }
        if (anchors.Count == 0) return Array.Empty<nint>();

        var popups = new List<nint>();
        foreach (var hwnd in ListTopLevelTopDown())
        {
            if (composite.Contains(hwnd) || !IsShown(hwnd)) continue;
            if (!IsMenuOrDialogClass(hwnd)) continue;
            if (!TryGetOwnedPopupBounds(hwnd, out var popup)) continue;
            if (!IsLinkedTo(hwnd, composite) && !IsSystemPopupNearTracked(hwnd, popup, anchors)) continue;
            if (IsOwnedPopupForCapture(hwnd, popup, anchors))
                popups.Add(hwnd);
        }
        // Enumeration is topmost first; reversed so later entries are pasted on top.
        popups.Reverse();
        return popups;
    }

    private static bool IsLinkedTo(nint hwnd, IReadOnlyList<nint> windows)
    {
        for (var owner = NativeMethods.GetWindow(hwnd, NativeMethods.GW_OWNER); owner != 0;
             owner = NativeMethods.GetWindow(owner, NativeMethods.GW_OWNER))
        {
            if (windows.Contains(owner)) return true;
        }
        for (var parent = NativeMethods.GetParent(hwnd); parent != 0; parent = NativeMethods.GetParent(parent))
        {
            if (windows.Contains(parent)) return true;
        }
        return false;
    }

    /// <summary>True when the rectangles overlap or are at most <see cref="NearMargin"/> apart.</summary>
    private static bool IsNearAny(NativeMethods.RECT popup, IReadOnlyList<NativeMethods.RECT> rects)
    {
        foreach (var r in rects)
        {
            if (popup.Left <= r.Right + NearMargin && popup.Right >= r.Left - NearMargin &&
                popup.Top <= r.Bottom + NearMargin && popup.Bottom >= r.Top - NearMargin)
                return true;
        }
        return false;
    }

    /// <summary>All top-level windows in z-order, topmost first (the order EnumWindows reports).</summary>
    private static List<nint> ListTopLevelTopDown()
    {
        var list = new List<nint>();
        NativeMethods.EnumWindows((hwnd, _) =>
        {
            list.Add(hwnd);
            return true;
        }, 0);
        return list;
    }

    private static bool IsTopLevel(nint hwnd) =>
        NativeMethods.GetAncestor(hwnd, NativeMethods.GA_PARENT) == NativeMethods.GetDesktopWindow();

    private static bool IsOwnProcess(nint hwnd)
    {
        NativeMethods.GetWindowThreadProcessId(hwnd, out uint pid);
        return pid == Environment.ProcessId;
    }

    private static string GetClassName(nint hwnd)
    {
        var buffer = new char[256];
        int length = NativeMethods.GetClassNameW(hwnd, buffer, buffer.Length);
        return new string(buffer, 0, Math.Max(0, length));
    }

    private static string GetTitle(nint hwnd)
    {
        int length = NativeMethods.GetWindowTextLengthW(hwnd);
        if (length <= 0) return "";
        var buffer = new char[length + 1];
        int copied = NativeMethods.GetWindowTextW(hwnd, buffer, buffer.Length);
        return new string(buffer, 0, Math.Max(0, copied));
    }
}

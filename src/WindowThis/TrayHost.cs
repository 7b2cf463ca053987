using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Services;

namespace WindowThis;

/// <summary>
/// Tray icon + context-menu host window. It is invisible (never shown; it just receives the tray
/// callback messages).
///
/// Hosting is hand-rolled with Shell_NotifyIconW + a window hook so no third‑party
/// tray library is needed. Explorer's rebuilt tray after a taskbar restart is handled via the
/// "TaskbarCreated" broadcast message.
/// </summary>
public sealed class TrayHost : Window
{
    /// <summary>
    /// Must match uCallbackMessage in BuildData, because WndProc only recognizes tray clicks by
    /// this value.
    /// </summary>
    private const uint CallbackMessage = 0x8001; // app msg (WM_APP + 1) for tray callbacks
    private readonly ContextMenu _menu;
    private readonly MenuItem _savedViewsRoot;

    /// <summary>"Select an Area" — selecting a screen region to record or crop (the primary action).</summary>
    public event Action? SelectAreaRequested;

    /// <summary>"Combine Windows…" — opens the combine picker (live windows and/or screen areas).</summary>
    public event Action? PickWindowsRequested;

    /// <summary>Main window open requested (click on the tray icon or "Open WindowThis").</summary>
    public event Action? OpenRequested;

    /// <summary>Settings window requested.</summary>
    public event Action? SettingsRequested;
    public event Action? HelpRequested;
    public event Action? AboutRequested;

    /// <summary>Quit the app (tray "Exit" item) — <see cref="App"/> wires this to its shutdown path.</summary>
    public event Action? ExitRequested;
    public bool StartCaptureHotkeyRegistered => HotkeyService.Instance.StartCaptureRegistered;
    public event Action<Guid>? SavedViewOpenRequested;

    /// <summary>Tray tooltip text (active-output count) — last value so re-entering tray setup keeps it accurate.</summary>
    private string _tipBase = "WindowThis";

    public TrayHost()
    {
        // A 1×1 borderless window parked far off-screen; it only needs an HWND to receive tray and
        // hotkey messages.
        WindowStyle = WindowStyle.None;
        ShowInTaskbar = false;
        ShowActivated = false;
        ResizeMode = ResizeMode.NoResize;
        Width = 1;
        Height = 1;
        Left = -32000;
        Top = -32000;
        Title = "WindowThis Tray";

        _menu = new ContextMenu();
        _menu.Style = (Style)Application.Current.FindResource("TrayMenu");

        _menu.Items.Add(Item("\uE7A8", "Select an Area", "Ctrl + Shift + W", () => SelectAreaRequested?.Invoke()));
        _menu.Items.Add(Item("\uE8A7", "Combine Windows", null, () => PickWindowsRequested?.Invoke()));
        _savedViewsRoot = new MenuItem
        {
            Header = Properties.Strings.Tray_SavedViews,
            Icon = new TextBlock { Text = "\uE8B8", FontFamily = (FontFamily)Application.Current.FindResource("IconFont"), FontSize = 16 },
            Style = (Style)Application.Current.FindResource("TrayMenuItem"),
        };
        _menu.Items.Add(_savedViewsRoot);
        // Starts with the "(none)" placeholder until the caller supplies the saved views.
        RefreshSavedViewsMenu([]);

        _menu.Items.Add(Item("\uE80F", "Open WindowThis", null, () => OpenRequested?.Invoke()));
        _menu.Items.Add(Item("\uE713", "Settings", null, () => SettingsRequested?.Invoke()));
        _menu.Items.Add(new Separator { Style = (Style)Application.Current.FindResource("TrayMenuSeparator") });
        _menu.Items.Add(Item("\uE897", Properties.Strings.Tray_Help, null, () => HelpRequested?.Invoke()));
        _menu.Items.Add(Item("\uE946", "About", null, () => AboutRequested?.Invoke()));
        _menu.Items.Add(Item("\uE711", "Exit", null, () => ExitRequested?.Invoke()));

        SourceInitialized += OnSourceInitialized;
    }

    private MenuItem Item(string glyph, string header, string? gesture, Action action)
    {
        var item = new MenuItem
        {
            Header = header,
            InputGestureText = gesture ?? "",
            Icon = new TextBlock { Text = glyph, FontFamily = (FontFamily)Application.Current.FindResource("IconFont"), FontSize = 16 },
            Style = (Style)Application.Current.FindResource("TrayMenuItem"),
        };
        item.Click += (_, _) => action();
        return item;
    }

    /// <summary>
    /// Explorer broadcasts this registered message after it restarts, and the tray icon has to be
    /// added again then.
    /// </summary>
    private readonly uint _taskbarCreated = NativeMethods.RegisterWindowMessageW("TaskbarCreated");
    private nint _hwnd;
    private bool _iconAdded;
    private nint _icon; // small shell icon built from the app.ico frame closest to the tray size

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        var helper = new WindowInteropHelper(this);
        _hwnd = helper.Handle;
        var exStyle = NativeMethods.GetWindowLong(_hwnd, NativeMethods.GWL_EXSTYLE);
        // WS_EX_TOOLWINDOW keeps the hidden host out of the Alt+Tab list.
        NativeMethods.SetWindowLong(_hwnd, NativeMethods.GWL_EXSTYLE, exStyle | NativeMethods.WS_EX_TOOLWINDOW);

        var source = HwndSource.FromHwnd(_hwnd);
        source.AddHook(WndProc);

        // Asking for the shell's small-icon size keeps the notification-area glyph crisp
        // instead of downscaling a dense large frame into it.
        _icon = LoadTrayIcon(NativeMethods.GetSystemMetrics(NativeMethods.SM_CXSMICON));
        // The icon handle has to exist before NIM_ADD, because BuildData copies _icon.
        AddTrayIcon();
        // Hotkeys are registered against this HWND, so WM_HOTKEY reaches the hook in WndProc.
        HotkeyService.Instance.Attach(_hwnd);
    }

    /// <summary>
    /// Builds the app icon from the bundled .ico at the OS' exact tray-icon size, frame-by-frame.
    /// The renderer-scaled BitmapSource path produced a blurry glyph; Explorer already deals in
    /// "tray icon size + DPI" (SM_CXSMICON), so asking it for that specific frame keeps it crisp.
    /// </summary>
    private static nint LoadTrayIcon(int wanted)
    {
        using var resource = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/app.ico"))!.Stream;
        using var memory = new MemoryStream();
        resource.CopyTo(memory);
        var data = memory.ToArray();

        // DIRECTORY + DIRENTRYs sit at the start of the .ico; pick the closest frame then slice its
        // image payload back out (the same bytes that live between the frame offsets in the file).
        var count = BitConverter.ToUInt16(data, 4);
        var best = -1;
        var bestSize = 0;
        for (var i = 0; i < count; i++)
        {
            int width = data[6 + (16 * i)];
            if (width == 0) width = 256; // 0 = 256 in the ICO directory format
            // Picks the smallest frame at least as wide as wanted, or the largest one if all are
            // smaller. With wanted 20 and frames 16, 32 and 48, the choice is 32.
            if (best < 0 || (bestSize < wanted ? width > bestSize : width >= wanted && width < bestSize))
            {
                best = i;
                bestSize = width;
            }
        }

        // In an entry, the payload size is at +8 and its file offset at +12.
        var offset = 6 + (16 * best);
        var length = (int)BitConverter.ToUInt32(data, offset + 8);
        var start = (int)BitConverter.ToUInt32(data, offset + 12);
        var frame = new byte[length];
        Array.Copy(data, start, frame, 0, length);

        // LR_DEFAULTCOLOR (0): the frame's own alpha channel carries transparency.
        return NativeMethods.CreateIconFromResourceEx(frame, (uint)length, true, 0x00030000, wanted, wanted, 0);
    }

    /// <summary>
    /// uID 1 together with hWnd identifies this icon in every NIM_ADD, NIM_MODIFY and NIM_DELETE
    /// call.
    /// </summary>
    private NativeMethods.NOTIFYICONDATA BuildData() => new()
    {
        cbSize = Marshal.SizeOf<NativeMethods.NOTIFYICONDATA>(),
        hWnd = _hwnd,
        uID = 1,
        uFlags = NativeMethods.NIF_MESSAGE | NativeMethods.NIF_ICON | NativeMethods.NIF_TIP,
        uCallbackMessage = CallbackMessage,
        hIcon = _icon,
        szTip = _tipBase,
        szInfo = "",
        szInfoTitle = "",
    };

    private void AddTrayIcon()
    {
        var data = BuildData();
        // NIM_MODIFY and NIM_DELETE are only sent once this has succeeded.
        _iconAdded = NativeMethods.Shell_NotifyIconW(NativeMethods.NIM_ADD, ref data);
    }

    /// <summary>Updates the tray tooltip to mention <paramref name="count"/> active output(s) so the user can discover how many remain.</summary>
    public void SetActiveOutputCount(int count)
    {
        // The tooltip text is stored even before the icon exists, so the next NIM_ADD picks it up.
        _tipBase = count <= 0
            ? "WindowThis"
            : count == 1
                ? Properties.Strings.Tray_Tooltip_OneOutput
                : string.Format(Properties.Strings.Tray_Tooltip_ManyOutputs, count);
        // Before SourceInitialized, or if NIM_ADD failed, there is no icon to modify.
        if (!_iconAdded || _hwnd == IntPtr.Zero) return;
        var data = BuildData();
        NativeMethods.Shell_NotifyIconW(NativeMethods.NIM_MODIFY, ref data);
    }

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == CallbackMessage)
        {
            // The notification code lives in the low word of LPARAM.
            var code = (uint)(lParam.ToInt64() & 0xFFFF);
            if (code == NativeMethods.WM_LBUTTONUP) // left click -> open
            {
                OpenRequested?.Invoke();
                handled = true;
            }
            else if (code == NativeMethods.WM_RBUTTONUP) // right-click -> context menu
            {
                ShowMenu();
                handled = true;
            }
        }
        else if (msg == 0x8002)
        {
            // App-defined message (WM_APP + 2): bring up the main window.
            Dispatcher.BeginInvoke(() => OpenRequested?.Invoke());
            handled = true;
        }
        else if (msg == NativeMethods.WM_HOTKEY)
        {
            HotkeyService.Instance.TryHandleHotKey(wParam.ToInt32());
            handled = true;
        }
        else if (msg == _taskbarCreated)
        {
            // Explorer restarted — re-add our tray icon.
            if (_iconAdded)
            {
                var old = BuildData();
                // Deletes any stale registration first, so the later NIM_ADD does not fail on a
                // duplicate id.
                NativeMethods.Shell_NotifyIconW(NativeMethods.NIM_DELETE, ref old);
                _iconAdded = false;
            }
            AddTrayIcon();
        }
        // Returns zero for every message; handled decides whether WPF processes it further.
        return IntPtr.Zero;
    }

    /// <summary>Rebuilds the dynamic saved-views section of the tray menu.</summary>
    public void RefreshSavedViewsMenu(IReadOnlyList<SavedView> views)
    {
        _savedViewsRoot.Items.Clear();
        if (views.Count == 0)
        {
            _savedViewsRoot.Items.Add(new MenuItem
            {
                Header = "(none)",
                IsEnabled = false,
                Style = (Style)Application.Current.FindResource("TrayMenuItem"),
            });
            return;
        }

        // Newest first.
        foreach (var view in views.OrderByDescending(v => v.Created))
        {
            // Copies the Id into a local so each click handler keeps its own view's id.
            var id = view.Id;
            var item = new MenuItem
            {
                Header = view.Name,
                Style = (Style)Application.Current.FindResource("TrayMenuItem"),
            };
            item.Click += (_, _) =>
            {
                // The gate is checked on click, not at build time, so entitlement changes apply
                // without rebuilding the menu.
                if (!FreeLimitGate.CanUseSavedViews)
                {
                    FreeLimitGate.ShowSavedViewsPrompt();
                    return;
                }
                SavedViewOpenRequested?.Invoke(id);
            };
            _savedViewsRoot.Items.Add(item);
        }
    }

    private void ShowMenu()
    {
        // Puts the host in the foreground so the menu closes when the user clicks elsewhere.
        NativeMethods.SetForegroundWindow(_hwnd);
        // MousePoint opens the menu at the pointer, so the menu appears where the user
        // right-clicked the tray icon.
        _menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
        _menu.PlacementTarget = this;
        _menu.IsOpen = true;
    }

    public void Remove()
    {
        // Without an HWND there is no icon or hotkey registration to undo.
        if (_hwnd == IntPtr.Zero)
        {
            return;
        }
        HotkeyService.Instance.UnregisterAll();
        if (_iconAdded)
        {
            var data = BuildData();
            NativeMethods.Shell_NotifyIconW(NativeMethods.NIM_DELETE, ref data);
            _iconAdded = false;
        }
        // The handle is reset to zero after it is destroyed, so a second Remove does not destroy
        // it again.
        if (_icon != IntPtr.Zero) NativeMethods.DestroyIcon(_icon);
        _icon = IntPtr.Zero;
    }
}

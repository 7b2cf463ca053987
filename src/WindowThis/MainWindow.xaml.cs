/*
 * Runs the control panel: the constructor restores saved bounds, hides the panel from screen
 * capture, subscribes to output, saved-view and edition changes, and fills every page once. Output
 * cards and saved-view rows are wrapper items built from the coordinator's and saved-view lists
 * and detached when replaced. Settings controls write straight into the shared settings object,
 * save it, and either push it to each open output or only save. Hotkey editing is a small state
 * machine around the action being recorded, driven through the window's preview key handler.
 * Edition and license text are recomputed together whenever the entitlement changes or a license
 * dialog closes.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Properties;
using WindowThis.Services;

namespace WindowThis;

/// <summary>
/// The control panel: a sidebar and the Capture, Windows, Settings and About pages. Closing it
/// hides it to the tray; only <see cref="App.ExitApp"/> really closes it.
/// </summary>
public partial class MainWindow : Window
{
    private const string WebsiteUrl = "https://windowthis.app";
    private const string SalesMailto = "mailto:sales@windowthis.app";

    /// <summary>A hotkey row on the Settings page.</summary>
    private sealed record HotkeyRow(HotkeyAction Action, string Name, string BindingText);

    /// <summary>
    /// Observable so the outputs list updates card by card; it is mutated only by SyncOutputs.
    /// </summary>
    private readonly ObservableCollection<OutputItem> _outputItems = new();
    /// <summary>
    /// A plain list, replaced whole and reassigned as ItemsSource on each rebuild.
    /// </summary>
    private List<SavedViewItem> _savedViewItems = new();
    /// <summary>
    /// Ticks every 30 seconds to refresh the age text of every output card.
    /// </summary>
    private readonly DispatcherTimer _ageTimer = new() { Interval = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Empty until the first SelectPage, so that call never matches and always shows a page.
    /// </summary>
    private string _page = "";
    /// <summary>
    /// The action whose shortcut is being recorded, or null when no recording is in progress.
    /// </summary>
    private HotkeyAction? _recording;

    private static AppSettings Settings => SettingsService.Current;

    public MainWindow()
    {
        InitializeComponent();

        // Bounds are restored only when all four stored values exist; one missing value keeps the
        // default placement.
        if (Settings.RememberSizeAndPosition
            && Settings.MainLeft is { } left && Settings.MainTop is { } top
            && Settings.MainWidth is { } width && Settings.MainHeight is { } height)
        {
            // Without Manual, the startup location setting would overrule the Left and Top set
            // here.
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        // The window handle first exists at SourceInitialized, so the capture exclusion cannot run
        // earlier in the constructor.
        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new WindowInteropHelper(this).Handle);
        Closing += (_, e) =>
        {
            // Only an exit in progress lets the close go through; any other close is cancelled and
            // turned into a hide.
            if (((App)Application.Current).IsExiting) return;
            e.Cancel = true;
            Hide();
        };
        // Opening the panel counts as a view of the page it shows.
        IsVisibleChanged += (_, _) =>
        {
            if (IsVisible) AnalyticsService.Instance.TrackScreenView(_page);
        };
        PreviewKeyDown += OnPreviewKeyDown;
        // The window holds the keyboard focus while a hotkey is recorded; focus moving on ends the recording.
        IsKeyboardFocusedChanged += (_, _) =>
        {
            if (IsKeyboardFocused || _recording is null) return;
            _recording = null;
            RefreshHotkeyRows();
        };
        // A capture records its mode after the panel lost focus, so the badge is read again on return.
        Activated += (_, _) => RefreshLastUsedBadge();

        OutputsList.ItemsSource = _outputItems;
        // Any change to the coordinator's outputs resyncs the cards; the direct call fills them
        // for outputs already open.
        WindowCoordinator.Instance.Outputs.CollectionChanged += (_, _) => SyncOutputs();
        SyncOutputs();
        _ageTimer.Tick += (_, _) =>
        {
            foreach (var item in _outputItems) item.RefreshAge();
        };
        _ageTimer.Start();

        SavedViewOperations.Changed += RebuildSavedViews;
        RebuildSavedViews();

        // The edition may change from a background license check, so the refresh runs on the UI thread.
        EntitlementService.Instance.Changed += () => Dispatcher.BeginInvoke(RefreshEdition);
        RefreshEdition();
        LoadSettingsPage();
        // Runs after LoadSettingsPage and RefreshEdition so the first visible page sees filled
        // controls.
        SelectPage("Capture");
    }

    /// <summary>
    /// Shows, restores and activates the panel on <paramref name="page"/> ("Capture", "Windows",
    /// "Settings" or "About"); null keeps the current page.
    /// </summary>
    public void ShowPage(string? page = null)
    {
        // Selecting before Show means SelectPage records no view while hidden, and the
        // IsVisibleChanged handler records one for the new page, so a reopened panel counts
        // exactly once.
        if (page is not null) SelectPage(page);
        Show();
        // Activate alone would leave a minimized panel minimized.
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
    }

    /// <summary>
    /// Shows the Ctrl+Shift+W conflict warning on the Capture page and the conflict rows on the
    /// Settings page from the last hotkey registration.
    /// </summary>
    public void RefreshHotkeyStatus()
    {
        var hotkeys = HotkeyService.Instance;
        HotkeyConflictText.Text = string.Format(Strings.Hotkey_ConflictWarning,
            string.Join(" + ", Strings.Hotkey_Ctrl, Strings.Hotkey_Shift, Strings.Hotkey_W));
        // The warning shows only when the start-capture shortcut failed to register.
        HotkeyConflictWarning.Visibility = hotkeys.StartCaptureRegistered ? Visibility.Collapsed : Visibility.Visible;
        // One row per action whose registration failed, each naming the action and its shortcut.
        HotkeyConflictRows.ItemsSource = hotkeys.FailedActions
            .Select(a => string.Format(Strings.Hotkey_ConflictRow, ActionName(a), BindingText(a)))
            .ToList();
        RefreshHotkeyRows();
    }

    /// <summary>Stores the panel's normal bounds in the settings when "Remember size and position" is on.</summary>
    public void SaveBounds()
    {
        if (!Settings.RememberSizeAndPosition) return;
        // When maximized or minimized, Left and Top no longer describe the normal window, so
        // RestoreBounds is stored instead.
        var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
        // A window that was never shown has no bounds to remember.
        if (bounds.IsEmpty || double.IsNaN(bounds.Left)) return;
        Settings.MainLeft = bounds.Left;
        Settings.MainTop = bounds.Top;
        Settings.MainWidth = bounds.Width;
        Settings.MainHeight = bounds.Height;
    }

    private void SelectPage(string page)
    {
        // Maps each page name to its panel and sidebar button; the same table drives both the
        // visibility loop and the fallback.
        var pages = new Dictionary<string, (FrameworkElement Panel, Button Nav)>
        {
            ["Capture"] = (CapturePage, NavCapture),
            ["Windows"] = (WindowsPage, NavWindows),
            ["Settings"] = (SettingsPage, NavSettings),
            ["About"] = (AboutPage, NavAbout),
        };
        // An unknown name falls back to Capture instead of hiding every page.
        if (!pages.ContainsKey(page)) page = "Capture";
        // Reselecting the shown page does nothing, so Settings controls are not reloaded and no
        // extra view is tracked.
        if (page == _page) return;
        _page = page;

        foreach (var (name, (panel, nav)) in pages)
        {
            panel.Visibility = name == page ? Visibility.Visible : Visibility.Collapsed;
            Selector.SetIsSelected(nav, name == page);
        }

        // Settings controls are reloaded each time the page is entered so they reflect changes
        // made elsewhere.
        if (page == "Settings") LoadSettingsPage();
        if (IsVisible) AnalyticsService.Instance.TrackScreenView(page);
    }

    /// <summary>
    /// The sidebar buttons carry their page name in Tag.
    /// </summary>
    private void Nav_Click(object sender, RoutedEventArgs e) => SelectPage((string)((Button)sender).Tag);

    private void Help_Click(object sender, RoutedEventArgs e) => HelpService.Show(this);

    private void SettingsHelp_Click(object sender, RoutedEventArgs e) => HelpService.Show(this, "settings");

    private void EditionChip_Click(object sender, RoutedEventArgs e) => SelectPage("Settings");

    private void GetPro_Click(object sender, RoutedEventArgs e) => FreeLimitGate.OpenPurchasePage();

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // While recording, every key is swallowed so it reaches no control on the panel.
        if (_recording is { } action)
        {
            e.Handled = true;
            // With Alt held the key arrives as System and its real key is in SystemKey; an
            // IME-handled key is in ImeProcessedKey.
            var key = e.Key switch
            {
                Key.System => e.SystemKey,
                Key.ImeProcessed => e.ImeProcessedKey,
                _ => e.Key,
            };
            // Esc cancels the recording and keeps the old binding.
            if (key == Key.Escape)
            {
                _recording = null;
                RefreshHotkeyRows();
                return;
            }
            // A modifier alone is not a shortcut; wait for the key that goes with it.
            if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftShift or Key.RightShift
                or Key.LeftAlt or Key.RightAlt or Key.LWin or Key.RWin)
            {
                return;
            }

            // Held modifiers map to the Win32 MOD_ flags; for example Ctrl+Shift+K gives
            // MOD_CONTROL | MOD_SHIFT with the virtual-key code of K.
            var held = Keyboard.Modifiers;
            uint modifiers = 0;
            if (held.HasFlag(ModifierKeys.Alt)) modifiers |= NativeMethods.MOD_ALT;
            if (held.HasFlag(ModifierKeys.Control)) modifiers |= NativeMethods.MOD_CONTROL;
            if (held.HasFlag(ModifierKeys.Shift)) modifiers |= NativeMethods.MOD_SHIFT;
            if (held.HasFlag(ModifierKeys.Windows)) modifiers |= NativeMethods.MOD_WIN;
            // A key without a modifier would be taken from every other program; wait for a combination.
            if (modifiers == 0) return;
            // Recording ends before saving so the row refresh in SaveHotkeys shows the new
            // shortcut, not the recording text.
            _recording = null;
            Settings.Hotkeys[action] = new HotkeyBinding(modifiers, (uint)KeyInterop.VirtualKeyFromKey(key));
            SaveHotkeys();
            return;
        }

        // F1 opens help only when no shortcut is being recorded.
        if (e.Key == Key.F1)
        {
            e.Handled = true;
            HelpService.Show(this);
        }
    }

    /// <summary>Edition chip, trial days, upgrade button, info bars, license and the hotkey lock.</summary>
    private void RefreshEdition()
    {
        var edition = EntitlementService.Instance.Edition;
        // Any edition other than Trial, Pro and Business is labelled Free.
        EditionChip.Content = edition switch
        {
            Edition.Trial => Strings.Settings_EditionTitle_Trial,
            Edition.Pro => Strings.Settings_EditionTitle_Pro,
            Edition.Business => Strings.Settings_EditionTitle_Business,
            _ => Strings.Settings_EditionTitle_Free,
        };
        var days = TrialService.Instance.DaysRemaining;
        TrialDaysText.Text = TrialDaysLeftText(days);
        // The day count shows only for a trial whose remaining days are known.
        TrialDaysText.Visibility = edition == Edition.Trial && days is not null ? Visibility.Visible : Visibility.Collapsed;
        // Paid editions hide both upgrade buttons; Free and Trial show them.
        var paid = edition is Edition.Pro or Edition.Business;
        UpgradeButton.Visibility = paid ? Visibility.Collapsed : Visibility.Visible;
        GetProButton.Visibility = paid ? Visibility.Collapsed : Visibility.Visible;

        RefreshInfoBars();
        RefreshLicense();
        var hotkeysUnlocked = FreeLimitGate.CanUseAdvancedHotkeys;
        // A locked hotkey section stays clickable but dimmed; its clicks lead to the prompt in
        // HotkeysUnlocked.
        HotkeySection.Opacity = hotkeysUnlocked ? 1.0 : 0.45;
        HotkeySection.ToolTip = hotkeysUnlocked ? null : Strings.Hotkey_ProTooltip;
        // App reloads the hotkeys on the same change, which may move the conflicts.
        RefreshHotkeyStatus();
    }

    /// <summary>
    /// Null gives an empty text, 0 and 1 have their own wording, and any other count is formatted,
    /// e.g. 5 gives the days-remaining string with 5.
    /// </summary>
    private static string TrialDaysLeftText(int? days) => days switch
    {
        null => "",
        0 => Strings.Sidebar_TrialExpiresToday,
        1 => Strings.Sidebar_TrialExpiresTomorrow,
        _ => string.Format(Strings.Sidebar_TrialDaysRemaining, days),
    };

    private void SelectArea_Click(object sender, RoutedEventArgs e) => _ = WindowCoordinator.Instance.SelectAreaAsync();

    private void CaptureNewWindow_Click(object sender, RoutedEventArgs e) => _ = WindowCoordinator.Instance.StartPreferredAsync();

    private void PickWindows_Click(object sender, RoutedEventArgs e) => _ = WindowCoordinator.Instance.PickWindowsAsync();

    private void RefreshLastUsedBadge()
    {
        // At most one badge is visible, and neither when the last used mode is neither Area nor
        // Windows.
        AreaLastUsedBadge.Visibility = Settings.LastUsedMode == UsageCaptureMode.Area ? Visibility.Visible : Visibility.Collapsed;
        WindowsLastUsedBadge.Visibility = Settings.LastUsedMode == UsageCaptureMode.Windows ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Adds a card for each new output and detaches the cards of closed ones.</summary>
    private void SyncOutputs()
    {
        var outputs = WindowCoordinator.Instance.Outputs;
        // Both loops enumerate snapshots, since _outputItems is changed inside them.
        foreach (var item in _outputItems.Where(i => !outputs.Contains(i.Window)).ToList())
        {
            // The card is detached before removal so the closed output no longer updates it.
            item.Detach();
            _outputItems.Remove(item);
        }
        // Cards are matched to outputs by reference; only outputs with no card yet get one.
        foreach (var output in outputs.Where(o => _outputItems.All(i => i.Window != o)).ToList())
            _outputItems.Add(new OutputItem(output));
        NoOutputsPanel.Visibility = _outputItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void RefreshInfoBars()
    {
        // The one-output bar shows only in the Free edition.
        FreeOneOutputBar.Visibility = EntitlementService.Instance.Edition == Edition.Free ? Visibility.Visible : Visibility.Collapsed;
        KeepOnTopBarText.Text = Settings.KeepOnTop ? Strings.InfoBar_KeepOnTopAlways : Strings.InfoBar_KeepOnTopWhenPinned;
    }

    /// <summary>
    /// Each card button's DataContext is its OutputItem.
    /// </summary>
    private static OutputItem ItemOf(object sender) => (OutputItem)((FrameworkElement)sender).DataContext;

    private void FocusOutput_Click(object sender, RoutedEventArgs e)
    {
        var output = ItemOf(sender).Window;
        // Activate does not restore a minimized output, so it is set to Normal first.
        if (output.WindowState == WindowState.Minimized) output.WindowState = WindowState.Normal;
        output.Activate();
    }

    private void RenameOutput_Click(object sender, RoutedEventArgs e)
    {
        var item = ItemOf(sender);
        // Renaming is gated; a locked edition gets the named-views prompt and editing never
        // starts.
        if (!item.CanRename)
        {
            FreeLimitGate.ShowNamedViewsPrompt();
            return;
        }
        item.IsEditing = true;
    }

    private void RenameBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Runs only when the box becomes visible, i.e. when editing starts, and loads the current
        // name with all text selected.
        if (e.NewValue is not true) return;
        var box = (TextBox)sender;
        box.Text = ItemOf(sender).Name;
        box.Focus();
        box.SelectAll();
    }

    private void RenameBox_KeyDown(object sender, KeyEventArgs e)
    {
        var item = ItemOf(sender);
        if (e.Key == Key.Enter)
        {
            CommitRename(sender);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            item.IsEditing = false;
            e.Handled = true;
        }
    }

    /// <summary>Leaving the box commits, as Enter does; after Enter or Esc editing has already ended.</summary>
    private void RenameBox_LostFocus(object sender, RoutedEventArgs e)
    {
        // Checking IsEditing stops a second commit when focus leaves after Enter already committed
        // or Esc cancelled.
        if (ItemOf(sender).IsEditing) CommitRename(sender);
    }

    private static void CommitRename(object sender)
    {
        var item = ItemOf(sender);
        // Editing ends first so the name change raised by Rename refreshes the card.
        item.IsEditing = false;
        item.Window.Rename(((TextBox)sender).Text);
    }

    private void KeepOnTop_Click(object sender, RoutedEventArgs e)
    {
        var output = ItemOf(sender).Window;
        // Toggles from the output's current Topmost state rather than from the global keep-on-top
        // setting.
        output.SetKeepOnTop(!output.Topmost);
    }

    private void Freeze_Click(object sender, RoutedEventArgs e) => ItemOf(sender).Window.ToggleFreeze();

    private void PrivacyPause_Click(object sender, RoutedEventArgs e) => ItemOf(sender).Window.TogglePrivacyPause();

    /// <summary>Opens the ⋯ menu of an output card.</summary>
    private void More_Click(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        var output = ItemOf(sender).Window;
        // The menu is built anew on each click, so its entries and their enabled states reflect
        // the output at that moment.
        var menu = new ContextMenu
        {
            Style = (Style)FindResource("TrayMenu"),
            PlacementTarget = button,
            Placement = PlacementMode.Bottom,
        };
        menu.Items.Add(MenuEntry(Strings.Menu_ResizeActualSize, () => output.ResizeToScale(1.0)));
        menu.Items.Add(MenuEntry(Strings.Menu_ResizeHalfSize, () => output.ResizeToScale(0.5)));
        var nextMonitor = MenuEntry(Strings.Menu_MoveNextMonitor, output.MoveToNextMonitor);
        // Moving to the next monitor is disabled with a single monitor.
        nextMonitor.IsEnabled = OutputWindow.HasMultipleMonitors;
        menu.Items.Add(nextMonitor);
        menu.Items.Add(new Separator { Style = (Style)FindResource("TrayMenuSeparator") });
        menu.Items.Add(MenuEntry(Strings.Action_RecaptureArea, () => _ = WindowCoordinator.Instance.RecaptureAreaAsync(output)));
        menu.Items.Add(MenuEntry(Strings.Action_ChangeCombinedWindows, () => _ = WindowCoordinator.Instance.ChangeCombinedWindowsAsync(output)));
        // An output whose SavedViewId matches no saved view is offered Save as view; one that
        // matches is offered Update.
        menu.Items.Add(SavedViewOperations.Views.All(v => v.Id != output.SavedViewId)
            ? MenuEntry(Strings.Action_SaveAsView, () => SavedViewOperations.SaveAsNew(output))
            : MenuEntry(Strings.Action_UpdateSavedView, () => SavedViewOperations.UpdateFromOutput(output)));
        menu.Items.Add(new Separator { Style = (Style)FindResource("TrayMenuSeparator") });
        var close = MenuEntry(Strings.Action_Close, output.Close);
        close.ToolTip = Strings.Action_Close_Tooltip;
        menu.Items.Add(close);
        menu.IsOpen = true;
    }

    /// <summary>
    /// Wraps an action as a styled menu item; FindResource throws if the style key is missing.
    /// </summary>
    private MenuItem MenuEntry(string header, Action action)
    {
        var item = new MenuItem { Header = header, Style = (Style)FindResource("TrayMenuItem") };
        item.Click += (_, _) => action();
        return item;
    }

    private void RebuildSavedViews()
    {
        // Old rows are detached before the list is replaced so they stop following their views.
        foreach (var row in _savedViewItems) row.Detach();
        // Newest first, as in the tray menu.
        _savedViewItems = SavedViewOperations.Views
            .OrderByDescending(v => v.Created)
            .Select(v => new SavedViewItem(v))
            .ToList();
        // A List raises no change events, so the new instance is reassigned to refresh the
        // display.
        SavedViewsList.ItemsSource = _savedViewItems;
        NoSavedViewsText.Visibility = _savedViewItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private static Guid SavedViewIdOf(object sender) => ((SavedViewItem)((FrameworkElement)sender).DataContext).Id;

    private void OpenSavedView_Click(object sender, RoutedEventArgs e)
    {
        // Opening a saved view is gated; renaming and deleting are not.
        if (!FreeLimitGate.CanUseSavedViews)
        {
            FreeLimitGate.ShowSavedViewsPrompt();
            return;
        }
        SavedViewOperations.Open(SavedViewIdOf(sender));
    }

    private void RenameSavedView_Click(object sender, RoutedEventArgs e) => SavedViewOperations.Rename(SavedViewIdOf(sender));

    private void DeleteSavedView_Click(object sender, RoutedEventArgs e) => SavedViewOperations.Delete(SavedViewIdOf(sender));

    private void LoadSettingsPage()
    {
        // The stored appearance is normalized first, so an unrecognized value still checks one of
        // the three options.
        var appearance = AppAppearance.Normalize(Settings.Appearance);
        AppearanceLight.IsChecked = appearance == AppAppearance.Light;
        AppearanceDark.IsChecked = appearance == AppAppearance.Dark;
        AppearanceSystem.IsChecked = appearance == AppAppearance.System;
        KeepOnTopBox.IsChecked = Settings.KeepOnTop;
        ShowBorderBox.IsChecked = Settings.ShowBorder;
        RememberSizeBox.IsChecked = Settings.RememberSizeAndPosition;
        ShowCursorBox.IsChecked = Settings.ShowCursor;
        EngineClassic.IsChecked = Settings.CaptureEngine == CaptureEngineKind.Classic;
        EngineDirect.IsChecked = Settings.CaptureEngine == CaptureEngineKind.Direct;
        // A frame rate other than 15, 30 or 60 leaves all three options unchecked.
        Fps15.IsChecked = Settings.FrameRate == 15;
        Fps30.IsChecked = Settings.FrameRate == 30;
        Fps60.IsChecked = Settings.FrameRate == 60;
        LastUsedModeBox.IsChecked = Settings.StartInLastUsedMode;
        PrivacyMessageBox.Text = Settings.PrivacyPauseMessage;
        AnalyticsBox.IsChecked = Settings.ShareAnonymousUsageAnalytics;
        LocalScreenshotsBox.IsChecked = Settings.AllowLocalUiScreenshots;
        // Also rebuilds the hotkey rows and conflict lines shown on this page.
        RefreshHotkeyStatus();
    }

    /// <summary>Saves the settings and applies them to every open output.</summary>
    private static void SaveAndApply()
    {
        SettingsService.Save();
        // Outputs already open take the new values at once; windows opened later read the settings
        // themselves.
        foreach (var o in WindowCoordinator.Instance.Outputs) o.ApplySettings();
    }

    private void Appearance_Click(object sender, RoutedEventArgs e)
    {
        // The option's Tag holds the appearance name that is stored.
        Settings.Appearance = (string)((FrameworkElement)sender).Tag;
        SettingsService.Save();
        // Appearance needs only saving and a theme refresh, not SaveAndApply.
        AccessibilityTheme.RefreshAppearance();
    }

    private void OutputSetting_Click(object sender, RoutedEventArgs e)
    {
        // All three boxes are read on any click, so one handler serves each of them.
        Settings.KeepOnTop = KeepOnTopBox.IsChecked == true;
        Settings.ShowBorder = ShowBorderBox.IsChecked == true;
        Settings.ShowCursor = ShowCursorBox.IsChecked == true;
        SaveAndApply();
        // The keep-on-top info bar text depends on the setting just changed.
        RefreshInfoBars();
    }

    private void Engine_Click(object sender, RoutedEventArgs e)
    {
        // The engine option's Tag holds the enum value itself.
        Settings.CaptureEngine = (CaptureEngineKind)((FrameworkElement)sender).Tag;
        SaveAndApply();
    }

    private void Fps_Click(object sender, RoutedEventArgs e)
    {
        // The Tag is a string such as "30", parsed to the number 30.
        Settings.FrameRate = int.Parse((string)((FrameworkElement)sender).Tag);
        SaveAndApply();
    }

    private void RememberSize_Click(object sender, RoutedEventArgs e)
    {
        // Takes effect the next time SaveBounds runs.
        Settings.RememberSizeAndPosition = RememberSizeBox.IsChecked == true;
        SettingsService.Save();
    }

    private void LastUsedMode_Click(object sender, RoutedEventArgs e)
    {
        Settings.StartInLastUsedMode = LastUsedModeBox.IsChecked == true;
        SettingsService.Save();
    }

    private void PrivacyMessage_LostFocus(object sender, RoutedEventArgs e)
    {
        // An unchanged message skips the save and the reapply to every output.
        if (PrivacyMessageBox.Text == Settings.PrivacyPauseMessage) return;
        Settings.PrivacyPauseMessage = PrivacyMessageBox.Text;
        SaveAndApply();
    }

    private void Analytics_Click(object sender, RoutedEventArgs e)
    {
        Settings.ShareAnonymousUsageAnalytics = AnalyticsBox.IsChecked == true;
        SettingsService.Save();
    }

    private void LocalScreenshots_Click(object sender, RoutedEventArgs e)
    {
        Settings.AllowLocalUiScreenshots = LocalScreenshotsBox.IsChecked == true;
        SettingsService.Save();
        // Applies to this panel at once; other windows read the setting when they open.
        var hwnd = new WindowInteropHelper(this).Handle;
        // WDA_NONE makes the panel capturable again; turning the option off excludes it once more.
        if (Settings.AllowLocalUiScreenshots) NativeMethods.SetWindowDisplayAffinity(hwnd, NativeMethods.WDA_NONE);
        else NativeMethods.ExcludeFromCapture(hwnd);
    }

    private void PrivacyPolicy_Click(object sender, RoutedEventArgs e) => OpenLink(AnalyticsConfig.PostHogPrivacyUrl);

    /// <summary>
    /// Unknown actions fall back to the enum name.
    /// </summary>
    private static string ActionName(HotkeyAction action) => action switch
    {
        HotkeyAction.StartCapture => Strings.HotkeyAction_StartCapture,
        HotkeyAction.SelectArea => Strings.HotkeyAction_SelectArea,
        HotkeyAction.CombineWindows => Strings.HotkeyAction_CombineWindows,
        HotkeyAction.FocusNextOutput => Strings.HotkeyAction_FocusNextOutput,
        HotkeyAction.ShowControlPanel => Strings.HotkeyAction_ShowControlPanel,
        HotkeyAction.FreezeResume => Strings.HotkeyAction_FreezeResume,
        HotkeyAction.PrivacyPause => Strings.HotkeyAction_PrivacyPause,
        _ => action.ToString(),
    };

    /// <summary>The shortcut of an action; Ctrl+Shift+W is not in the settings, so its default is used.</summary>
    private static string BindingText(HotkeyAction action) =>
        Settings.Hotkeys.TryGetValue(action, out var binding)
        || HotkeyService.DefaultBindings.TryGetValue(action, out binding)
            ? HotkeyService.Describe(binding)
            : Strings.Hotkey_NotAssigned;

    private void RefreshHotkeyRows()
    {
        // The start-capture action is left out of the editable rows; a cleared action shows as not
        // assigned here, with no fallback to its default.
        HotkeyRowsList.ItemsSource = Enum.GetValues<HotkeyAction>()
            .Where(a => a != HotkeyAction.StartCapture)
            .Select(a => new HotkeyRow(a, ActionName(a),
                a == _recording ? Strings.Hotkey_Recording
                : Settings.Hotkeys.TryGetValue(a, out var binding) ? HotkeyService.Describe(binding)
                : Strings.Hotkey_NotAssigned))
            .ToList();
    }

    /// <summary>Advanced hotkeys are Pro; without them every hotkey control shows the prompt instead.</summary>
    private static bool HotkeysUnlocked()
    {
        // The prompt is shown as a side effect, so callers just return on false.
        if (FreeLimitGate.CanUseAdvancedHotkeys) return true;
        FreeLimitGate.ShowAdvancedHotkeysPrompt();
        return false;
    }

    private void HotkeyRecord_Click(object sender, RoutedEventArgs e)
    {
        if (!HotkeysUnlocked()) return;
        // Only one action records at a time; clicking another row moves recording to it.
        _recording = ((HotkeyRow)((FrameworkElement)sender).DataContext).Action;
        RefreshHotkeyRows();
        // The clicked field was rebuilt, so the window itself takes the keys for OnPreviewKeyDown.
        Focus();
    }

    private void HotkeyClear_Click(object sender, RoutedEventArgs e)
    {
        if (!HotkeysUnlocked()) return;
        _recording = null;
        // Removing the entry leaves the action without a shortcut.
        Settings.Hotkeys.Remove(((HotkeyRow)((FrameworkElement)sender).DataContext).Action);
        SaveHotkeys();
    }

    private void HotkeyReset_Click(object sender, RoutedEventArgs e)
    {
        if (!HotkeysUnlocked()) return;
        _recording = null;
        // A new dictionary of the defaults minus the start-capture action replaces the stored map,
        // so later edits do not change DefaultBindings.
        Settings.Hotkeys = HotkeyService.DefaultBindings
            .Where(kv => kv.Key != HotkeyAction.StartCapture)
            .ToDictionary(kv => kv.Key, kv => kv.Value);
        SaveHotkeys();
    }

    /// <summary>
    /// Order matters: the saved bindings are registered by the reload, and the status then reads
    /// that registration's results.
    /// </summary>
    private void SaveHotkeys()
    {
        SettingsService.Save();
        HotkeyService.Instance.Reload();
        RefreshHotkeyStatus();
    }

    private void RefreshLicense()
    {
        var edition = EntitlementService.Instance.Edition;
        var activation = ActivationStore.Instance.Current;
        LicenseTypeText.Text = string.Format(Strings.Edition_SettingsFormat,
            edition == Edition.Trial ? Strings.Sidebar_TrialLabel : edition.ToString());
        // A trial shows its days left; other editions show the activation's license kind, or
        // nothing without an activation.
        LicenseStatusText.Text = edition == Edition.Trial
            ? TrialDaysLeftText(TrialService.Instance.DaysRemaining)
            : activation?.LicenseKind.ToString() ?? "";
        // Label and value are hidden together when the status is empty.
        var showStatus = LicenseStatusText.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        LicenseStatusLabel.Visibility = showStatus;
        LicenseStatusText.Visibility = showStatus;

        var key = activation?.LicenseKey ?? "";
        var showKey = key.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Only the last four characters are shown, e.g. a 20-character key shows as •••• and its
        // final four; keys of four characters or fewer are shown whole.
        LicenseKeyText.Text = key.Length > 4 ? "•••• " + key[^4..] : key;
        LicenseKeyLabel.Visibility = showKey;
        LicenseKeyText.Visibility = showKey;
        ThisComputerText.Text = ThisComputerName();

        // Without an activation only Activate is offered; with one, activating a different key and
        // deactivating are offered.
        ActivateButton.Visibility = activation is null ? Visibility.Visible : Visibility.Collapsed;
        ActivateDifferentButton.Visibility = activation is null ? Visibility.Collapsed : Visibility.Visible;
        DeactivateButton.Visibility = activation is null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Prefers the name stored with the current activation over the license service's own name.
    /// </summary>
    private static string ThisComputerName() =>
        ActivationStore.Instance.Current?.InstanceName ?? LicenseService.Instance.InstanceName;

    private void Activate_Click(object sender, RoutedEventArgs e)
    {
        // ShowDialog blocks until the dialog closes, so the refresh sees its outcome.
        new ActivateLicenseWindow { Owner = this }.ShowDialog();
        RefreshEdition();
    }

    private async void Deactivate_Click(object sender, RoutedEventArgs e)
    {
        // Anything but a confirmed dialog leaves the license untouched.
        if (new DeactivateLicenseConfirmWindow(ThisComputerName()) { Owner = this }.ShowDialog() != true) return;
        // Disabled while the request runs so a second click cannot start another deactivation.
        DeactivateButton.IsEnabled = false;
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, so the message box and button changes
            // below run there.
            var result = await LicenseService.Instance.DeactivateAsync().ConfigureAwait(true);
            if (result is DeactivationResult.Failure failure)
                MessageBox.Show(this, failure.Message, Strings.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        finally
        {
            // Runs even if the request throws, so the button never stays disabled and the shown
            // edition is recomputed.
            DeactivateButton.IsEnabled = true;
            RefreshEdition();
        }
    }

    private void ContactSales_Click(object sender, RoutedEventArgs e) => OpenLink(SalesMailto);

    private void Website_Click(object sender, RoutedEventArgs e) => OpenLink(WebsiteUrl);

    /// <summary>
    /// Every external link on the panel goes through this one call.
    /// </summary>
    private static void OpenLink(string url) => FreeLimitGate.OpenLink(url);
}

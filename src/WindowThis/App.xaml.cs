/*
 * Starts the tray application and enforces a single running instance. It loads settings, starts
 * the licensing, analytics and hotkey services, then builds the tray icon and main window and
 * routes tray and hotkey requests to WindowCoordinator or the main window. Shutdown is explicit,
 * so closing windows never ends the process; ExitApp does. ExitApp tears down hotkeys, outputs,
 * settings, tray and timer resolution before releasing the mutex. Command-line --region arguments
 * open outputs once the UI is up.
 */
using System.Windows;
using System.Windows.Controls;
using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Models;
using WindowThis.Services;

namespace WindowThis;

public partial class App : Application
{
    /// <summary>
    /// Held for the whole process lifetime so a second launch fails SingleInstance.TryBegin.
    /// ExitApp releases and disposes it.
    /// </summary>
    private Mutex? _singleInstanceMutex;
    private TrayHost? _tray;
    private MainWindow? _main;
    /// <summary>
    /// Set on the first ExitApp call so later calls return at once.
    /// </summary>
    private bool _exiting;

    public bool IsExiting => _exiting;
    public TrayHost? Tray => _tray;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        if (!SingleInstance.TryBegin(out _singleInstanceMutex))
        {
            // A second instance shuts down before any service or window is created.
            Shutdown();
            return;
        }

        // Closing the main window must not end a tray app, so only ExitApp's Shutdown call does.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        // Requests 1 ms system timer resolution. ExitApp pairs it with timeEndPeriod(1).
        NativeMethods.timeBeginPeriod(1);

        DispatcherUnhandledException += (_, args) =>
        {
            ErrorLog.Write("Unhandled UI exception", args.Exception, crash: true);
            System.Windows.MessageBox.Show(
                "WindowThis hit an error:\n\n" + args.Exception.Message +
                "\n\nDetails: " + ErrorLog.FilePath,
                "WindowThis", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the app running after the message box.
            args.Handled = true;
        };

        SettingsService.Load();
        AccessibilityTheme.Initialize();
        AnalyticsDistinctIdStore.Instance.Ensure();
        // Reading Instance forces the entitlement singleton to construct before hotkeys and
        // windows use it.
        _ = EntitlementService.Instance;
        // The validation task is discarded, so startup continues without waiting for it.
        _ = LicenseService.Instance.RunStartupValidationIfDueAsync();
        AnalyticsService.Instance.TrackApplicationLaunch();

        _tray = new TrayHost();
        _main = new MainWindow();
        MainWindow = _main;

        _tray.SelectAreaRequested += () => _ = WindowCoordinator.Instance.SelectAreaAsync();
        HotkeyService.Instance.ActionTriggered += OnHotkeyAction;
        // Hotkeys are re-registered whenever entitlements change, so registration follows the
        // current entitlements.
        EntitlementService.Instance.Changed += () => HotkeyService.Instance.Reload();
        _tray.PickWindowsRequested += () => _ = WindowCoordinator.Instance.PickWindowsAsync();
        _tray.SavedViewOpenRequested += id => SavedViewOperations.Open(id);
        _tray.OpenRequested += () => _main.ShowPage();
        _tray.SettingsRequested += () => _main.ShowPage("Settings");
        _tray.HelpRequested += () => HelpService.Show(_main);
        _tray.AboutRequested += () => _main.ShowPage("About");
        _tray.ExitRequested += ExitApp;

        _tray.Show();
        _tray.RefreshSavedViewsMenu(SavedViewOperations.Views);
        WindowCoordinator.Instance.Outputs.CollectionChanged += (_, _) =>
            _tray.SetActiveOutputCount(WindowCoordinator.Instance.Outputs.Count);
        // Sets the initial count, because the CollectionChanged handler fires only on later
        // changes.
        _tray.SetActiveOutputCount(WindowCoordinator.Instance.Outputs.Count);
        _main.RefreshHotkeyStatus();
        _main.Show();

        if (TrialService.Instance.ShouldShowExpiryDialog())
        {
            new TrialExpiredWindow().ShowDialog();
            TrialService.Instance.MarkExpiryDialogShown();
            // The shown flag is saved right away instead of waiting for exit.
            SettingsService.Save();
        }

        // Scans for "--region X,Y,W,H" pairs. The loop stops one short of the end, so e.Args[i +
        // 1] always exists. For example, "--region 100,50,640,480" yields CaptureRegion(100, 50,
        // 640, 480). A value without exactly four integer parts is skipped silently, and each
        // --region flag creates its own output.
        for (var i = 0; i < e.Args.Length - 1; i++)
        {
            if (e.Args[i] != "--region") continue;
            var parts = e.Args[i + 1].Split(',');
            if (parts.Length == 4 && parts.All(p => int.TryParse(p, out _)))
            {
                var region = new CaptureRegion(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
                WindowCoordinator.Instance.TryCreateOutput(region);
            }
        }
    }

    private void OnHotkeyAction(HotkeyAction action)
    {
        switch (action)
        {
            case HotkeyAction.StartCapture: _ = WindowCoordinator.Instance.StartPreferredAsync(); break;
            case HotkeyAction.SelectArea: _ = WindowCoordinator.Instance.SelectAreaAsync(); break;
            case HotkeyAction.CombineWindows: _ = WindowCoordinator.Instance.PickWindowsAsync(); break;
            case HotkeyAction.FocusNextOutput: WindowCoordinator.Instance.FocusNextOutput(); break;
            case HotkeyAction.ShowControlPanel: _main?.ShowPage(); break;
            case HotkeyAction.FreezeResume: WindowCoordinator.Instance.ToggleFreezeOnActiveOutput(); break;
            case HotkeyAction.PrivacyPause: WindowCoordinator.Instance.TogglePrivacyPauseOnActiveOutput(); break;
        }
    }

    public void ExitApp()
    {
        if (_exiting) return;
        _exiting = true;

        // Hotkeys and outputs are torn down first, and the main window's bounds are stored before
        // SettingsService.Save so they are persisted.
        HotkeyService.Instance.UnregisterAll();
        WindowCoordinator.Instance.CloseAllOutputs();
        _main?.SaveBounds();
        SettingsService.Save();

        // The tray icon is removed before the windows close.
        _tray?.Remove();
        _main?.Close();
        _tray?.Close();

        NativeMethods.timeEndPeriod(1);
        // Blocks for up to four seconds to send pending analytics. Any failure is swallowed so
        // exit still completes.
        try { AnalyticsService.Instance.FlushAsync(TimeSpan.FromSeconds(4)).GetAwaiter().GetResult(); } catch { }
        _singleInstanceMutex?.ReleaseMutex();
        _singleInstanceMutex?.Dispose();
        _singleInstanceMutex = null;
        Shutdown();
    }
}

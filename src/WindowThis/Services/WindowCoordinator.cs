using System.Collections.ObjectModel;
using System.Windows;
using WindowThis.Core;
using WindowThis.Models;
using WindowThis.Properties;

namespace WindowThis.Services;

/// <summary>
/// Runs the capture flows (select an area, combine windows) from their trigger to a new
/// <see cref="OutputWindow"/>, and keeps the list of open outputs and the one last active.
/// Free runs one output at a time.
/// </summary>
public sealed class WindowCoordinator
{
    private int _nextNumber = 1;
    /// <summary>True while a selection, picking or saved-view flow runs; a second request is ignored.</summary>
    private bool _flowRunning;

    public static WindowCoordinator Instance { get; } = new();

    private WindowCoordinator() { }

    /// <summary>The open outputs; an output leaves the list when its window closes.</summary>
    public ObservableCollection<OutputWindow> Outputs { get; } = new();

    public OutputWindow? LastActive { get; private set; }

    /// <summary>Marks <paramref name="output"/> as the active one; every card repaints its selection.</summary>
    public void NotifyActivated(OutputWindow output)
    {
        LastActive = output;
        foreach (var o in Outputs)
            o.RaiseChanged();
    }

    /// <summary>Select an Area: region, preview, the Free size cap, then a new output.</summary>
    public Task SelectAreaAsync() => RunFlowAsync("Select area failed", async () =>
    {
        if (await SelectConfirmedAreaAsync() is not CaptureRegion region) return;
        CreateOutput(region, null, UsageCaptureMode.Area, fromSavedView: false);
    });

    /// <summary>Combine Windows: intro the first time, the picker, preview, the Free size cap, then a tracking output.</summary>
    public Task PickWindowsAsync() => RunFlowAsync("Pick windows failed", async () =>
    {
        if (!CombineWindowsIntro.WasShown && new CombineWindowsIntroWindow().ShowDialog() != true) return;
        if (await PickConfirmedWindowsAsync(null) is not ({ } windows, var region)) return;
        CreateOutput(region, windows, UsageCaptureMode.Windows, fromSavedView: false);
    });

    /// <summary>The Ctrl+Shift+W action: the last-used mode when Settings asks for it, else Select an Area.</summary>
    public Task StartPreferredAsync()
    {
        var settings = SettingsService.Current;
        return settings.StartInLastUsedMode && settings.LastUsedMode == UsageCaptureMode.Windows
            ? PickWindowsAsync()
            : SelectAreaAsync();
    }

    /// <summary>Brings the output after the last active one to the front, wrapping around.</summary>
    public void FocusNextOutput()
    {
        if (Outputs.Count == 0) return;
        var index = LastActive is null ? -1 : Outputs.IndexOf(LastActive);
        var next = Outputs[(index + 1) % Outputs.Count];
        if (next.WindowState == WindowState.Minimized)
            next.WindowState = WindowState.Normal;
        next.Activate();
        NotifyActivated(next);
    }

    public void ToggleFreezeOnActiveOutput() => LastActive?.ToggleFreeze();

    public void TogglePrivacyPauseOnActiveOutput() => LastActive?.TogglePrivacyPause();

    /// <summary>
    /// Opens an output for a region given on the command line, clamped to the virtual screen and
    /// to the edition's size cap; null when it lies off every display or was not created.
    /// </summary>
    public OutputWindow? TryCreateOutput(CaptureRegion region)
    {
        try
        {
            if (region.ClampToVirtualScreen() is not CaptureRegion onScreen)
            {
                ErrorLog.Write("Create window failed", new ArgumentException($"The region {region} is not on any display."));
                return null;
            }
            return CreateOutput(CaptureRegionPolicy.ForLiveCapture(onScreen, out _), null, UsageCaptureMode.Area, fromSavedView: false);
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Create window failed", ex);
            return null;
        }
    }

    public void CloseAllOutputs()
    {
        foreach (var output in Outputs.ToList())
            output.Close();
    }

    /// <summary>Points <paramref name="output"/> at a newly selected area.</summary>
    public Task RecaptureAreaAsync(OutputWindow output) => RunFlowAsync("Re-capture failed", async () =>
    {
        if (await SelectConfirmedAreaAsync() is not CaptureRegion region) return;
        // The output may have been closed while the user was selecting.
        if (!Outputs.Contains(output)) return;
        output.SetRegion(region);
    });

    /// <summary>Lets the user change the windows <paramref name="output"/> combines, starting from its current ones.</summary>
    public Task ChangeCombinedWindowsAsync(OutputWindow output) => RunFlowAsync("Pick windows failed", async () =>
    {
        if (await PickConfirmedWindowsAsync(output.TrackedSources) is not ({ } windows, _)) return;
        if (!Outputs.Contains(output)) return;
        output.TrackWindows(windows);
    });

    /// <summary>Runs one flow at a time; errors are logged under <paramref name="errorContext"/>.</summary>
    internal async Task RunFlowAsync(string errorContext, Func<Task> flow)
    {
        if (_flowRunning) return;
        _flowRunning = true;
        try
        {
            await flow();
        }
        catch (Exception ex)
        {
            ErrorLog.Write(errorContext, ex);
        }
        finally
        {
            _flowRunning = false;
        }
    }

    /// <summary>
    /// The region selection, its preview and the Free size cap (Get Pro / Resize to Free /
    /// Cancel); null when the user stopped anywhere.
    /// </summary>
    internal static async Task<CaptureRegion?> SelectConfirmedAreaAsync()
    {
        if (await new RegionSelectionService().SelectAsync() is not CaptureRegion region) return null;
        if (new ConfirmWindow(region).ShowDialog() != true) return null;

        var size = ViewSizeMeasurer.Measure(region);
        if (!SelectionFeedback.IsOverFreeLimit(size, EntitlementService.Instance.Current)) return region;
        var prompt = new UpgradePromptWindow(SelectionFeedback.FormatDimensions(size), UpgradePromptMode.OutputLimit);
        prompt.ShowDialog();
        return prompt.Result == UpgradePromptResult.ResizeToFree
            ? CaptureRegionPolicy.ForLiveCapture(region, out _)
            : null;
    }

    /// <summary>
    /// The window picker (starting from <paramref name="initialSelection"/>), the preview of the
    /// combined layout and the Free size cap, where "Choose again" reopens the picker with the
    /// same windows; null when the user stopped anywhere.
    /// </summary>
    private static async Task<(List<nint> Windows, CaptureRegion Region)?> PickConfirmedWindowsAsync(
        IReadOnlyList<nint>? initialSelection)
    {
        while (true)
        {
            var windows = await new RegionSelectionService().PickWindowsAsync(initialSelection);
            if (windows is null || windows.Count == 0) return null;

            var (layout, ownedBackToFront) = ComputeLayout(windows);
            if (layout.Region is not CaptureRegion region) return null;
            var description = string.Format(Strings.Picker_WindowsPickedFormat, windows.Count, windows.Count == 1 ? "" : "s");
            var confirm = new ConfirmWindow(region, layout.Masks, description,
                WindowEnumerator.OrderBackToFront(windows), ownedBackToFront);
            if (confirm.ShowDialog() != true) return null;

            var size = ViewSizeMeasurer.Measure(region);
            if (!SelectionFeedback.IsOverFreeLimit(size, EntitlementService.Instance.Current))
                return (windows, region);
            var prompt = new UpgradePromptWindow(SelectionFeedback.FormatDimensions(size), UpgradePromptMode.CombineWindows);
            prompt.ShowDialog();
            if (prompt.Result != UpgradePromptResult.ChooseAgain) return null;
            initialSelection = windows;
        }
    }

    /// <summary>The combined layout of <paramref name="windows"/> now, and their attached popups back to front.</summary>
    internal static (TrackedLayout Layout, IReadOnlyList<nint> OwnedBackToFront) ComputeLayout(IReadOnlyList<nint> windows)
    {
        using var tracker = new WindowTracker(windows);
        var layout = tracker.Compute();
        return (layout, WindowEnumerator.OrderBackToFront(tracker.OwnedWindows));
    }

    /// <summary>
    /// Creates, shows and activates an output (tracking <paramref name="windows"/> when given),
    /// after the one-output rule of Free; records the mode for the next start and reports the
    /// capture. Null when the user kept the current output.
    /// </summary>
    internal OutputWindow? CreateOutput(
        CaptureRegion region, IReadOnlyList<nint>? windows, UsageCaptureMode mode, bool fromSavedView)
    {
        if (!FreeLimitGate.CanUseMultipleOutputs && Outputs.Count > 0)
        {
            var prompt = new UpgradePromptWindow("", UpgradePromptMode.OneOutputLimit);
            prompt.ShowDialog();
            if (prompt.Result != UpgradePromptResult.ReplaceCurrent) return null;
            CloseAllOutputs();
        }

        var output = new OutputWindow(region, _nextNumber++);
        output.Closed += (_, _) => OnOutputClosed(output);
        Outputs.Add(output);
        if (windows is not null)
            output.TrackWindows(windows);
        output.Show();
        output.Activate();
        NotifyActivated(output);

        SettingsService.Current.LastUsedMode = mode;
        SettingsService.Save();
        AnalyticsService.Instance.TrackCaptureCompleted(mode, region, windows?.Count ?? 0, fromSavedView);
        return output;
    }

    private void OnOutputClosed(OutputWindow output)
    {
        Outputs.Remove(output);
        if (!ReferenceEquals(LastActive, output)) return;
        LastActive = Outputs.LastOrDefault();
        foreach (var o in Outputs)
            o.RaiseChanged();
    }
}

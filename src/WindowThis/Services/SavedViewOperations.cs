using System.IO;
using System.Windows;
using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Models;
using WindowThis.Properties;

namespace WindowThis.Services;

/// <summary>
/// The saved views (%APPDATA%\WindowThis\saved-views.json): opening one as an output, saving an
/// output as a view, updating, renaming and deleting. Every change is written at once and shown in
/// the tray's Saved views menu.
/// </summary>
public static class SavedViewOperations
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "WindowThis", "saved-views.json");

    private static IReadOnlyList<SavedView>? _views;

    /// <summary>Raised after every change to <see cref="Views"/>.</summary>
    public static event Action? Changed;

    /// <summary>The saved views, read from the file on first use.</summary>
    public static IReadOnlyList<SavedView> Views => _views ??= Load();

    /// <summary>
    /// Opens the view as a new output bound to it. An area whose monitor moved or is gone asks
    /// first (open at the new place, pick a new area, cancel); a composition with windows missing
    /// asks whether to open with those found.
    /// </summary>
    public static void Open(Guid id)
    {
        if (!FreeLimitGate.CanUseSavedViews)
        {
            FreeLimitGate.ShowSavedViewsPrompt();
            return;
        }
        if (Views.FirstOrDefault(v => v.Id == id) is not { } view) return;

        _ = WindowCoordinator.Instance.RunFlowAsync("Open saved view failed", async () =>
        {
            var output = view.Kind == ViewKind.Area
                ? await OpenAreaAsync(view.Area!)
                : OpenComposition(view.Composition!);
            output?.BindSavedView(view.Id, view.Name);
        });
    }

    /// <summary>Asks for a name and saves the output's area or windows as a new view bound to it.</summary>
    public static void SaveAsNew(OutputWindow output)
    {
        if (!FreeLimitGate.CanUseSavedViews)
        {
            FreeLimitGate.ShowSavedViewsPrompt();
            return;
        }
        var dialog = new SavedViewNameWindow(Strings.SavedView_SavePrompt, output.DisplayName,
            showMatchWindowTitlesOption: output.IsTracking);
        if (dialog.ShowDialog() != true) return;

        var view = output.IsTracking
            ? SavedView.CreateComposition(dialog.ResultName, CompositionOf(output, dialog.MatchWindowTitles))
            : SavedView.CreateArea(dialog.ResultName, AreaOf(output));
        Commit([.. Views, view]);
        output.BindSavedView(view.Id, view.Name);
    }

    /// <summary>Replaces the area or windows of the view the output is bound to; id, name and creation time stay.</summary>
    public static void UpdateFromOutput(OutputWindow output)
    {
        if (!FreeLimitGate.CanUseSavedViews)
        {
            FreeLimitGate.ShowSavedViewsPrompt();
            return;
        }
        if (output.SavedViewId is not Guid id || Views.FirstOrDefault(v => v.Id == id) is not { } view) return;

        var updated = output.IsTracking
            ? view with
            {
                Kind = ViewKind.Composition,
                Area = null,
                Composition = CompositionOf(output, view.Composition?.MatchWindowTitles ?? false),
            }
            : view with { Kind = ViewKind.Area, Area = AreaOf(output), Composition = null };
        Commit(Views.Select(v => v.Id == id ? updated : v).ToList());
    }

    /// <summary>Asks for a new name for the view.</summary>
    public static void Rename(Guid id)
    {
        if (Views.FirstOrDefault(v => v.Id == id) is not { } view) return;
        var dialog = new SavedViewNameWindow(Strings.SavedView_RenamePrompt, view.Name);
        if (dialog.ShowDialog() != true || dialog.ResultName == view.Name) return;
        Commit(Views.Select(v => v.Id == id ? view with { Name = dialog.ResultName } : v).ToList());
    }

    public static void Delete(Guid id)
    {
        if (Views.All(v => v.Id != id)) return;
        Commit(Views.Where(v => v.Id != id).ToList());
    }

    private static async Task<OutputWindow?> OpenAreaAsync(AreaSpec area)
    {
        var decision = AreaRelocation.Decide(area, MonitorMetrics.MonitorBounds().Select(ToPhysical).ToList());
        var region = CaptureRegionMapping.FromPhysical(decision.Region);
        if (decision.Outcome != AreaRelocateOutcome.Original)
        {
            var dialog = new SavedAreaRelocateWindow(decision.Outcome, decision.Region);
            dialog.ShowDialog();
            switch (dialog.Choice)
            {
                case SavedAreaRelocateChoice.OpenAtPosition when decision.Outcome == AreaRelocateOutcome.Relocated:
                    break;
                case SavedAreaRelocateChoice.PickNewArea:
                    if (await WindowCoordinator.SelectConfirmedAreaAsync() is not CaptureRegion picked) return null;
                    region = picked;
                    break;
                default:
                    // Cancel, or closed unanswered.
                    return null;
            }
        }
        return WindowCoordinator.Instance.CreateOutput(region, null, UsageCaptureMode.Area, fromSavedView: true);
    }

    private static OutputWindow? OpenComposition(CompositionSpec composition)
    {
        var match = CompositionMatching.Match(
            composition.Windows, WindowEnumerator.ListCandidates(), composition.MatchWindowTitles);
        if (match.Missing.Count > 0)
        {
            var dialog = new MissingCompositionWindowsWindow(match.Missing, match.Found.Count);
            dialog.ShowDialog();
            if (!dialog.OpenWithFound) return null;
        }
        if (match.Found.Count == 0) return null;

        if (WindowCoordinator.ComputeLayout(match.Found).Layout.Region is not CaptureRegion region) return null;
        return WindowCoordinator.Instance.CreateOutput(region, match.Found, UsageCaptureMode.Windows, fromSavedView: true);
    }

    /// <summary>The output's area and the bounds of the monitor holding (most of) it.</summary>
    private static AreaSpec AreaOf(OutputWindow output)
    {
        var region = output.Region;
        var bounds = MonitorMetrics.TryGetMonitorOf(region, out _, out var monitorRect)
            ? ToPhysical(monitorRect)
            : CaptureRegionMapping.ToPhysical(region);
        return new AreaSpec(CaptureRegionMapping.ToPhysical(region), bounds);
    }

    /// <summary>Matchers for the windows the output tracks, and its current size.</summary>
    private static CompositionSpec CompositionOf(OutputWindow output, bool matchWindowTitles)
    {
        var candidates = WindowEnumerator.ListCandidates();
        var sources = output.TrackedSources;
        var tracked = candidates.Where(c => sources.Contains(c.Handle)).ToList();
        return new CompositionSpec(
            CompositionMatching.ToMatchers(tracked, candidates),
            matchWindowTitles,
            output.Region.Width,
            output.Region.Height);
    }

    private static PhysicalRegion ToPhysical(NativeMethods.RECT r) =>
        new(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);

    /// <summary>A missing file gives no views; an unreadable one is logged and left in place.</summary>
    private static IReadOnlyList<SavedView> Load()
    {
        try
        {
            return File.Exists(FilePath)
                ? SavedViewSetDocument.Parse(File.ReadAllText(FilePath)).Views
                : [];
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Failed to read saved views", ex);
            return [];
        }
    }

    /// <summary>Keeps, writes and announces the new list.</summary>
    private static void Commit(IReadOnlyList<SavedView> views)
    {
        _views = views;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, SavedViewSetDocument.Create(views).Serialize());
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Failed to save saved views", ex);
        }
        Changed?.Invoke();
        ((App)Application.Current).Tray?.RefreshSavedViewsMenu(views);
    }
}

using System.ComponentModel;
using WindowThis.Core;
using WindowThis.Services;

namespace WindowThis;

/// <summary>
/// What a saved-views list row shows: name, kind glyph/label, size, and whether running it is
/// gated (Free limit reached) — the Open button dims exactly like the tray's saved-view entries,
/// so a locked view reads right from here instead of only failing on click.
/// </summary>
public sealed class SavedViewItem : INotifyPropertyChanged
{
    private SavedView _view;

    public SavedViewItem(SavedView view)
    {
        // Subscribing to a singleton's event keeps this row alive; Detach must be called when the
        // row is dropped.
        _view = view;
        EntitlementService.Instance.Changed += OnEntitlementsChanged;
    }

    public SavedView View => _view;
    public Guid Id => _view.Id;
    public string Name => _view.Name;

    /// <summary>
    /// Only Area gets its own glyph and label; every other kind falls through to the windows glyph
    /// and label.
    /// </summary>
    public string KindGlyph => _view.Kind == ViewKind.Area
        ? "\uE737"
        : "\uE8A7";

    public string KindLabel => _view.Kind == ViewKind.Area
        ? Properties.Strings.SavedView_KindArea
        : Properties.Strings.SavedView_KindWindows;

    /// <summary>
    /// An empty string when the kind's payload is null, so the size column stays blank instead of
    /// throwing.
    /// </summary>
    public string SizeText => _view.Kind switch
    {
        ViewKind.Area when _view.Area is { } area => $"{area.Region.Width} × {area.Region.Height}",
        ViewKind.Composition when _view.Composition is { } comp => $"{comp.OutputWidth} × {comp.OutputHeight}",
        _ => "",
    };

    /// <summary>Saved-view running is a Pro feature; keep the row fully visible when unlocked.</summary>
    public double ActionOpacity => FreeLimitGate.CanUseSavedViews ? 1.0 : 0.45;
    /// <summary>
    /// Null tooltip when unlocked so no tooltip is shown at all.
    /// </summary>
    public string? ActionToolTip => FreeLimitGate.CanUseSavedViews
        ? null
        : Properties.Strings.SavedView_ProTooltip;

    public void Refresh(SavedView view)
    {
        _view = view;
        // Raises every bound property because the new view may differ in any of them; Id and View
        // are not included.
        RaiseAll();
    }

    public void Detach()
    {
        EntitlementService.Instance.Changed -= OnEntitlementsChanged;
    }

    /// <summary>
    /// Entitlement changes alter opacity and tooltip, so the row repaints without being rebuilt.
    /// </summary>
    private void OnEntitlementsChanged() => RaiseAll();

    private void RaiseAll()
    {
        Raise(nameof(Name));
        Raise(nameof(SizeText));
        Raise(nameof(ActionOpacity));
        Raise(nameof(ActionToolTip));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void Raise(string name) => PropertyChanged?.Invoke(this, new(name));
}

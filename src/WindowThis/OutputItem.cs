/*
 * Exposes one output window to the Windows panel as bindable, mostly computed properties read live
 * from the OutputWindow, FreeLimitGate and the entitlement edition. The constructor subscribes to
 * the window's and EntitlementService's Changed events, and Detach removes both handlers, so it
 * should be called when the card is discarded. A window change raises a refresh of every property
 * unless a rename is in progress. An entitlement change raises only the gated properties by name.
 * The age text does not update with time alone, so the owner calls RefreshAge to update it.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using WindowThis.Properties;
using WindowThis.Services;

namespace WindowThis;

/// <summary>
/// ViewModel for one output window card in the Windows panel.
/// Binds to the underlying <see cref="OutputWindow"/> and forwards change
/// notifications when its state changes.
/// </summary>
public sealed class OutputItem : INotifyPropertyChanged
{
    public OutputItem(OutputWindow window)
    {
        Window = window;
        window.Changed += OnWindowChanged;
        EntitlementService.Instance.Changed += OnEntitlementsChanged;
    }
    public OutputWindow Window { get; }

    public string Name => Window.DisplayName;

    public string SizeText => $"{Window.Region.Width} × {Window.Region.Height}";

    public ImageSource? PreviewSource => Window.PreviewSource;

    public bool KeepOnTop => Window.Topmost;

    /// <summary>
    /// Compared by reference against the coordinator's last active window; it is only re-read when
    /// the window's Changed event refreshes all properties.
    /// </summary>
    public bool IsSelected => ReferenceEquals(WindowCoordinator.Instance.LastActive, Window);

    /// <summary>
    /// The chip appears only when the window is over the free limit and the edition is Free.
    /// </summary>
    public bool ShowFreeOverLimitChip => Window.IsOverFreeLimit
        && EntitlementService.Instance.Edition == WindowThis.Core.Edition.Free;

    public bool IsFrozen => Window.IsFrozen;

    public bool IsPrivacyPaused => Window.IsPrivacyPaused;

    public bool ShowStreamStatus => IsFrozen;

    public string StreamStatusText => Strings.Output_StreamStatus_Frozen;

    public bool ShowPausedTitleBadge => IsPrivacyPaused;

    public bool ShowThumbnailPaused => IsPrivacyPaused;

    public string PrivacyPauseButtonText => IsPrivacyPaused
        ? Strings.Action_ResumeSharing
        : Strings.Action_PrivacyPause;

    /// <summary>
    /// Locked controls are dimmed to 0.45 opacity rather than hidden.
    /// </summary>
    public double PresentationButtonOpacity =>
        FreeLimitGate.CanUsePresentationControls ? 1.0 : 0.45;

    public string? PresentationToolTip =>
        FreeLimitGate.CanUsePresentationControls
            ? null
            : Strings.ProFeature_PresentationControls_Tooltip;

    /// <summary>
    /// When presentation controls are unlocked, the tooltip follows the pause state; otherwise it
    /// shows the pro-feature tooltip regardless of state.
    /// </summary>
    public string? PrivacyPauseToolTip => FreeLimitGate.CanUsePresentationControls
        ? (IsPrivacyPaused ? Strings.Action_ResumeSharing : Strings.Output_PrivacyPause_Tooltip)
        : Strings.ProFeature_PresentationControls_Tooltip;

    public bool CanRename => FreeLimitGate.CanRenameOutputs;

    public string? RenameToolTip => CanRename ? null : Strings.ProFeature_NamedViews_Tooltip;

    public double RenameButtonOpacity => CanRename ? 1.0 : 0.45;

    public string CreatedText
    {
        get
        {
            // Local time is used on both sides, so CreatedAt is compared as a local timestamp.
            var age = DateTime.Now - Window.CreatedAt;
            if (age.TotalSeconds < 45)
            {
                return Strings.Created_JustNow;
            }
            // Up to 44 seconds reads as just now. From 45 seconds to under 90 minutes reads in
            // minutes, with a floor of 1.
            if (age.TotalMinutes < 90)
            {
                // For example, 60 seconds gives 1 minute and an empty plural suffix, while 30
                // minutes gives "s".
                var m = Math.Max(1, (int)Math.Round(age.TotalMinutes));
                return string.Format(Strings.Created_MinutesAgo, m, m == 1 ? "" : "s");
            }
            // Ages from 90 minutes to under 36 hours are rounded to hours, so 100 minutes shows as
            // 2. Anything older is rounded to days, so 36 hours shows as 2.
            if (age.TotalHours < 36)
            {
                return string.Format(Strings.Created_HoursAgo, (int)Math.Round(age.TotalHours));
            }
            return string.Format(Strings.Created_DaysAgo, (int)Math.Round(age.TotalDays));
        }
    }

    private bool _isEditing;
    public bool IsEditing
    {
        get => _isEditing;
        // Both IsEditing and its inverse are raised, so bindings to either side switch together.
        set
        {
            _isEditing = value;
            Raise(nameof(IsEditing));
            Raise(nameof(IsNotEditing));
        }
    }
    public bool IsNotEditing => !_isEditing;

    /// <summary>
    /// Only CreatedText depends on the clock, so only it is raised here.
    /// </summary>
    public void RefreshAge() => Raise(nameof(CreatedText));
    public void Detach()
    {
        Window.Changed -= OnWindowChanged;
        EntitlementService.Instance.Changed -= OnEntitlementsChanged;
    }

    private void OnEntitlementsChanged()
    {
        Raise(nameof(ShowFreeOverLimitChip));
        Raise(nameof(PresentationButtonOpacity));
        Raise(nameof(PresentationToolTip));
        Raise(nameof(PrivacyPauseToolTip));
        Raise(nameof(PrivacyPauseButtonText));
        Raise(nameof(ShowPausedTitleBadge));
        Raise(nameof(ShowThumbnailPaused));
        Raise(nameof(CanRename));
        Raise(nameof(RenameToolTip));
        Raise(nameof(RenameButtonOpacity));
    }

    private void OnWindowChanged()
    {
        // Don't stomp the in-progress rename box — the user sees the
        // caption they're typing into rather than Window.DisplayName.
        if (_isEditing)
        {
            return;
        }
        // An empty property name tells WPF bindings that every property on this object changed.
        Raise(string.Empty);
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void Raise(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

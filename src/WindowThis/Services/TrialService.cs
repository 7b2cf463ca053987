using WindowThis.Core;

namespace WindowThis.Services;

/// <summary>
/// The 14-day trial, anchored at the first run in the settings. Each evaluation saves the latest
/// clock reading as a high-water mark, so setting the clock back never restores days.
/// </summary>
public sealed class TrialService
{
    public static TrialService Instance { get; } = new();

    private TrialService()
    {
    }

    /// <summary>Whole days left, or null unless the trial is active.</summary>
    public int? DaysRemaining => Evaluate() is TrialState.Active active ? active.DaysRemaining : null;

    /// <summary>Starts the trial on the first run, evaluates it and saves the high-water mark.</summary>
    public TrialState Evaluate()
    {
        var settings = SettingsService.Current;
        var now = DateTimeOffset.UtcNow;

        settings.TrialStartedUtc ??= now;
        var state = TrialCalculator.Calculate(now, settings.TrialStartedUtc, settings.TrialLastSeenUtc);

        if (settings.TrialLastSeenUtc is not { } lastSeen || now > lastSeen)
        {
            settings.TrialLastSeenUtc = now;
        }

        SettingsService.Save();
        return state;
    }

    /// <summary>The expiry dialog shows once, and never while a valid activation exists.</summary>
    public bool ShouldShowExpiryDialog() =>
        !SettingsService.Current.TrialExpiryDialogShown
        && !ActivationStore.Instance.HasValidActivation
        && Evaluate() is TrialState.Expired;

    /// <summary>Records that the dialog was shown; the caller saves the settings.</summary>
    public void MarkExpiryDialogShown() => SettingsService.Current.TrialExpiryDialogShown = true;
}

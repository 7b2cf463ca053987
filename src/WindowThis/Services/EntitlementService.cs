using System.Windows;
using System.Windows.Threading;
using WindowThis.Core;

namespace WindowThis.Services;

/// <summary>
/// The edition this computer runs as: Pro or Business from a valid activation, else Trial while
/// the trial runs, else Free.
/// </summary>
public sealed class EntitlementService
{
    public static EntitlementService Instance { get; } = new();

    /// <summary>Raised when <see cref="Refresh"/> finds a different edition or trial day count.</summary>
    public event Action? Changed;

    public Edition Edition { get; private set; }

    public Entitlements Current => Entitlements.For(Edition);

    private TrialState _trial;

    /// <summary>
    /// The activation file is loaded here, so the first edition read already sees it. The trial
    /// can end while the tray program runs, so the edition is evaluated again every hour.
    /// </summary>
    private EntitlementService()
    {
        ActivationStore.Instance.Load();
        _trial = TrialService.Instance.Evaluate();
        Edition = Evaluate(_trial);
        _ = new DispatcherTimer(TimeSpan.FromHours(1), DispatcherPriority.Background,
            (_, _) => Refresh(), Application.Current.Dispatcher);
    }

    /// <summary>Re-evaluates the edition after an activation or deactivation, and every hour.</summary>
    public void Refresh()
    {
        var trial = TrialService.Instance.Evaluate();
        var edition = Evaluate(trial);
        if (edition == Edition && trial == _trial)
        {
            return;
        }

        Edition = edition;
        _trial = trial;
        Changed?.Invoke();
    }

    private static Edition Evaluate(TrialState trial)
    {
        var store = ActivationStore.Instance;
        if (store.HasValidActivation && store.Current is { } activation)
        {
            return activation.Edition;
        }

        return trial is TrialState.Active ? Edition.Trial : Edition.Free;
    }
}

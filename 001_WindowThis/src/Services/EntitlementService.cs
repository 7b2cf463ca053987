using WindowThis.Core;

namespace WindowThis.Services;

/// <summary>
/// The edition this computer runs as: Pro or Business from a valid activation, else Trial while
/// the trial runs, else Free.
/// </summary>
public sealed class EntitlementService
{
    public static EntitlementService Instance { get; } = new();

    /// <summary>Raised when <see cref="Refresh"/> finds a different edition.</summary>
    public event Action? Changed;

    public Edition Edition { get; private set; }

    public Entitlements Current => Entitlements.For(Edition);

    /// <summary>The activation file is loaded here, so the first edition read already sees it.</summary>
    private EntitlementService()
    {
        ActivationStore.Instance.Load();
        Edition = Evaluate();
    }

    /// <summary>Re-evaluates the edition after an activation or deactivation.</summary>
    public void Refresh()
    {
        var edition = Evaluate();
        if (edition == Edition)
        {
            return;
        }

        Edition = edition;
        Changed?.Invoke();
    }

    private static Edition Evaluate()
    {
        var store = ActivationStore.Instance;
        if (store.HasValidActivation && store.Current is { } activation)
        {
            return activation.Edition;
        }

        return TrialService.Instance.Evaluate() is TrialState.Active ? Edition.Trial : Edition.Free;
    }
}

using System.Threading;
using System.Threading.Tasks;

namespace WindowThis.Core;

/// <summary>
/// Abstraction over an external licensing provider. Allows the app to swap or
/// extend providers without changing edition logic.
/// </summary>
public interface ILicenseProvider
{
    /// <summary>Activates the given license key on this machine instance.</summary>
    Task<ActivationResult> ActivateAsync(
        string licenseKey,
        string instanceName,
        CancellationToken cancellationToken = default);

    /// <summary>Re-validates a previously stored activation.</summary>
    Task<ValidationResult> ValidateAsync(
        StoredActivation stored,
        CancellationToken cancellationToken = default);

    /// <summary>Deactivates a previously stored license activation.</summary>
    Task<DeactivationResult> DeactivateAsync(
        StoredActivation stored,
        CancellationToken cancellationToken = default);
}

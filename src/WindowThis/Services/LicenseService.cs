using System.IO;
using System.Net.Http;
using System.Windows;
using WindowThis.Core;

namespace WindowThis.Services;

/// <summary>
/// Activates, deactivates and re-validates this computer's license through the provider, keeps
/// <see cref="ActivationStore"/> in step and refreshes the edition.
/// </summary>
public sealed class LicenseService
{
    /// <summary>How long a validation holds before startup checks the activation again.</summary>
    public static readonly TimeSpan ValidationInterval = TimeSpan.FromDays(7);

    private readonly ILicenseProvider _provider = new LemonSqueezyLicenseProvider();

    public static LicenseService Instance { get; } = new();

    private LicenseService()
    {
    }

    /// <summary>This computer's name as the provider lists the activation.</summary>
    public string InstanceName => Environment.MachineName;

    /// <summary>On success the activation is saved before the edition is refreshed.</summary>
    public async Task<ActivationResult> ActivateAsync(string licenseKey)
    {
        var result = await _provider.ActivateAsync(licenseKey, InstanceName);
        switch (result)
        {
            case ActivationResult.Success success:
                ActivationStore.Instance.Save(success.Activation);
                RefreshEntitlements();
                break;
            case ActivationResult.Failure failure:
                ErrorLog.Write(
                    "License activation failed",
                    new InvalidOperationException($"{failure.Kind}: {failure.Message}"));
                break;
        }

        return result;
    }

    /// <summary>Frees this computer's slot at the provider, then clears the stored activation.</summary>
    public async Task<DeactivationResult> DeactivateAsync()
    {
        var current = ActivationStore.Instance.Current;
        if (current is null)
        {
            return new DeactivationResult.Failure("No license is activated on this computer.");
        }

        var result = await _provider.DeactivateAsync(current);
        switch (result)
        {
            case DeactivationResult.Success:
                ActivationStore.Instance.Clear();
                RefreshEntitlements();
                break;
            case DeactivationResult.Failure failure:
                ErrorLog.Write("License deactivation failed", new InvalidOperationException(failure.Message));
                break;
        }

        return result;
    }

    /// <summary>
    /// Re-validates the activation once its last validation is older than
    /// <see cref="ValidationInterval"/> or lies in the future. A network error keeps it; a refusal clears it.
    /// Never throws: startup does not wait for it.
    /// </summary>
    public async Task RunStartupValidationIfDueAsync()
    {
        try
        {
            var current = ActivationStore.Instance.Current;
            var sinceValidated = DateTimeOffset.UtcNow - current?.LastValidatedUtc;
            // A last validation ahead of the clock counts as due.
            if (current is null || (sinceValidated >= TimeSpan.Zero && sinceValidated < ValidationInterval))
            {
                return;
            }

            var result = await _provider.ValidateAsync(current);
            switch (result)
            {
                case ValidationResult.Valid valid:
                    ActivationStore.Instance.Save(valid.Activation);
                    break;
                case ValidationResult.NetworkError networkError:
                    ErrorLog.Write(
                        "License validation could not reach the server; activation kept",
                        new HttpRequestException(networkError.Message));
                    break;
                case ValidationResult.Invalid invalid:
                    ErrorLog.Write(
                        "License validation refused; activation cleared",
                        new InvalidDataException(invalid.Message));
                    ActivationStore.Instance.Clear();
                    RefreshEntitlements();
                    break;
            }
        }
        catch (Exception ex)
        {
            ErrorLog.Write("License startup validation failed", ex);
        }
    }

    /// <summary>Changed handlers update UI, so the refresh runs on the UI thread.</summary>
    private static void RefreshEntitlements()
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess())
        {
            EntitlementService.Instance.Refresh();
        }
        else
        {
            dispatcher.Invoke(EntitlementService.Instance.Refresh);
        }
    }
}

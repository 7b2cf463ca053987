namespace WindowThis.Core;

/// <summary>Checks on a stored activation that need no provider call.</summary>
public static class ActivationRecords
{
    /// <summary>
    /// True when every field is filled in: a key, an instance id and name, positive product and
    /// variant ids, a paid edition and a validation time. Whether the ids belong to this product is
    /// <see cref="LicensingConfig.TryResolve"/>'s question.
    /// </summary>
    public static bool IsStructurallyValid(StoredActivation activation) =>
        !string.IsNullOrWhiteSpace(activation.LicenseKey)
        && !string.IsNullOrWhiteSpace(activation.InstanceId)
        && !string.IsNullOrWhiteSpace(activation.InstanceName)
        && activation.ProductId > 0
        && activation.VariantId > 0
        && activation.Edition is Edition.Pro or Edition.Business
        && activation.LastValidatedUtc != default;
}

namespace WindowThis.Core;

/// <summary>
/// The locally persisted activation (license INV-12). Field order mirrors
/// license-state-v1.md § Persisted structure; the host adds a format-version
/// wrapper at the JSON root when it owns the file write (Era 09c), not here.
/// </summary>
public sealed record StoredActivation(
    string LicenseKey,
    string InstanceId,
    string InstanceName,
    DateTimeOffset LastValidatedUtc,
    long ProductId,
    long VariantId,
    Edition Edition,
    LicenseKind LicenseKind);

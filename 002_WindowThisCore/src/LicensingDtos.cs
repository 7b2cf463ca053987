namespace WindowThis.Core;

/// <summary>
/// Machine-actionable activation failure category used by the app to show
/// the right guidance (e.g. deactivate-first on <see cref="LimitReached"/>).
/// </summary>
public enum ActivationFailureKind
{
    /// <summary>Wrong or malformed license key.</summary>
    InvalidKey,

    /// <summary>All activations for the license are already in use.</summary>
    LimitReached,

    /// <summary>Any other provider rejection (disabled, expired, etc.).</summary>
    Rejected,

    /// <summary>Transport-level failure.</summary>
    NetworkError,
}

/// <summary>User-facing licensing messages.</summary>
public static class LicensingMessages
{
    /// <summary>
    /// Guidance shown when every activation for a license is in use. Points the
    /// user at the self-service deactivation path first and support second.
    /// </summary>
    public const string ActivationLimitReached =
        "All activations for this license are currently in use. Deactivate the application on another computer or contact support for assistance.";
}

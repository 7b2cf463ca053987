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

    public const string NetworkError =
        "Could not reach the license server. Check your internet connection and try again.";

    public const string InvalidKey =
        "This license key was not found. Check the key and try again.";

    public const string WrongProduct =
        "This license key is not for WindowThis Pro or Business.";
}

/// <summary>Outcome of activating a license key.</summary>
public abstract record ActivationResult
{
    private ActivationResult() { }

    /// <summary>The key was activated; the activation is what the host stores.</summary>
    public sealed record Success(StoredActivation Activation) : ActivationResult;

    /// <summary>The activation failed; <see cref="Message"/> is shown to the user.</summary>
    public sealed record Failure(ActivationFailureKind Kind, string Message) : ActivationResult;
}

/// <summary>Outcome of re-validating a stored activation.</summary>
public abstract record ValidationResult
{
    private ValidationResult() { }

    /// <summary>Still valid; the activation carries the refreshed validation time.</summary>
    public sealed record Valid(StoredActivation Activation) : ValidationResult;

    /// <summary>The provider no longer accepts the activation.</summary>
    public sealed record Invalid(string Message) : ValidationResult;

    /// <summary>The provider could not be reached; the stored activation is kept.</summary>
    public sealed record NetworkError(string Message) : ValidationResult;
}

/// <summary>Outcome of deactivating a stored activation.</summary>
public abstract record DeactivationResult
{
    private DeactivationResult() { }

    public sealed record Success : DeactivationResult;

    public sealed record Failure(string Message) : DeactivationResult;
}

namespace WindowThis.Core;

/// <summary>
/// WindowThis distribution tier.
/// </summary>
public enum Edition
{
    /// <summary>
    /// The order of members fixes their numeric values, so new tiers belong at the end.
    /// </summary>
    Free,
    Trial,
    Pro,
    Business
}

/// <summary>Limits enforced in the Free edition.</summary>
public static class FreeLimits
{
    /// <summary>Largest source capture a Free-edition view may display.</summary>
    public const long MaxViewPixels = 1_000_000;
}

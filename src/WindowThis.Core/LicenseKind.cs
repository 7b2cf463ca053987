namespace WindowThis.Core;

/// <summary>Kind of license that was purchased.</summary>
public enum LicenseKind
{
    /// <summary>
    /// Numeric values follow declaration order; inserting a member shifts the later ones.
    /// </summary>
    Individual,
    Volume,
    Site
}

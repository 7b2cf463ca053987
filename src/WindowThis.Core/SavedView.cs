using System.Text.Json.Serialization;

namespace WindowThis.Core;

/// <summary>
/// A named saved view. Discriminated by <see cref="Kind"/>; exactly the
/// payload matching the kind must be present (<see cref="SavedViewSetDocument"/>
/// validation enforces this on load, and the host only constructs views that
/// satisfy it).
/// </summary>
[JsonConverter(typeof(SavedViewJsonConverter))]
public sealed record SavedView(
    Guid Id,
    string Name,
    DateTime Created,
    ViewKind Kind,
    AreaSpec? Area,
    CompositionSpec? Composition)
{
    /// <summary>
    /// The name is trimmed, so "  Desk  " is stored as "Desk"; id and created default to a fresh
    /// Guid and the current UTC time.
    /// </summary>
    public static SavedView CreateArea(
        string name, AreaSpec area, DateTime? created = null, Guid? id = null) =>
        new(id ?? Guid.NewGuid(), name.Trim(), created ?? DateTime.UtcNow,
            ViewKind.Area, area, null);

    /// <summary>
    /// Composition counterpart: Area stays null so only the payload matching the kind is set.
    /// </summary>
    public static SavedView CreateComposition(
        string name, CompositionSpec composition, DateTime? created = null, Guid? id = null) =>
        new(id ?? Guid.NewGuid(), name.Trim(), created ?? DateTime.UtcNow,
            ViewKind.Composition, null, composition);
}

/// <summary>
/// A saved fixed area: the region and the bounds of the monitor it lay on when saved, so a later
/// session can tell whether the layout changed.
/// </summary>
public sealed record AreaSpec(PhysicalRegion Region, PhysicalRegion Monitor);

/// <summary>
/// A saved set of combined windows, found again by their matchers, and the output size when saved.
/// </summary>
public sealed record CompositionSpec(
    IReadOnlyList<WindowMatcher> Windows,
    bool MatchWindowTitles,
    int OutputWidth,
    int OutputHeight);

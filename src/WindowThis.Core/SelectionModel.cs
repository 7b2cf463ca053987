namespace WindowThis.Core;

/// <summary>
/// A rectangle in physical (device) pixels — the native unit for area
/// capture. The mapping engine converts to and from this; nothing else needs
/// to care which coordinate space it's in.
/// </summary>
public sealed record PhysicalRegion(int X, int Y, int Width, int Height)
{
    /// <summary>
    /// Integer division rounds toward zero, so an odd width puts the center on the left half: X=10,
    /// Width=5 gives CenterX 12.
    /// </summary>
    public int CenterX => X + Width / 2;
    /// <summary>
    /// Same truncation vertically; the center is only exact when Height is even.
    /// </summary>
    public int CenterY => Y + Height / 2;
}

/// <summary>
/// Hints for locating the source window again in a later session. Stored in
/// a view; windows are found again by these attributes (see CompositionMatching),
/// never by a window handle.
/// </summary>
public sealed record WindowMatcher(
    string ProcessName,
    string? WindowClass,
    string? TitlePattern,
    int Ordinal);

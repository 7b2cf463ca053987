namespace WindowThis.Core;

/// <summary>
/// Immutable snapshot of a live window: its handle, owning process, window class,
/// title and z-order position.
/// </summary>
public sealed record WindowCandidate(
    nint Handle,
    string ProcessName,
    string WindowClass,
    string Title,
    int ZOrder);

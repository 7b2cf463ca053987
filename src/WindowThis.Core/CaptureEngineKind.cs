namespace WindowThis.Core;

/// <summary>
/// Selects the default capture engine for new area views.
/// </summary>
public enum CaptureEngineKind
{
    /// <summary>
    /// Classic capture engine.
    /// </summary>
    Classic,

    /// <summary>
    /// Direct capture engine.
    /// </summary>
    Direct
}

namespace WindowThis.Core;

/// <summary>
/// Per-output stream control. Live keeps following the source; Frozen retains its last
/// frame as ordinary content; PrivacyPaused stops source acquisition and paints an
/// explicit paused presentation.
/// </summary>
public enum OutputStreamMode { Live, Frozen, PrivacyPaused }

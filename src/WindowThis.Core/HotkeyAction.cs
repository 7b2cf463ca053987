namespace WindowThis.Core;

/// <summary>
/// Actions that may each own one machine-wide hotkey. Key values must not
/// be renumbered.
/// </summary>
public enum HotkeyAction
{
    /// <summary>
    /// Values are explicit and fixed, so new actions take the next unused number.
    /// </summary>
    StartCapture = 0,
    SelectArea = 1,
    CombineWindows = 2,
    FocusNextOutput = 3,
    ShowControlPanel = 4,
    FreezeResume = 5,
    PrivacyPause = 6,
}

namespace WindowThis.Services;

/// <summary>Which limit or feature an <see cref="UpgradePromptWindow"/> explains.</summary>
public enum UpgradePromptMode
{
    OutputLimit,
    CombineWindows,
    OneOutputLimit,
    NamedViews,
    SavedViews,
    AdvancedHotkeys,
    PresentationControls
}

/// <summary>The button that closed an <see cref="UpgradePromptWindow"/>; Cancel also for a plain close.</summary>
public enum UpgradePromptResult
{
    Cancel,
    GetPro,
    ResizeToFree,
    ChooseAgain,
    ReplaceCurrent
}

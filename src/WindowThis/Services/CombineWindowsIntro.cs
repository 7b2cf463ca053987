namespace WindowThis.Services;

/// <summary>Whether the Combine Windows introduction was already shown (kept in settings).</summary>
public static class CombineWindowsIntro
{
    public static bool WasShown => SettingsService.Current.CombineWindowsIntroShown;

    public static void MarkShown()
    {
        SettingsService.Current.CombineWindowsIntroShown = true;
        SettingsService.Save();
    }
}

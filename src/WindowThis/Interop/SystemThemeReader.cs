using Microsoft.Win32;

namespace WindowThis.Interop;

/// <summary>Reads the Windows "app mode" (light or dark) from the user's personalization settings.</summary>
internal static class SystemThemeReader
{
    private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

    /// <summary>
    /// True when Windows apps use the light theme; a missing or unreadable value counts as light,
    /// the Windows default.
    /// </summary>
    public static bool IsWindowsAppsLightTheme()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
            return key?.GetValue("AppsUseLightTheme") is not int value || value != 0;
        }
        catch (Exception)
        {
            return true;
        }
    }
}

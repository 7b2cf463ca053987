/*
 * Keeps the app's shared font-size and brush resources in step with Windows accessibility
 * settings. Initialize applies the font scale and theme once, then subscribes to high-contrast and
 * user-preference changes, and each of these re-runs ApplyTheme. RefreshAppearance queues the same
 * pass for screens that are built later. ApplyTheme recomputes font sizes first, then either
 * writes system-colour brushes under high contrast or hands a light or dark palette to
 * ThemePalette. All output is written into Application.Current.Resources under fixed keys, so
 * these methods need a running Application.
 */
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace WindowThis.Services;

public static class AccessibilityTheme
{
    /// <summary>
    /// Call this once at startup, because each call adds another pair of event handlers and nothing
    /// here removes them.
    /// </summary>
    public static void Initialize()
    {
        ApplyFontScale();
        ApplyTheme();

        // StaticPropertyChanged reports each changed SystemParameters property by name. Only a
        // HighContrast change re-themes here, and it calls ApplyTheme directly rather than through
        // the dispatcher.
        SystemParameters.StaticPropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(SystemParameters.HighContrast))
            {
                ApplyTheme();
            }
        };

        // Only the Accessibility, General and Window categories re-theme. The work is queued with
        // BeginInvoke so that application resources are touched on the dispatcher thread and not
        // on the thread raising the SystemEvents callback.
        SystemEvents.UserPreferenceChanged += (_, e) =>
        {
            if (e.Category is UserPreferenceCategory.Accessibility
                or UserPreferenceCategory.General
                or UserPreferenceCategory.Window)
            {
                Application.Current.Dispatcher.BeginInvoke(ApplyTheme);
            }
        };
    }

    /// <summary>Re-apply accessible fonts and high-contrast brushes after selection/settings UI builds.</summary>
    public static void RefreshAppearance()
    {
        // The work is queued rather than run inline, so it runs after the current dispatcher work
        // item, such as building the calling view, has finished.
        Application.Current.Dispatcher.BeginInvoke(ApplyTheme);
    }

    private static void ApplyTheme()
    {
        var app = Application.Current;
        ApplyFontScale();

        // High contrast takes precedence over the user's Light/Dark/System choice. The early
        // return stops the palette from overwriting the system-colour brushes.
        if (SystemParameters.HighContrast)
        {
            ApplyHighContrastBrushes(app);

            return;
        }

        // The setting goes through AppAppearance, so a missing or unknown value behaves as System
        // and follows the Windows apps theme.
        var isDark = AppAppearance.ResolveIsDark(
            SettingsService.Current.Appearance);

        ThemePalette.ApplyTo(app, isDark
            ? ThemePalette.Dark
            : ThemePalette.Light);
    }

    private static void ApplyFontScale()
    {
        // Every size is a fixed ratio of the Windows message font size. With a base of 12,
        // Heading1 is 22.2, Heading2 is 19.8, Subheading is 12.96, Small is 11.04 and Caption is
        // 10.2, while Base and Body both stay 12.
        var baseSize = SystemFonts.MessageFontSize;
        var app = Application.Current;
        app.Resources["BaseFontSize"] = baseSize;
        app.Resources["Heading1FontSize"] = baseSize * 1.85;
        app.Resources["Heading2FontSize"] = baseSize * 1.65;
        app.Resources["SubheadingFontSize"] = baseSize * 1.08;
        app.Resources["BodyFontSize"] = baseSize;
        app.Resources["SmallFontSize"] = baseSize * 0.92;
        app.Resources["CaptionFontSize"] = baseSize * 0.85;
    }

    /// <summary>
    /// Maps each app brush key to a Windows system colour, creating new brush instances on every
    /// call. Any key not listed here keeps whatever value the palette last wrote.
    /// </summary>
    private static void ApplyHighContrastBrushes(Application app)
    {
        app.Resources["TextBrush"] = new SolidColorBrush(SystemColors.WindowTextColor);
        app.Resources["TextSecondaryBrush"] = new SolidColorBrush(SystemColors.GrayTextColor);
        app.Resources["BorderBrush"] = new SolidColorBrush(SystemColors.WindowFrameColor);
        app.Resources["PreviewFrameBorderBrush"] = new SolidColorBrush(SystemColors.WindowFrameColor);
        app.Resources["CardBrush"] = new SolidColorBrush(SystemColors.ControlColor);
        app.Resources["SidebarBrush"] = new SolidColorBrush(SystemColors.ControlColor);
        app.Resources["NavSelectedBrush"] = new SolidColorBrush(SystemColors.HighlightColor);
        app.Resources["HoverBrush"] = new SolidColorBrush(SystemColors.HighlightColor);
        app.Resources["WarningTextBrush"] = new SolidColorBrush(SystemColors.WindowTextColor);
        app.Resources["WindowSurfaceBrush"] = new SolidColorBrush(SystemColors.WindowColor);
        app.Resources["InfoBarBackgroundBrush"] = new SolidColorBrush(SystemColors.ControlColor);
        app.Resources["SelectedRowBackgroundBrush"] = new SolidColorBrush(SystemColors.HighlightColor);
        app.Resources["SelectedRowBorderBrush"] = new SolidColorBrush(SystemColors.HighlightColor);
        app.Resources["ControlSurfaceBrush"] = new SolidColorBrush(SystemColors.WindowColor);
        app.Resources["SecondaryBorderBrush"] = new SolidColorBrush(SystemColors.WindowFrameColor);
        app.Resources["ControlPressedBrush"] = new SolidColorBrush(SystemColors.ControlColor);
        app.Resources["ModeCardBorderBrush"] = new SolidColorBrush(SystemColors.WindowFrameColor);
        app.Resources["ModeCardHoverBackgroundBrush"] = new SolidColorBrush(SystemColors.HighlightColor);
        app.Resources["NavSelectedHoverBrush"] = new SolidColorBrush(SystemColors.HighlightColor);
        app.Resources["SwitchTrackOffBrush"] = new SolidColorBrush(SystemColors.GrayTextColor);
        app.Resources["TooltipBackgroundBrush"] = new SolidColorBrush(SystemColors.InfoColor);
        app.Resources["TooltipBorderBrush"] = new SolidColorBrush(SystemColors.WindowFrameColor);
        app.Resources["TrialAccentBrush"] = new SolidColorBrush(SystemColors.HighlightColor);
        app.Resources["LinkForegroundBrush"] = new SolidColorBrush(SystemColors.HotTrackColor);
        app.Resources["DisabledTextBrush"] = new SolidColorBrush(SystemColors.GrayTextColor);
        app.Resources["HotkeyFieldBackgroundBrush"] = new SolidColorBrush(SystemColors.WindowColor);
        app.Resources["HotkeyFieldReadOnlyBackgroundBrush"] = new SolidColorBrush(SystemColors.ControlColor);
        app.Resources["HotkeyPlaceholderForegroundBrush"] = new SolidColorBrush(SystemColors.GrayTextColor);
        app.Resources["HotkeyFieldReadOnlyForegroundBrush"] = new SolidColorBrush(SystemColors.WindowTextColor);
    }
}

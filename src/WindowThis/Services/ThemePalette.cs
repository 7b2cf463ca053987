/*
 * Holds two fixed color palettes, Light and Dark, and pushes one of them into a WPF application's
 * resource dictionary as solid brushes. A caller picks a BrushSet, either one of the two
 * properties or one built by hand, and passes it with the Application to ApplyTo. ApplyTo turns
 * each color into a new SolidColorBrush and stores it under a fixed string key, replacing whatever
 * that key held before. No state is kept between calls, so switching themes just means calling
 * ApplyTo again with the other set.
 */
using System.Windows;
using System.Windows.Media;

namespace WindowThis.Services;

/// <summary>
/// Explicit color palettes for application themes. Utility themes must not inherit Windows accent colors.
/// </summary>
internal static class ThemePalette
{
    /// <summary>
    /// One color per themed resource key, 29 in all. As a positional record struct it compares by
    /// value, so two sets are equal only when every color matches. Construction is positional, but
    /// Light and Dark use named arguments, so reordering the parameters would not silently swap
    /// their colors.
    /// </summary>
    internal readonly record struct BrushSet(
        Color Text,
        Color TextSecondary,
        Color Border,
        Color PreviewFrameBorder,
        Color Card,
        Color Sidebar,
        Color NavSelected,
        Color Hover,
        Color WarningText,
        Color WindowSurface,
        Color InfoBarBackground,
        Color SelectedRowBackground,
        Color SelectedRowBorder,
        Color ControlSurface,
        Color SecondaryBorder,
        Color ControlPressed,
        Color ModeCardBorder,
        Color ModeCardHoverBackground,
        Color NavSelectedHover,
        Color SwitchTrackOff,
        Color TooltipBackground,
        Color TooltipBorder,
        Color TrialAccent,
        Color LinkForeground,
        Color DisabledText,
        Color HotkeyFieldBackground,
        Color HotkeyFieldReadOnlyBackground,
        Color HotkeyPlaceholderText,
        Color HotkeyFieldReadOnlyForeground);

    /// <summary>
    /// An expression-bodied property, so each read builds a fresh struct rather than returning a
    /// shared instance. Every Color.FromRgb value is fully opaque (alpha 255), and Colors.White is
    /// opaque as well.
    /// </summary>
    internal static BrushSet Light => new(
        Text: Color.FromRgb(0x1B, 0x1F, 0x24),
        TextSecondary: Color.FromRgb(0x5B, 0x64, 0x70),
        Border: Color.FromRgb(0xE1, 0xE5, 0xEB),
        PreviewFrameBorder: Color.FromRgb(0xB8, 0xC1, 0xCC),
        Card: Color.FromRgb(0xF7, 0xF8, 0xFA),
        Sidebar: Color.FromRgb(0xF5, 0xF7, 0xFA),
        NavSelected: Color.FromRgb(0xDC, 0xE8, 0xFD),
        Hover: Color.FromRgb(0xEA, 0xEE, 0xF4),
        WarningText: Color.FromRgb(0xB4, 0x23, 0x18),
        WindowSurface: Colors.White,
        InfoBarBackground: Color.FromRgb(0xF1, 0xF3, 0xF7),
        SelectedRowBackground: Color.FromRgb(0xEE, 0xF4, 0xFF),
        SelectedRowBorder: Color.FromRgb(0xA9, 0xC4, 0xF5),
        ControlSurface: Colors.White,
        SecondaryBorder: Color.FromRgb(0xCB, 0xD1, 0xDA),
        ControlPressed: Color.FromRgb(0xDD, 0xE3, 0xEC),
        ModeCardBorder: Color.FromRgb(0xD6, 0xDC, 0xE5),
        ModeCardHoverBackground: Color.FromRgb(0xF5, 0xF9, 0xFF),
        NavSelectedHover: Color.FromRgb(0xC8, 0xDA, 0xFC),
        SwitchTrackOff: Color.FromRgb(0xB4, 0xBB, 0xC6),
        TooltipBackground: Colors.White,
        TooltipBorder: Color.FromRgb(0xCB, 0xD1, 0xDA),
        TrialAccent: Color.FromRgb(0x0F, 0x62, 0xFE),
        LinkForeground: Color.FromRgb(0x0F, 0x62, 0xFE),
        DisabledText: Color.FromRgb(0x8A, 0x92, 0x9E),
        HotkeyFieldBackground: Colors.White,
        HotkeyFieldReadOnlyBackground: Color.FromRgb(0xF1, 0xF3, 0xF7),
        HotkeyPlaceholderText: Color.FromRgb(0x5B, 0x64, 0x70),
        HotkeyFieldReadOnlyForeground: Color.FromRgb(0x37, 0x41, 0x51));

    /// <summary>
    /// Built the same way as Light, with fresh values on every read. Several roles share one color
    /// here, such as Border, SecondaryBorder, ModeCardBorder and TooltipBorder. Each of them still
    /// gets its own brush in ApplyTo.
    /// </summary>
    internal static BrushSet Dark => new(
        Text: Color.FromRgb(0xF3, 0xF4, 0xF6),
        TextSecondary: Color.FromRgb(0xB2, 0xBD, 0xCC),
        Border: Color.FromRgb(0x41, 0x49, 0x54),
        PreviewFrameBorder: Color.FromRgb(0x56, 0x5F, 0x6B),
        Card: Color.FromRgb(0x29, 0x2E, 0x36),
        Sidebar: Color.FromRgb(0x16, 0x19, 0x1F),
        NavSelected: Color.FromRgb(0x24, 0x3B, 0x5C),
        Hover: Color.FromRgb(0x32, 0x39, 0x45),
        WarningText: Color.FromRgb(0xF9, 0x70, 0x66),
        WindowSurface: Color.FromRgb(0x1C, 0x1F, 0x24),
        InfoBarBackground: Color.FromRgb(0x22, 0x26, 0x2E),
        SelectedRowBackground: Color.FromRgb(0x29, 0x2F, 0x38),
        SelectedRowBorder: Color.FromRgb(0x39, 0x78, 0xF5),
        ControlSurface: Color.FromRgb(0x29, 0x2E, 0x36),
        SecondaryBorder: Color.FromRgb(0x41, 0x49, 0x54),
        ControlPressed: Color.FromRgb(0x1E, 0x23, 0x2B),
        ModeCardBorder: Color.FromRgb(0x41, 0x49, 0x54),
        ModeCardHoverBackground: Color.FromRgb(0x30, 0x36, 0x40),
        NavSelectedHover: Color.FromRgb(0x2E, 0x4A, 0x72),
        SwitchTrackOff: Color.FromRgb(0x5C, 0x64, 0x70),
        TooltipBackground: Color.FromRgb(0x29, 0x2E, 0x36),
        TooltipBorder: Color.FromRgb(0x41, 0x49, 0x54),
        TrialAccent: Color.FromRgb(0x78, 0xA8, 0xFF),
        LinkForeground: Color.FromRgb(0x6E, 0xA8, 0xFF),
        DisabledText: Color.FromRgb(0x9A, 0xA5, 0xB5),
        HotkeyFieldBackground: Color.FromRgb(0x29, 0x2E, 0x36),
        HotkeyFieldReadOnlyBackground: Color.FromRgb(0x22, 0x26, 0x2E),
        HotkeyPlaceholderText: Color.FromRgb(0x8B, 0x97, 0xA8),
        HotkeyFieldReadOnlyForeground: Color.FromRgb(0xF3, 0xF4, 0xF6));

    /// <summary>
    /// Assigns through the ResourceDictionary indexer, which adds a missing key and overwrites an
    /// existing one. Calling it again with another set therefore swaps the theme in place. Markup
    /// that reads these keys through DynamicResource picks up the new brushes, while StaticResource
    /// lookups that were already resolved keep the old ones.
    /// </summary>
    internal static void ApplyTo(Application app, BrushSet set)
    {
        // The key is the BrushSet member name plus "Brush". XAML that looks up a different
        // spelling will not find the themed value.
        app.Resources["TextBrush"] = Brush(set.Text);
        app.Resources["TextSecondaryBrush"] = Brush(set.TextSecondary);
        app.Resources["BorderBrush"] = Brush(set.Border);
        app.Resources["PreviewFrameBorderBrush"] = Brush(set.PreviewFrameBorder);
        app.Resources["CardBrush"] = Brush(set.Card);
        app.Resources["SidebarBrush"] = Brush(set.Sidebar);
        app.Resources["NavSelectedBrush"] = Brush(set.NavSelected);
        app.Resources["HoverBrush"] = Brush(set.Hover);
        app.Resources["WarningTextBrush"] = Brush(set.WarningText);
        app.Resources["WindowSurfaceBrush"] = Brush(set.WindowSurface);
        app.Resources["InfoBarBackgroundBrush"] = Brush(set.InfoBarBackground);
        app.Resources["SelectedRowBackgroundBrush"] = Brush(set.SelectedRowBackground);
        app.Resources["SelectedRowBorderBrush"] = Brush(set.SelectedRowBorder);
        app.Resources["ControlSurfaceBrush"] = Brush(set.ControlSurface);
        app.Resources["SecondaryBorderBrush"] = Brush(set.SecondaryBorder);
        app.Resources["ControlPressedBrush"] = Brush(set.ControlPressed);
        app.Resources["ModeCardBorderBrush"] = Brush(set.ModeCardBorder);
        app.Resources["ModeCardHoverBackgroundBrush"] = Brush(set.ModeCardHoverBackground);
        app.Resources["NavSelectedHoverBrush"] = Brush(set.NavSelectedHover);
        app.Resources["SwitchTrackOffBrush"] = Brush(set.SwitchTrackOff);
        app.Resources["TooltipBackgroundBrush"] = Brush(set.TooltipBackground);
        app.Resources["TooltipBorderBrush"] = Brush(set.TooltipBorder);
        app.Resources["TrialAccentBrush"] = Brush(set.TrialAccent);
        app.Resources["LinkForegroundBrush"] = Brush(set.LinkForeground);
        app.Resources["DisabledTextBrush"] = Brush(set.DisabledText);
        app.Resources["HotkeyFieldBackgroundBrush"] = Brush(set.HotkeyFieldBackground);
        app.Resources["HotkeyFieldReadOnlyBackgroundBrush"] = Brush(set.HotkeyFieldReadOnlyBackground);
        // This key breaks the naming pattern: the HotkeyPlaceholderText color is stored as
        // HotkeyPlaceholderForegroundBrush. Markup must use this key, and renaming either side
        // alone disconnects them.
        app.Resources["HotkeyPlaceholderForegroundBrush"] = Brush(set.HotkeyPlaceholderText);
        app.Resources["HotkeyFieldReadOnlyForegroundBrush"] = Brush(set.HotkeyFieldReadOnlyForeground);
    }

    /// <summary>
    /// Creates a new, unfrozen brush on each call, so no two keys share a brush instance, even when
    /// their colors are identical.
    /// </summary>
    private static SolidColorBrush Brush(Color c) => new(c);
}

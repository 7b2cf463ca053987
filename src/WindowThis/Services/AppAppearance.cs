/*
 * Interprets the stored appearance setting as one of three fixed names and resolves it to either
 * dark or light.
 */
using System.Windows;
using Microsoft.Win32;
using WindowThis.Interop;

namespace WindowThis.Services;

public static class AppAppearance
{
    public const string Light = "Light";
    public const string Dark = "Dark";
    public const string System = "System";

    /// <summary>
    /// The match is exact, so null, unknown text or different casing such as "dark" all become
    /// System.
    /// </summary>
    public static string Normalize(string? value) =>
        value is Light or Dark or AppAppearance.System
            ? value
            : AppAppearance.System;

    /// <summary>
    /// System follows the Windows apps theme and is inverted because the reader reports whether
    /// that theme is light.
    /// </summary>
    public static bool ResolveIsDark(string? appearance) =>
        Normalize(appearance) switch
        {
            Light => false,
            Dark => true,
            _ => !SystemThemeReader.IsWindowsAppsLightTheme()
        };
}

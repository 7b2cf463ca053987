using WindowThis.Core;

namespace WindowThis.Services;

/// <summary>
/// Everything the user can set, plus the small amount of state the app keeps between runs.
/// Stored as JSON by <see cref="SettingsService"/>.
/// </summary>
public sealed class AppSettings
{
    /// <summary>Light, Dark or System (see <see cref="AppAppearance"/>).</summary>
    public string Appearance { get; set; } = AppAppearance.System;

    // Window options.
    public bool KeepOnTop { get; set; }
    public bool ShowBorder { get; set; } = true;
    public bool RememberSizeAndPosition { get; set; } = true;

    // Capture.
    public bool ShowCursor { get; set; } = true;
    public int FrameRate { get; set; } = 30;
    public CaptureEngineKind CaptureEngine { get; set; } = CaptureEngineKind.Classic;
    public bool StartInLastUsedMode { get; set; }
    /// <summary>The mode of the last created output; null until the first capture.</summary>
    public UsageCaptureMode? LastUsedMode { get; set; }
    public bool CombineWindowsIntroShown { get; set; }

    /// <summary>Global hotkeys other than Ctrl+Shift+W, by action (Pro).</summary>
    public Dictionary<HotkeyAction, HotkeyBinding> Hotkeys { get; set; } = new();

    // Privacy.
    public string PrivacyPauseMessage { get; set; } = "";
    public bool ShareAnonymousUsageAnalytics { get; set; }
    public string AnalyticsDistinctId { get; set; } = "";
    public bool AllowLocalUiScreenshots { get; set; }

    // Last output window bounds, in WPF units.
    public double? OutLeft { get; set; }
    public double? OutTop { get; set; }
    public double? OutWidth { get; set; }
    public double? OutHeight { get; set; }

    // Control panel bounds, in WPF units.
    public double? MainLeft { get; set; }
    public double? MainTop { get; set; }
    public double? MainWidth { get; set; }
    public double? MainHeight { get; set; }

    // Trial: anchor at first run and the high-water mark of the clock.
    public DateTimeOffset? TrialStartedUtc { get; set; }
    public DateTimeOffset? TrialLastSeenUtc { get; set; }
    public bool TrialExpiryDialogShown { get; set; }
}

/// <summary>A global hotkey: MOD_* flags as RegisterHotKey takes them, and a virtual-key code.</summary>
public sealed record HotkeyBinding(uint Modifiers, uint VirtualKey);

/// <summary>The capture method setting (Help topic "Capture method").</summary>
public static class CaptureSettings
{
    public static CaptureEngineKind Engine => SettingsService.Current.CaptureEngine;
}

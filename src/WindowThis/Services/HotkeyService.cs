using System.Windows;
using System.Windows.Input;
using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Properties;

namespace WindowThis.Services;

/// <summary>
/// Registers the global hotkeys on the tray window and turns its WM_HOTKEY messages into
/// <see cref="HotkeyAction"/>s. Ctrl+Shift+W starts a capture in every edition; the other actions
/// use the bindings saved in settings while the edition allows advanced hotkeys. Each action's
/// fixed enum value is its hotkey id.
/// </summary>
public sealed class HotkeyService
{
    private readonly HashSet<HotkeyAction> _registered = new();
    private readonly List<HotkeyAction> _failed = new();
    private nint _hwnd;

    public static HotkeyService Instance { get; } = new();

    private HotkeyService() { }

    /// <summary>Raised on the UI thread when a registered hotkey is pressed.</summary>
    public event Action<HotkeyAction>? ActionTriggered;

    /// <summary>
    /// The default bindings (Settings "Reset to defaults"). StartCapture's Ctrl+Shift+W is fixed;
    /// the others are suggestions for the Pro actions.
    /// </summary>
    public static IReadOnlyDictionary<HotkeyAction, HotkeyBinding> DefaultBindings { get; } =
        new Dictionary<HotkeyAction, HotkeyBinding>
        {
            [HotkeyAction.StartCapture] = new(NativeMethods.MOD_CONTROL | NativeMethods.MOD_SHIFT, 'W'),
            [HotkeyAction.SelectArea] = new(NativeMethods.MOD_CONTROL | NativeMethods.MOD_SHIFT, 'A'),
            [HotkeyAction.CombineWindows] = new(NativeMethods.MOD_CONTROL | NativeMethods.MOD_SHIFT, 'X'),
            [HotkeyAction.FocusNextOutput] = new(NativeMethods.MOD_CONTROL | NativeMethods.MOD_SHIFT, 'G'),
            [HotkeyAction.ShowControlPanel] = new(NativeMethods.MOD_CONTROL | NativeMethods.MOD_SHIFT, 'Y'),
            [HotkeyAction.FreezeResume] = new(NativeMethods.MOD_CONTROL | NativeMethods.MOD_SHIFT, 'L'),
            [HotkeyAction.PrivacyPause] = new(NativeMethods.MOD_CONTROL | NativeMethods.MOD_SHIFT, 'U'),
        };

    /// <summary>Whether Ctrl+Shift+W is registered (another app may own it).</summary>
    public bool StartCaptureRegistered => _registered.Contains(HotkeyAction.StartCapture);

    /// <summary>Actions whose binding RegisterHotKey refused at the last registration.</summary>
    public IReadOnlyCollection<HotkeyAction> FailedActions => _failed;

    /// <summary>Registers the hotkeys against <paramref name="hwnd"/>, which receives WM_HOTKEY.</summary>
    public void Attach(nint hwnd)
    {
        _hwnd = hwnd;
        Reload();
    }

    /// <summary>Unregisters every hotkey and registers them again from the current settings and edition.</summary>
    public void Reload()
    {
        // RegisterHotKey only accepts a window of the calling thread, so a change reported from
        // another thread is handed to the UI thread.
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            dispatcher.Invoke(Reload);
            return;
        }

        UnregisterAll();
        if (_hwnd == 0) return;

        Register(HotkeyAction.StartCapture, DefaultBindings[HotkeyAction.StartCapture]);
        if (!FreeLimitGate.CanUseAdvancedHotkeys) return;
        foreach (var (action, binding) in SettingsService.Current.Hotkeys)
        {
            if (action == HotkeyAction.StartCapture || !Enum.IsDefined(action) || binding.VirtualKey == 0)
                continue;
            Register(action, binding);
        }
    }

    public void UnregisterAll()
    {
        foreach (var action in _registered)
            NativeMethods.UnregisterHotKey(_hwnd, (int)action);
        _registered.Clear();
        _failed.Clear();
    }

    /// <summary>Raises <see cref="ActionTriggered"/> for a registered hotkey id; false for any other id.</summary>
    public bool TryHandleHotKey(int id)
    {
        if (!Enum.IsDefined(typeof(HotkeyAction), id)) return false;
        var action = (HotkeyAction)id;
        if (!_registered.Contains(action)) return false;
        ActionTriggered?.Invoke(action);
        return true;
    }

    /// <summary>The binding as shown to the user, e.g. "Ctrl + Shift + W".</summary>
    public static string Describe(HotkeyBinding binding)
    {
        var parts = new List<string>();
        if ((binding.Modifiers & NativeMethods.MOD_WIN) != 0) parts.Add("Win");
        if ((binding.Modifiers & NativeMethods.MOD_CONTROL) != 0) parts.Add(Strings.Hotkey_Ctrl);
        if ((binding.Modifiers & NativeMethods.MOD_ALT) != 0) parts.Add("Alt");
        if ((binding.Modifiers & NativeMethods.MOD_SHIFT) != 0) parts.Add(Strings.Hotkey_Shift);
        parts.Add(KeyName(binding.VirtualKey));
        return string.Join(" + ", parts);
    }

    private void Register(HotkeyAction action, HotkeyBinding binding)
    {
        // MOD_NOREPEAT: holding the keys down triggers the action once.
        if (NativeMethods.RegisterHotKey(_hwnd, (int)action, binding.Modifiers | NativeMethods.MOD_NOREPEAT, binding.VirtualKey))
            _registered.Add(action);
        else
            _failed.Add(action);
    }

    private static string KeyName(uint virtualKey)
    {
        // Letters and digits share their virtual-key codes with ASCII; F1..F24 are 0x70..0x87.
        if (virtualKey is >= 'A' and <= 'Z' or >= '0' and <= '9')
            return ((char)virtualKey).ToString();
        if (virtualKey is >= 0x70 and <= 0x87)
            return "F" + (virtualKey - 0x6F);
        if (virtualKey == 0x1B)
            return Strings.Hotkey_Esc;
        return KeyInterop.KeyFromVirtualKey((int)virtualKey).ToString();
    }
}

using WindowThis.Interop;

namespace WindowThis.Services;

/// <summary>Keeps one WindowThis per user session; a second start wakes the first one.</summary>
public static class SingleInstance
{
    private const string MutexName = @"Local\WindowThis.SingleInstance";
    /// <summary>TrayHost's title; its window procedure opens the main window on WM_APP + 2.</summary>
    private const string TrayWindowTitle = "WindowThis Tray";
    private const uint WakeMessage = 0x8002;

    /// <summary>
    /// True with the owned mutex for the first instance. A later instance posts the wake message
    /// to the running tray window and gets false and no mutex.
    /// </summary>
    public static bool TryBegin(out Mutex? mutex)
    {
        mutex = new Mutex(initiallyOwned: true, MutexName, out var createdNew);
        if (createdNew) return true;

        mutex.Dispose();
        mutex = null;
        var tray = NativeMethods.FindWindowW(null, TrayWindowTitle);
        if (tray != 0)
            NativeMethods.PostMessageW(tray, WakeMessage, 0, 0);
        return false;
    }
}

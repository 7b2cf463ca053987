using System.Windows;

namespace WindowThis.Services;

/// <summary>
/// Opens the in-app help window. Only one is open at a time; asking again brings it forward.
/// </summary>
public static class HelpService
{
    /// <summary>The open help window, cleared when it closes.</summary>
    private static HelpWindow? _window;

    /// <summary>
    /// Restores and activates the open help window, or opens a new one. It is owned by
    /// <paramref name="owner"/> only while that window is on screen: an owner must already have
    /// been shown, and a minimized owner would keep the help window hidden with it. A new window
    /// opens on <paramref name="topicId"/> when given.
    /// </summary>
    public static void Show(Window? owner, string? topicId = null)
    {
        if (_window is not null)
        {
            if (_window.WindowState == WindowState.Minimized)
            {
                _window.WindowState = WindowState.Normal;
            }
            _window.Activate();
            return;
        }

        var window = new HelpWindow(topicId);
        if (owner is { IsLoaded: true, IsVisible: true } && owner.WindowState != WindowState.Minimized)
        {
            window.Owner = owner;
        }
        else
        {
            // CenterOwner has nothing to center on without an owner.
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        window.Closed += (_, _) => _window = null;
        _window = window;
        window.Show();
    }
}

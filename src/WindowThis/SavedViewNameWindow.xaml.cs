using System.Windows;
using System.Windows.Interop;
using WindowThis.Interop;

namespace WindowThis;

/// <summary>
/// Small modal text-input window — used to name a new saved view.
/// </summary>
public partial class SavedViewNameWindow : Window
{
    /// <summary>The trimmed name the user confirmed. Only valid when <see cref="Window.ShowDialog"/> returned true.</summary>
    public string ResultName { get; private set; }

    /// <summary>Whether the user wants the saved view to reopen onto windows with matching titles (only when offered).</summary>
    public bool MatchWindowTitles => MatchWindowTitlesCheck.IsChecked == true;

    public SavedViewNameWindow(string prompt, string? initialName = null, bool showMatchWindowTitlesOption = false, bool matchWindowTitles = false)
    {
        InitializeComponent();
        PromptText.Text = prompt;
        NameBox.Text = initialName ?? "";
        if (showMatchWindowTitlesOption)
        {
            MatchWindowTitlesPanel.Visibility = Visibility.Visible;
            MatchWindowTitlesCheck.IsChecked = matchWindowTitles;
        }

        // Excluded from capture; the name box takes focus once the window is loaded.
        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new WindowInteropHelper(this).Handle);
        // Focus and select-all run after load so typing replaces any initial name at once.
        Loaded += (_, _) =>
        {
            NameBox.Focus();
            NameBox.SelectAll();
        };
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Whitespace-only names count as empty and are rejected.
        var trimmed = NameBox.Text.Trim();
        if (trimmed.Length == 0)
            return; // Leave the dialog open so the user knows nothing was accepted.
        ResultName = trimmed;
        // Setting DialogResult closes a window shown with ShowDialog.
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}

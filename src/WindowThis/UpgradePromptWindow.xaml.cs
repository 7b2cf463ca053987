/*
 * A prompt window that explains which paid feature a blocked action needs and lets the user choose
 * how to continue. The constructor rewrites the headline, detail and price text for the given mode
 * and switches which action panel is visible. Each button handler stores a choice in Result and
 * closes the window, so callers read Result only after it has closed. Once its native handle
 * exists, the window hides itself from screen capture, and once loaded it pulls itself to the
 * foreground.
 */
using System.Windows;
using System.Windows.Interop;
using WindowThis.Interop;
using WindowThis.Services;

namespace WindowThis;

public partial class UpgradePromptWindow : Window
{
    /// <summary>
    /// Result defaults to Cancel, so closing the window by any route other than a button reports
    /// Cancel.
    /// </summary>
    public UpgradePromptResult Result { get; private set; } = UpgradePromptResult.Cancel;

    /// <summary>
    /// normalizedSizeText is shown only in the final branch (OutputLimit, CombineWindows and any
    /// unlisted mode); the feature modes ignore it.
    /// </summary>
    public UpgradePromptWindow(
        string normalizedSizeText,
        UpgradePromptMode mode = UpgradePromptMode.OutputLimit)
    {
        InitializeComponent();

        // Each feature branch collapses FreeSizeLine and AreaActions, reuses ProSizeLine as the
        // comparison line with extra top margin, and shows its own actions panel.
        if (mode == UpgradePromptMode.OneOutputLimit)
        {
            HeadlineText.Text = "WindowThis Free supports one live window at a time.";
            SelectedSizeText.Visibility = Visibility.Collapsed;
            FreeSizeLine.Visibility = Visibility.Collapsed;
            ProSizeLine.Text = "WindowThis Pro lets you run multiple live windows at once.";
            ProSizeLine.Margin = new Thickness(0, 10, 0, 0);
            PriceText.Text = "$19.99 one-time · No subscription";
            AreaActions.Visibility = Visibility.Collapsed;
            OneOutputActions.Visibility = Visibility.Visible;
        }
        else if (mode == UpgradePromptMode.NamedViews)
        {
            HeadlineText.Text = "Naming views requires WindowThis Pro";
            SelectedSizeText.Text = "Custom names appear in the window title so they are easy to pick in meeting software.";
            SelectedSizeText.Visibility = Visibility.Visible;
            FreeSizeLine.Visibility = Visibility.Collapsed;
            ProSizeLine.Text = "WindowThis Free keeps the default names (Area 1…, Windows 1…).";
            ProSizeLine.Margin = new Thickness(0, 10, 0, 0);
            PriceText.Text = "$19.99 one-time · No subscription";
            AreaActions.Visibility = Visibility.Collapsed;
            NamedViewsActions.Visibility = Visibility.Visible;
        }
        else if (mode == UpgradePromptMode.SavedViews)
        {
            HeadlineText.Text = "Saved Views require WindowThis Pro";
            SelectedSizeText.Text = "Save areas and window compositions, then reopen them with one click before your next meeting.";
            SelectedSizeText.Visibility = Visibility.Visible;
            FreeSizeLine.Visibility = Visibility.Collapsed;
            ProSizeLine.Text = "Trial and Pro include Saved Views.";
            ProSizeLine.Margin = new Thickness(0, 10, 0, 0);
            PriceText.Text = "$19.99 one-time · No subscription";
            AreaActions.Visibility = Visibility.Collapsed;
            SavedViewsActions.Visibility = Visibility.Visible;
        }
        else if (mode == UpgradePromptMode.AdvancedHotkeys)
        {
            HeadlineText.Text = "Advanced hotkeys require WindowThis Pro";
            SelectedSizeText.Text =
                "Assign global shortcuts to select an area, combine windows, open a saved view, and more.";
            SelectedSizeText.Visibility = Visibility.Visible;
            FreeSizeLine.Visibility = Visibility.Collapsed;
            ProSizeLine.Text = "WindowThis Free includes Ctrl+Shift+W to start capture.";
            ProSizeLine.Margin = new Thickness(0, 10, 0, 0);
            PriceText.Text = "$19.99 one-time · No subscription";
            AreaActions.Visibility = Visibility.Collapsed;
            AdvancedHotkeysActions.Visibility = Visibility.Visible;
        }
        else if (mode == UpgradePromptMode.PresentationControls)
        {
            HeadlineText.Text = "Freeze and Privacy Pause require WindowThis Pro";
            SelectedSizeText.Text =
                "Hold the last frame for viewers while you work locally, or show a privacy screen instead of live content.";
            SelectedSizeText.Visibility = Visibility.Visible;
            FreeSizeLine.Visibility = Visibility.Collapsed;
            ProSizeLine.Text = "Trial and Pro include freeze, privacy pause, and their hotkeys.";
            ProSizeLine.Margin = new Thickness(0, 10, 0, 0);
            PriceText.Text = "$19.99 one-time · No subscription";
            AreaActions.Visibility = Visibility.Collapsed;
            PresentationControlsActions.Visibility = Visibility.Visible;
        }
        else
        {
            // OutputLimit and CombineWindows share this text. Only CombineWindows swaps
            // AreaActions for CombineActions, so any other mode that reaches this branch keeps the
            // area actions.
            SelectedSizeText.Text = $"Your selected area is {normalizedSizeText}.";
            PriceText.Text = "$19.99 one-time · No subscription";

            if (mode == UpgradePromptMode.CombineWindows)
            {
                AreaActions.Visibility = Visibility.Collapsed;
                CombineActions.Visibility = Visibility.Visible;
            }
        }

        // SourceInitialized fires once the window handle exists but before the window is first
        // shown, so the capture exclusion is in place from the first frame.
        SourceInitialized += (_, _) =>
        {
            var handle = new WindowInteropHelper(this).Handle;
            NativeMethods.ExcludeFromCapture(handle);
        };

        // Uses the native SetForegroundWindow together with WPF's Activate to raise the prompt and
        // give it focus once it has been laid out.
        Loaded += (_, _) =>
        {
            var handle = new WindowInteropHelper(this).Handle;
            NativeMethods.SetForegroundWindow(handle);
            Activate();
        };
    }

    private void GetPro_Click(object sender, RoutedEventArgs e)
    {
        // Result is set before Close, so it is already in place when the caller reads it after
        // closing. The purchase page is opened before the window closes.
        Result = UpgradePromptResult.GetPro;
        FreeLimitGate.OpenPurchasePage();
        Close();
    }

    private void Resize_Click(object sender, RoutedEventArgs e)
    {
        // Resize, ChooseAgain and Replace only record the choice; the caller acts on it after the
        // window closes.
        Result = UpgradePromptResult.ResizeToFree;
        Close();
    }

    private void ChooseAgain_Click(object sender, RoutedEventArgs e)
    {
        Result = UpgradePromptResult.ChooseAgain;
        Close();
    }

    private void Replace_Click(object sender, RoutedEventArgs e)
    {
        Result = UpgradePromptResult.ReplaceCurrent;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Result = UpgradePromptResult.Cancel;
        Close();
    }
}

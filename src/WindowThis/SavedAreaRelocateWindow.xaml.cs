using System.Windows;
using System.Windows.Interop;
using WindowThis.Core;
using WindowThis.Interop;

namespace WindowThis;

/// <summary>
/// Warning dialog shown when a saved area's monitor changed and the pixel area was remapped onto the
/// current layout, or when the region can't be used at all.
/// </summary>
public partial class SavedAreaRelocateWindow : Window
{
    /// <summary>The user's answer, set when a button is clicked.</summary>
    public SavedAreaRelocateChoice Choice { get; private set; }

    /// <summary>
    /// Builds the dialog text from the outcome; region is only read for its width and height, and
    /// only when the outcome is not Unavailable.
    /// </summary>
    public SavedAreaRelocateWindow(AreaRelocateOutcome outcome, PhysicalRegion region)
    {
        InitializeComponent();

        if (outcome == AreaRelocateOutcome.Unavailable)
        {
            HeadlineText.Text = "This saved area is not available";
            BodyText.Text = "The monitor for this saved area is missing or the layout changed too much. Pick a new area or cancel.";
            // A blocked area has nothing to open, so only "Pick new area" and Cancel stay visible.
            OpenButton.Visibility = Visibility.Collapsed;
        }
        else
        {
            HeadlineText.Text = "This saved area moved";
            BodyText.Text = outcome == AreaRelocateOutcome.Relocated
                ? $"The area will open at {region.Width} × {region.Height} on the nearest matching monitor."
                : $"The area will open at {region.Width} × {region.Height} at the saved position.";
        }

        // The handle exists from SourceInitialized on, so the capture exclusion is applied before
        // the dialog is first shown.
        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new WindowInteropHelper(this).Handle);
        // Foreground is requested once the window is loaded and visible.
        Loaded += (_, _) =>
        {
            var handle = new WindowInteropHelper(this).Handle;
            NativeMethods.SetForegroundWindow(handle);
            Activate();
        };
    }

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        // Choice keeps its default value when the window is closed without a button, so callers
        // should treat that value as the unanswered case.
        Choice = SavedAreaRelocateChoice.OpenAtPosition;
        Close();
    }

    private void PickNew_Click(object sender, RoutedEventArgs e)
    {
        Choice = SavedAreaRelocateChoice.PickNewArea;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Choice = SavedAreaRelocateChoice.Cancel;
        Close();
    }
}

/*
 * Confirmation dialog that names the activation about to be removed. Confirm and Cancel set
 * DialogResult to true or false and close. The window is excluded from screen capture.
 */
using System.Windows;
using WindowThis.Interop;

namespace WindowThis;

public partial class DeactivateLicenseConfirmWindow : Window
{
    public DeactivateLicenseConfirmWindow(string instanceName)
    {
        InitializeComponent();
        // The instance name is inserted as given between curly quotes; an empty name still yields
        // the full sentence.
        BodyText.Text =
            $"This removes the activation for “{instanceName}” from your license and frees one device slot. " +
            "WindowThis on this PC will return to Free edition features.";

        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new System.Windows.Interop.WindowInteropHelper(this).Handle);
    }

    private void Confirm_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}

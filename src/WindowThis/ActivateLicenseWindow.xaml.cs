/*
 * Dialog that reads a license key, sends it to LicenseService.Instance.ActivateAsync, and closes
 * with DialogResult true on success or shows the failure message inline. The window is kept out of
 * screen captures once its native handle exists. When it loads, it focuses the key box and brings
 * itself to the foreground.
 */
using System.Windows;
using WindowThis.Core;
using WindowThis.Interop;
using WindowThis.Services;

namespace WindowThis;

public partial class ActivateLicenseWindow : Window
{
    public ActivateLicenseWindow()
    {
        InitializeComponent();
        // ExcludeFromCapture is hooked to SourceInitialized because that is when the native window
        // handle first exists.
        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        Loaded += (_, _) =>
        {
            KeyBox.Focus();
            NativeMethods.SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        };
    }

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        var key = KeyBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(key))
        {
            ShowError("Enter a license key.");
            return;
        }

        // The button stays disabled during the await so a second click cannot start a parallel
        // activation. The finally block re-enables it on every path, including success.
        ActivateButton.IsEnabled = false;
        StatusText.Visibility = Visibility.Collapsed;
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, so the dialog's controls can be
            // touched after the await.
            var result = await LicenseService.Instance.ActivateAsync(key).ConfigureAwait(true);
            switch (result)
            {
                case ActivationResult.Success:
                    DialogResult = true;
                    Close();
                    break;
                case ActivationResult.Failure failure:
                    ShowError(failure.Message);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Unexpected errors are logged and shown as a generic message, so the dialog stays
            // open for another try.
            ErrorLog.Write("License activation UI failed", ex, true);
            ShowError("Activation failed. Try again later.");
        }
        finally
        {
            ActivateButton.IsEnabled = true;
        }
    }

    private void ShowError(string message)
    {
        StatusText.Text = message;
        StatusText.Visibility = Visibility.Visible;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}

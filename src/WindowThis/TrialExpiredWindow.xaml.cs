using System.Windows;
using System.Windows.Interop;
using WindowThis.Interop;
using WindowThis.Services;

namespace WindowThis;

/// <summary>
/// Prompt shown when the trial has ended: buy Pro or continue on the free version.
/// </summary>
public partial class TrialExpiredWindow : Window
{
    public TrialExpiredWindow()
    {
        InitializeComponent();

        // Excludes the prompt from capture as soon as its HWND exists.
        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new WindowInteropHelper(this).Handle);
        // SourceInitialized fires before the HWND is actually visible, so foreground is requested
        // in Loaded where the window exists and is safe to promote.
        Loaded += (_, _) =>
        {
            var handle = new WindowInteropHelper(this).Handle;
            NativeMethods.SetForegroundWindow(handle);
            Activate();
        };
    }

    private void GetPro_Click(object sender, RoutedEventArgs e)
    {
        // The dialog closes after the purchase page opens; nothing records which button was
        // pressed.
        FreeLimitGate.OpenPurchasePage();
        Close();
    }

    /// <summary>
    /// Closing by Escape or the title bar also means continuing free.
    /// </summary>
    private void ContinueFree_Click(object sender, RoutedEventArgs e) => Close();
}

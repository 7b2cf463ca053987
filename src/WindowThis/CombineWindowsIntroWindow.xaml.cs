/*
 * Intro dialog shown before combining windows. Continue records through
 * CombineWindowsIntro.MarkShown that it was seen and returns true; Cancel returns false. On load
 * it centers over its owner and takes the foreground.
 */
using System.Windows;
using WindowThis.Interop;
using WindowThis.Services;

namespace WindowThis;

public partial class CombineWindowsIntroWindow : Window
{
    public CombineWindowsIntroWindow()
    {
        InitializeComponent();
        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        Loaded += (_, _) =>
        {
            CenterOnOwner();
            NativeMethods.SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            Activate();
        };
    }

    private void CenterOnOwner()
    {
        // Without an owner, the window keeps the position its WindowStartupLocation gives it.
        var owner = Owner;
        if (owner is null)
        {
            return;
        }

        // Layout runs on both windows so ActualWidth and ActualHeight are measured before
        // centering. For example, an owner at Left 100 with width 800 and a 400-wide dialog gives
        // Left 300.
        owner.UpdateLayout();
        UpdateLayout();
        WindowStartupLocation = WindowStartupLocation.Manual;
        Left = owner.Left + (owner.ActualWidth - ActualWidth) / 2;
        Top = owner.Top + (owner.ActualHeight - ActualHeight) / 2;
    }

    private void Continue_Click(object sender, RoutedEventArgs e)
    {
        CombineWindowsIntro.MarkShown();
        // Setting DialogResult closes a window opened with ShowDialog, so no Close call is needed.
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}

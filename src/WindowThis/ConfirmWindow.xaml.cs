/*
 * Preview dialog shown before an output is created. It displays the region's pixel size, its
 * position as a tooltip, and an optional description. A live 20 fps capture of the region is shown
 * without the cursor, with masks and composited windows applied when given. The capture starts on
 * Loaded and is disposed on Closed. Create returns true, and closing any other way leaves
 * ShowDialog returning false.
 */
using System.Windows;
using WindowThis.Controls;
using WindowThis.Interop;
using WindowThis.Models;
using WindowThis.Services;

namespace WindowThis;

public partial class ConfirmWindow : Window
{
    /// <summary>
    /// Owned by this window: created in the constructor, started in Loaded and disposed in Closed.
    /// </summary>
    private readonly ILiveCaptureView _view;

    public ConfirmWindow(
        CaptureRegion region,
        NativeMethods.RECT[]? masks = null,
        string? description = null,
        IReadOnlyList<nint>? wgcHwnds = null,
        IReadOnlyList<nint>? screenOverlayHwnds = null)
    {
        InitializeComponent();
        SizeText.Text = string.Format(Properties.Strings.Confirm_SizePixels, region.Width, region.Height);
        SizeText.ToolTip = string.Format(Properties.Strings.Confirm_PositionTooltip, region.X, region.Y);
        if (!string.IsNullOrWhiteSpace(description))
        {
            DetailText.Text = description.Trim();
            DetailText.Visibility = Visibility.Visible;
        }
        _view = LiveCaptureFactory.Create(region);
        _view.Fps = 20;
        _view.IncludeCursor = false;
        if (masks is not null)
        {
            _view.SetMasks(masks);
        }
        // Composite windows are set only when at least one list has entries. Either argument may
        // still be null when passed on.
        if ((wgcHwnds is not null && wgcHwnds.Count > 0) ||
            (screenOverlayHwnds is not null && screenOverlayHwnds.Count > 0))
        {
            _view.SetCompositeWindows(wgcHwnds, screenOverlayHwnds);
        }
        var image = _view.AsImage;
        image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        image.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        PreviewGrid.Children.Add(image);

        // Keeping the dialog out of capture stops it from appearing inside its own preview when it
        // overlaps the region.
        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        Loaded += (_, _) =>
        {
            _view.Start();
            NativeMethods.SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            Activate();
            CreateButton.Focus();
        };
        Closed += (_, _) => _view.Dispose();
    }

    private void Create_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}

/*
 * Shows a dialog listing each missing window matcher as a bullet of process name, window class
 * and, when set, title pattern, and lets the user open a partial composition or cancel. The
 * partial option is hidden when no windows were found. Once the native window exists it is passed
 * to ExcludeFromCapture, and on load it is pushed to the foreground. Each button sets
 * OpenWithFound before closing, so the caller reads that property after the dialog closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using WindowThis.Core;
using WindowThis.Interop;

namespace WindowThis;

/// <summary>
/// Tiny follow-up when some roster matchers can&apos;t be found. Lets the
/// user decide whether to open a partial composition or cancel.
/// </summary>
public partial class MissingCompositionWindowsWindow : Window
{
    public bool OpenWithFound { get; private set; }

    public MissingCompositionWindowsWindow(IReadOnlyList<WindowMatcher> missing, int foundCount)
    {
        InitializeComponent();
        var sb = new System.Text.StringBuilder();
        foreach (var matcher in missing)
        {
            // A newline goes before every entry except the first, so the text has no trailing
            // blank line.
            if (sb.Length > 0) sb.AppendLine();
            sb.Append("• ");
            sb.Append(matcher.ProcessName);
            sb.Append(" — ");
            sb.Append(matcher.WindowClass);
            if (!string.IsNullOrEmpty(matcher.TitlePattern))
            {
                sb.Append(" — ");
                sb.Append(matcher.TitlePattern);
            }
        }
        MissingListText.Text = sb.ToString();
        // With nothing found, a partial composition would be empty, so only cancel is offered.
        if (foundCount == 0)
        {
            OpenPartialButton.Visibility = Visibility.Collapsed;
        }

        // The native handle is only available from SourceInitialized onward, so the capture
        // exclusion is deferred until then.
        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new WindowInteropHelper(this).Handle);
        Loaded += (_, _) =>
        {
            NativeMethods.SetForegroundWindow(new WindowInteropHelper(this).Handle);
            Activate();
        };
    }

    private void OpenPartial_Click(object sender, RoutedEventArgs e)
    {
        OpenWithFound = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        OpenWithFound = false;
        Close();
    }
}

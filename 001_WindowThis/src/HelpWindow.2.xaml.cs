using System.Windows;
using WindowThis.Interop;

namespace WindowThis;

/// <summary>
/// In-app help: a searchable topic index plus per-topic instructions. The window is
/// excluded from screen captures.
/// </summary>
public partial class HelpWindow : Window
{
    public HelpWindow() : this(initialTopicId: null)
    {
    }

    public HelpWindow(string? initialTopicId)
    {
        InitializeComponent();
        DataContext = new HelpViewModel(initialTopicId);
        // The native handle exists only from SourceInitialized onward. Before that,
        // WindowInteropHelper.Handle is zero, so capture exclusion must wait for this event.
        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new System.Windows.Interop.WindowInteropHelper(this).Handle);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}

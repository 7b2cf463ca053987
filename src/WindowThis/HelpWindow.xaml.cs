/*
 * Help window backed by a HelpViewModel, optionally opened on a given topic id. HelpTopicListItem
 * is the immutable row type for the topic list.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using WindowThis.Interop;
using WindowThis.Properties;
using WindowThis.Services;

namespace WindowThis;

public sealed class HelpTopicListItem
{
    public HelpTopicListItem(string id, string category, string title, string summary)
    {
        Id = id;
        Category = category;
        Title = title;
        Summary = summary;
    }

    public string Id { get; }
    public string Category { get; }
    public string Title { get; }
    public string Summary { get; }
    /// <summary>
    /// Joins category, title and summary with spaces so one text filter can match any of them, for
    /// example "Capture Select area Drag a rectangle".
    /// </summary>
    public string SearchText => $"{Category} {Title} {Summary}";
}

/// <summary>
/// In-app help: a searchable topic index plus per-topic instructions. The window is
/// excluded from screen captures.
/// </summary>
public partial class HelpWindow : Window
{
    /// <summary>
    /// Passes a null topic id, which leaves the starting topic to HelpViewModel.
    /// </summary>
    public HelpWindow() : this(initialTopicId: null)
    {
    }

    public HelpWindow(string? initialTopicId)
    {
        InitializeComponent();
        DataContext = new HelpViewModel(initialTopicId);
        SourceInitialized += (_, _) => NativeMethods.ExcludeFromCapture(new System.Windows.Interop.WindowInteropHelper(this).Handle);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}

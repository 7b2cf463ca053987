using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using WindowThis.Interop;
using WindowThis.Properties;
using WindowThis.Services;

namespace WindowThis;

/// <summary>
/// Display row for the help topic list; SearchText joins category, title and summary so one filter
/// string matches any of them.
/// </summary>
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
    public string SearchText => $"{Category} {Title} {Summary}";
}

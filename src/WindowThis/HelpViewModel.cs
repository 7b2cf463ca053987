/*
 * Builds list items once from every help topic in HelpContent, shows them through FilteredTopics,
 * and keeps the content pane (title, category, summary, blocks) in step with SelectedTopic.
 * Editing SearchQuery refilters that list, keeps the previous selection by id when it still
 * matches, and otherwise selects the first match or shows a "No results" state. Every settable
 * property goes through SetField, so PropertyChanged fires only on a real change, and the
 * clear-search command is re-queried whenever the query changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using WindowThis.Services.Help;

namespace WindowThis;

/// <summary>
/// View-model backing the in-app help window: a list of topics (with a search
/// filter) and a content pane for the currently selected topic.
/// </summary>
public sealed class HelpViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Full snapshot that every filter pass starts from, so an empty query restores the whole list.
    /// </summary>
    private readonly IReadOnlyList<HelpTopicListItem> _allTopics;
    private HelpTopicListItem? _selectedTopic;
    private string? _contentTitle;
    private string? _contentCategory;
    private string? _contentSummary;
    private string _searchQuery = "";
    private ObservableCollection<HelpBlock> _contentBlocks = new();

    public HelpViewModel(string? initialTopicId = null)
    {
        _allTopics = HelpContent.AllTopics
            .Select(t => new HelpTopicListItem(t.Id, t.Category, t.Title, t.Summary))
            .ToList();
        FilteredTopics = new ObservableCollection<HelpTopicListItem>(_allTopics);

        // An unknown or null id falls back to the first topic, so at least one topic must exist.
        var initial = HelpContent.FindById(initialTopicId) ?? HelpContent.AllTopics[0];
        // First succeeds because FilteredTopics still holds every topic at this point.
        SelectedTopic = FilteredTopics.First(t => t.Id == initial.Id);
        LoadTopicContent(initial);

        // The clear button is enabled only while the query has non-whitespace text.
        ClearSearchCommand = new RelayCommand(ClearSearch, () => HasSearchQuery);
    }

    public ObservableCollection<HelpTopicListItem> FilteredTopics { get; }

    public HelpTopicListItem? SelectedTopic
    {
        get => _selectedTopic;
        set
        {
            // Reselecting the same item returns early without reloading, and null clears the
            // selection but leaves the pane as it is.
            if (!SetField(ref _selectedTopic, value)) return;
            if (value is null) return;
            var topic = HelpContent.FindById(value.Id);
            if (topic is not null) LoadTopicContent(topic);
        }
    }

    public string SearchQuery
    {
        get => _searchQuery;
        set
        {
            if (!SetField(ref _searchQuery, value)) return;
            OnPropertyChanged(nameof(HasSearchQuery));
            ((RelayCommand)ClearSearchCommand).RaiseCanExecuteChanged();
            ApplyFilter();
        }
    }

    public bool HasSearchQuery => !string.IsNullOrWhiteSpace(SearchQuery);

    public string? ContentTitle
    {
        get => _contentTitle;
        private set => SetField(ref _contentTitle, value);
    }

    public string? ContentCategory
    {
        get => _contentCategory;
        private set => SetField(ref _contentCategory, value);
    }

    public string? ContentSummary
    {
        get => _contentSummary;
        private set => SetField(ref _contentSummary, value);
    }

    public ObservableCollection<HelpBlock> ContentBlocks
    {
        get => _contentBlocks;
        private set => SetField(ref _contentBlocks, value);
    }

    public ICommand ClearSearchCommand { get; }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void ClearSearch() => SearchQuery = "";

    private void ApplyFilter()
    {
        // A whitespace-only query such as "  " trims to "" and shows every topic.
        var query = SearchQuery.Trim();
        IEnumerable<HelpTopicListItem> matching;
        if (string.IsNullOrEmpty(query))
        {
            matching = _allTopics;
        }
        else
        {
            // Case-insensitive substring match, so "PRINT" matches search text containing "print".
            matching = _allTopics.Where(t => t.SearchText.Contains(query, StringComparison.OrdinalIgnoreCase));
        }

        // Taken before the list is rebuilt so the selection can be restored by id afterwards.
        var previousId = SelectedTopic?.Id;
        FilteredTopics.Clear();
        foreach (var item in matching) FilteredTopics.Add(item);

        if (FilteredTopics.Count == 0)
        {
            SelectedTopic = null;
            ContentTitle = "No results";
            ContentCategory = null;
            // The null branch is reached only when there are no topics at all.
            ContentSummary = string.IsNullOrEmpty(query) ? null : $"No help topics match \"{query}\".";
            ContentBlocks = new ObservableCollection<HelpBlock>();
            return;
        }

        // If topic "a" was selected and still matches, it stays selected; otherwise the first
        // match is selected.
        var selected = previousId is null
            ? FilteredTopics[0]
            : FilteredTopics.FirstOrDefault(t => t.Id == previousId) ?? FilteredTopics[0];
        if (SelectedTopic != selected)
        {
            SelectedTopic = selected;
        }
        else if (selected is not null)
        {
            var topic = HelpContent.FindById(selected.Id);
            if (topic is not null) LoadTopicContent(topic);
        }
    }

    private void LoadTopicContent(HelpTopic topic)
    {
        ContentTitle = topic.Title;
        ContentCategory = topic.Category;
        ContentSummary = topic.Summary;
        // A new collection instance always differs by reference, so the ContentBlocks notification
        // fires.
        ContentBlocks = new ObservableCollection<HelpBlock>(topic.Blocks);
    }

    private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// With no predicate, CanExecute returns true, and CanExecuteChanged fires only when
    /// RaiseCanExecuteChanged is called.
    /// </summary>
    private sealed class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;
        public void Execute(object? parameter) => _execute();
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

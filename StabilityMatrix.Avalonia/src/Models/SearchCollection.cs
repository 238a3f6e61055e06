using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace StabilityMatrix.Avalonia.Models;

/// <summary>
/// Selectable items, those matching the search text, and the ticked ones.
/// </summary>
public partial class SearchCollection<T>(Func<T, string, bool> matches) : ObservableObject
{
    [ObservableProperty]
    private IReadOnlyList<SelectableItem<T>> items = [];

    [ObservableProperty]
    private string? searchText;

    [ObservableProperty]
    private IReadOnlyList<SelectableItem<T>> filteredItems = [];

    public ObservableCollection<SelectableItem<T>> Selection { get; } = [];

    public void SetItems(IEnumerable<T> values)
    {
        Selection.Clear();
        Items = values.Select(value => new SelectableItem<T>(value)).ToList();
        foreach (var item in Items)
            item.PropertyChanged += OnItemPropertyChanged;
    }

    public void ClearSelection()
    {
        foreach (var item in Selection.ToList())
            item.IsSelected = false;
    }

    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not SelectableItem<T> item || e.PropertyName != nameof(SelectableItem<T>.IsSelected))
            return;
        if (item.IsSelected)
            Selection.Add(item);
        else
            Selection.Remove(item);
    }

    partial void OnItemsChanged(IReadOnlyList<SelectableItem<T>> value) => Filter();

    partial void OnSearchTextChanged(string? value) => Filter();

    private void Filter() =>
        FilteredItems = string.IsNullOrWhiteSpace(SearchText) ? Items : Items.Where(i => matches(i.Item, SearchText.Trim())).ToList();
}

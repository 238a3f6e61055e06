using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace StabilityMatrix.Avalonia.Models;

/// <summary>
/// An item of a list that the user ticks; a click on its card toggles it.
/// </summary>
public partial class SelectableItem<T>(T item) : ObservableObject
{
    public T Item { get; } = item;

    [ObservableProperty]
    private bool isSelected;

    [RelayCommand]
    private void ToggleIsSelected() => IsSelected = !IsSelected;
}

using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.ViewModels.Base;

namespace StabilityMatrix.Avalonia.ViewModels.HuggingFacePage;

/// <summary>
/// One group of the curated list; ticking it ticks every item of it that is not installed.
/// </summary>
public partial class CategoryViewModel(string title, IReadOnlyList<HuggingfaceItemViewModel> items) : ViewModelBase
{
    public string Title => title;

    public IReadOnlyList<HuggingfaceItemViewModel> Items => items;

    [ObservableProperty]
    private bool isChecked;

    partial void OnIsCheckedChanged(bool value)
    {
        foreach (var item in Items.Where(i => !i.IsInstalled))
            item.IsSelected = value;
    }
}

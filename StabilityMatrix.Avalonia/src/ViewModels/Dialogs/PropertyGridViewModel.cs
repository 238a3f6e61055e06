using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Edits the public properties of one object in a property grid, limited to the chosen categories.
/// </summary>
[View(typeof(PropertyGridDialog))]
public partial class PropertyGridViewModel : ContentDialogViewModelBase
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedObjectItemsSource))]
    private INotifyPropertyChanged? selectedObject;

    public IReadOnlyList<INotifyPropertyChanged> SelectedObjectItemsSource =>
        SelectedObject is null ? [] : [SelectedObject];

    public IReadOnlyList<string>? ExcludeCategories { get; set; }

    public IReadOnlyList<string>? IncludeCategories { get; set; }

    public PropertyGridShowStyle ShowStyle { get; set; } = PropertyGridShowStyle.Alphabetic;
}

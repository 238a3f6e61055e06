/*
 * Load builds one row per index category and derives each row's tri-state box from how many
 * selected models the category lists. Adding, moving and deleting change only the in-memory rows,
 * and Save writes the remaining rows back in their current order, merging the selection according
 * to each box. Load has to run first, because the selection and the rows start empty. Colours are
 * parsed into Color on load and written back as hex text on save.
 */
using System.Collections.ObjectModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Adds, recolours, reorders and deletes the model categories; with models selected, a category's
/// box says whether all, some (indeterminate) or none of them are in it, and Save applies the boxes.
/// </summary>
[View(typeof(ModelCategoriesDialog))]
public partial class ModelCategoriesDialogViewModel(IModelIndexService modelIndex) : ContentDialogViewModelBase
{
    private IReadOnlyList<LocalModelFile> selectedModels = [];

    public ObservableCollection<ModelCategoryRowViewModel> Categories { get; } = [];

    public bool IsSelectionMode => selectedModels.Count > 0;

    public string SelectionSummary =>
        selectedModels.Count == 1
            ? $"Categories of {selectedModels[0].DisplayName}"
            : $"Categories of the {selectedModels.Count} selected models";

    public bool HasCategories => Categories.Count > 0;

    [ObservableProperty]
    private string? newCategoryName;

    public void Load(IReadOnlyList<LocalModelFile> selected)
    {
        selectedModels = selected;
        Categories.Clear();
        foreach (var category in modelIndex.Categories)
        {
            // Counts by relative path. With 3 models selected, 0 in the category gives false, 3
            // gives true and 2 gives null (indeterminate); with none selected, every box is false.
            var count = selected.Count(model => category.Models.Contains(model.RelativePath));
            Categories.Add(
                new ModelCategoryRowViewModel
                {
                    Name = category.Name,
                    Color = Color.TryParse(category.Color, out var color) ? color : Colors.Gray,
                    Models = category.Models,
                    IsChecked = count == 0 ? false : count == selected.Count ? true : null,
                }
            );
        }
        // HasCategories is computed, so its change is raised from the collection's events.
        Categories.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasCategories));
    }

    [RelayCommand]
    private void AddCategory()
    {
        var name = NewCategoryName?.Trim();
        // Blank names are ignored, and so are names already present after trimming, compared
        // without case; " Lora " is rejected when "lora" exists.
        if (string.IsNullOrEmpty(name) || Categories.Any(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            return;
        var palette = ModelCategoryStyle.Palette;
        // The colour cycles the palette by row count, so with 8 colours and 10 rows the new row
        // takes palette[2]. In selection mode the row starts ticked, so Save puts the selected
        // models in it.
        Categories.Add(
            new ModelCategoryRowViewModel
            {
                Name = name,
                Color = palette[Categories.Count % palette.Count],
                IsChecked = IsSelectionMode,
            }
        );
        NewCategoryName = null;
    }

    /// <summary>
    /// Uses the rows' current indices, so the moved row takes the target's position and the rows
    /// between shift by one.
    /// </summary>
    public void MoveCategory(ModelCategoryRowViewModel row, ModelCategoryRowViewModel target) =>
        Categories.Move(Categories.IndexOf(row), Categories.IndexOf(target));

    [RelayCommand]
    private void DeleteCategory(ModelCategoryRowViewModel row) => Categories.Remove(row);

    /// <summary>
    /// Keeps the categories in their order; in selection mode, a ticked box puts the selected models
    /// in the category, a cleared one takes them out, an indeterminate one leaves them.
    /// </summary>
    public void Save()
    {
        var selected = selectedModels.Select(model => model.RelativePath).ToList();
        // The colour becomes #RRGGBB with alpha dropped, so R=255, G=128, B=0 gives "#FF8000".
        // Outside selection mode the selection is empty, so Except leaves each category's models
        // unchanged.
        modelIndex.SaveCategories(
            Categories.Select(row => new ModelCategory
            {
                Name = row.Name,
                Color = $"#{row.Color.R:X2}{row.Color.G:X2}{row.Color.B:X2}",
                Models = row.IsChecked switch
                {
                    true => row.Models.Union(selected).ToList(),
                    false => row.Models.Except(selected).ToList(),
                    null => row.Models,
                },
            })
        );
    }
}

public partial class ModelCategoryRowViewModel : ObservableObject
{
    public required string Name { get; init; }

    public List<string> Models { get; init; } = [];

    [ObservableProperty]
    private Color color;

    [ObservableProperty]
    private bool? isChecked;

    public string ModelCountText => Models.Count == 1 ? "1 model" : $"{Models.Count} models";

    public string DeleteConfirmationText => $"Delete the category \"{Name}\"? Its models stay.";
}

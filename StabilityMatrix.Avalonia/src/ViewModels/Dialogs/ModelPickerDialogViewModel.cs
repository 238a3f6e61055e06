/*
 * OnLoaded refreshes the model index and gathers the local models of FolderTypes. It attaches
 * their categories, wraps them as HybridModelFile and builds the base-model and category options,
 * handing each option Refilter as its callback. Refilter applies the folder type, base model,
 * category and search filters, sorts by the chosen key and direction, and refills FilteredModels.
 * Changes to the search text, folder filter and sort settings call Refilter through the generated
 * change hooks. SelectModel only marks a model, while ConfirmModel closes with the primary result
 * once one is set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.CheckpointManager;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Picks one of the local models of the chosen folder types: search, NSFW previews, list or grid,
/// filters by folder type, base model and category, and sort. Select (or a double click) closes
/// with <see cref="SelectedModel"/>.
/// </summary>
[View(typeof(ModelPickerDialog))]
public partial class ModelPickerDialogViewModel(IModelIndexService modelIndex) : ContentDialogViewModelBase
{
    /// <summary>
    /// The unfiltered source that Refilter reads; OnLoaded replaces it each time it runs.
    /// </summary>
    private IReadOnlyList<HybridModelFile> allModels = [];

    [ObservableProperty]
    private string title = "Select Model";

    [ObservableProperty]
    private string? searchText;

    [ObservableProperty]
    private bool showNsfw;

    [ObservableProperty]
    private bool isGridView;

    /// <summary>
    /// The three IsFolderType properties are radio-button views of this one value, and
    /// NotifyPropertyChangedFor keeps them in step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFolderTypeAll), nameof(IsFolderTypeCheckpoints), nameof(IsFolderTypeDiffusionModels))]
    private SharedFolderType? folderTypeFilter;

    [ObservableProperty]
    private CheckpointSortMode selectedSortMode;

    [ObservableProperty]
    private ListSortDirection selectedSortDirection;

    /// <summary>
    /// Kept as one collection that changes in place, so a hidden view of it follows the changes.
    /// </summary>
    public ObservableCollection<HybridModelFile> FilteredModels { get; } = [];

    [ObservableProperty]
    private HybridModelFile? selectedModel;

    [ObservableProperty]
    private IReadOnlyList<BaseModelOptionViewModel> baseModelOptions = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCategoryOptions))]
    private IReadOnlyList<CategoryOptionViewModel> categoryOptions = [];

    /// <summary>
    /// The folders whose models are offered (by default checkpoints and diffusion models).
    /// </summary>
    public IReadOnlyList<SharedFolderType> FolderTypes { get; set; } =
        [SharedFolderType.StableDiffusion, SharedFolderType.DiffusionModels];

    public bool ShowFolderTypeFilter => FolderTypes.Count > 1;

    public bool IsFolderTypeAll
    {
        get => FolderTypeFilter is null;
        // A false write is ignored, so a radio button being cleared as another is ticked does not
        // reset the filter.
        set
        {
            if (value)
                FolderTypeFilter = null;
        }
    }

    public bool IsFolderTypeCheckpoints
    {
        get => FolderTypeFilter == SharedFolderType.StableDiffusion;
        set
        {
            if (value)
                FolderTypeFilter = SharedFolderType.StableDiffusion;
        }
    }

    public bool IsFolderTypeDiffusionModels
    {
        get => FolderTypeFilter == SharedFolderType.DiffusionModels;
        set
        {
            if (value)
                FolderTypeFilter = SharedFolderType.DiffusionModels;
        }
    }

    public IReadOnlyList<CheckpointSortMode> SortModes { get; } = Enum.GetValues<CheckpointSortMode>();

    public IReadOnlyList<ListSortDirection> SortDirections { get; } = Enum.GetValues<ListSortDirection>();

    public bool HasResults => FilteredModels.Count > 0;

    public bool HasCategoryOptions => CategoryOptions.Count > 0;

    public string BaseModelFilterLabel => Label("All base models", BaseModelOptions);

    public string CategoryFilterLabel => Label("All categories", CategoryOptions);

    /// <summary>
    /// The sort and NSFW settings do not count as filters here.
    /// </summary>
    public bool HasActiveFilters =>
        !string.IsNullOrWhiteSpace(SearchText)
        || FolderTypeFilter is not null
        || BaseModelOptions.Any(o => o.IsSelected)
        || CategoryOptions.Any(o => o.IsSelected);

    /// <summary>
    /// Selected names are joined, for example "SDXL, Pony"; with none selected, the "all" text is
    /// shown.
    /// </summary>
    private static string Label(string all, IEnumerable<FilterOptionViewModel> options) =>
        options.Where(o => o.IsSelected).Select(o => o.Name).ToList() is { Count: > 0 } names
            ? string.Join(", ", names)
            : all;

    /// <summary>
    /// The models as inference names them: by their path inside their folder type's folder.
    /// </summary>
    public static HybridModelFile ToHybrid(LocalModelFile local) =>
        new() { RelativePath = local.RelativePath[(local.RelativePath.IndexOf('/') + 1)..], Local = local };

    /// <summary>
    /// Reads the local models of <see cref="FolderTypes"/> again, with their categories, and the filter
    /// options they give.
    /// </summary>
    public override void OnLoaded()
    {
        // Refreshes first, so the lists below are read from a refreshed index.
        modelIndex.Refresh();
        var locals = FolderTypes.SelectMany(modelIndex.FindByFolderType).ToList();
        // Categories are matched on the full relative path. They are attached before wrapping,
        // because the category counts below read them.
        foreach (var local in locals)
            local.Categories = modelIndex.Categories.Where(c => c.Models.Contains(local.RelativePath)).ToList();
        // ToHybrid drops the first path segment, so "StableDiffusion/sdxl/a.safetensors" becomes
        // "sdxl/a.safetensors". A path without '/' is kept whole, because IndexOf gives -1 and the
        // slice starts at 0.
        allModels = locals.Select(ToHybrid).ToList();

        // Models without a base model fall into a null or empty group that is dropped, so they get
        // no option. The label holds the group size, for example "(12)".
        BaseModelOptions = locals
            .GroupBy(m => m.ConnectedModelInfo?.BaseModel)
            .Where(g => !string.IsNullOrEmpty(g.Key))
            .OrderBy(g => g.Key)
            .Select(g => new BaseModelOptionViewModel(g.Key!, $"({g.Count()})", Brushes.Gray, Refilter))
            .ToList();
        // Every category gets an option, even at "(0)", and it is shown grey when its colour text
        // does not parse.
        CategoryOptions = modelIndex
            .Categories.Select(c => new CategoryOptionViewModel(
                c.Name,
                $"({locals.Count(m => m.Categories.Contains(c))})",
                new SolidColorBrush(Color.TryParse(c.Color, out var color) ? color : Colors.Gray),
                Refilter
            ))
            .ToList();
        Refilter();
    }

    partial void OnSearchTextChanged(string? value) => Refilter();

    partial void OnFolderTypeFilterChanged(SharedFolderType? value) => Refilter();

    partial void OnSelectedSortModeChanged(CheckpointSortMode value) => Refilter();

    partial void OnSelectedSortDirectionChanged(ListSortDirection value) => Refilter();

    private void Refilter()
    {
        // Within one kind, any selected option matches; across folder type, base model, category
        // and search, all of them must match.
        var baseModels = BaseModelOptions.Where(o => o.IsSelected).Select(o => o.Name).ToHashSet();
        var categories = CategoryOptions.Where(o => o.IsSelected).Select(o => o.Name).ToHashSet();
        var found = allModels.Where(m =>
            (FolderTypeFilter is null || m.Local?.FolderType == FolderTypeFilter)
            && (baseModels.Count == 0 || baseModels.Contains(m.Local?.ConnectedModelInfo?.BaseModel ?? ""))
            && (categories.Count == 0 || m.Local?.Categories.Any(c => categories.Contains(c.Name)) == true)
            && MatchesSearch(m)
        );
        // The default arm covers every other sort mode, sorting by display name and then by file
        // name.
        Func<HybridModelFile, object?> key = SelectedSortMode switch
        {
            CheckpointSortMode.FileName => m => m.FileName,
            CheckpointSortMode.BaseModel => m => m.Local?.ConnectedModelInfo?.BaseModel ?? "",
            CheckpointSortMode.LastModified => m => m.Local is { } l ? File.GetLastWriteTimeUtc(l.FullPath) : DateTime.MinValue,
            _ => m => m.Local?.DisplayName ?? m.FileName,
        };
        // Keys are boxed, so strings are compared ordinally without case, and other keys, such as
        // dates, use the default comparer.
        var comparer = Comparer<object?>.Create((a, b) =>
            a is string sa && b is string sb ? string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase) : Comparer<object?>.Default.Compare(a, b)
        );
        // OrderBy is stable, so ties keep the order of allModels, which follows FolderTypes.
        var sorted = (
            SelectedSortDirection == ListSortDirection.Ascending
                ? found.OrderBy(key, comparer)
                : found.OrderByDescending(key, comparer)
        ).ToList();
        FilteredModels.Clear();
        foreach (var model in sorted)
            FilteredModels.Add(model);
        // These values are computed from the filters and results, so their changes are raised by
        // hand after each refill.
        OnPropertyChanged(nameof(HasResults));
        OnPropertyChanged(nameof(HasActiveFilters));
        OnPropertyChanged(nameof(BaseModelFilterLabel));
        OnPropertyChanged(nameof(CategoryFilterLabel));
    }

    /// <summary>
    /// The search text is found in the name, file, base model, tags or a category.
    /// </summary>
    private bool MatchesSearch(HybridModelFile model)
    {
        if (string.IsNullOrWhiteSpace(SearchText))
            return true;
        var info = model.Local?.ConnectedModelInfo;
        // Also matches against the shortened RelativePath. The search text is trimmed, so " flux "
        // finds "Flux", and null fields are skipped.
        return new[] { model.Local?.DisplayName, model.RelativePath, info?.BaseModel }
            .Concat(info?.Tags ?? [])
            .Concat(model.Local?.Categories.Select(c => c.Name) ?? [])
            .Any(text => text?.Contains(SearchText.Trim(), StringComparison.OrdinalIgnoreCase) == true);
    }

    [RelayCommand]
    private void ToggleAllBaseModels()
    {
        // Selects all options when none is selected and otherwise clears them all, so with 1 of 3
        // selected, every option is cleared.
        var select = !BaseModelOptions.Any(o => o.IsSelected);
        foreach (var option in BaseModelOptions)
            option.IsSelected = select;
    }

    [RelayCommand]
    private void ClearCategories()
    {
        foreach (var option in CategoryOptions)
            option.IsSelected = false;
    }

    [RelayCommand]
    private void ClearFilters()
    {
        // Each of these two assignments runs Refilter through its change hook; the sort settings
        // are kept.
        SearchText = null;
        FolderTypeFilter = null;
        foreach (var option in BaseModelOptions)
            option.IsSelected = false;
        ClearCategories();
    }

    [RelayCommand]
    private void SelectModel(HybridModelFile? model) => SelectedModel = model;

    [RelayCommand]
    private void ConfirmModel(HybridModelFile? model)
    {
        // A null argument keeps the current selection, and the dialog closes only when a model is
        // chosen.
        SelectedModel = model ?? SelectedModel;
        if (SelectedModel is not null)
            OnPrimaryButtonClick();
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        // Raises the dialog's maximum width to 1000.
        dialog.Resources["ContentDialogMaxWidth"] = 1000d;
        dialog.FullSizeDesired = true;
        return dialog;
    }
}

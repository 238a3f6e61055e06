using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Settings;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Settings;

/// <summary>
/// Settings of the inference pages: prompt completion, image viewer and output files, dimensions.
/// Each change is saved in the settings.
/// </summary>
[View(typeof(InferenceSettingsPage))]
public partial class InferenceSettingsViewModel : PageViewModelBase
{
    /// <summary>
    /// The variables an output file name pattern may use, each with a sample value.
    /// </summary>
    public IReadOnlyList<FileNameFormatVar> OutputImageFileNameFormatVars { get; } =
    [
        new("{date}", "2024-05-20"),
        new("{time}", "14-30-05"),
        new("{model_name}", "sd_xl_base_1.0"),
        new("{seed}", "1234567890"),
        new("{width}", "1024"),
        new("{height}", "1024"),
    ];

    /// <summary>
    /// Used only for the hint when the pattern is empty. An empty pattern is stored as null.
    /// </summary>
    private const string DefaultOutputImageFileNameFormat = "{date}_{time}-{model_name}-{seed}";

    private readonly ISettingsManager settingsManager;
    /// <summary>
    /// True only while Load copies values in, so the change handlers do not write them straight
    /// back.
    /// </summary>
    private bool loading;

    public override string Title => "Inference";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Image };

    [ObservableProperty]
    private bool isPromptCompletionEnabled;

    [ObservableProperty]
    private IReadOnlyList<string> availableTagCompletionCsvs = [];

    [ObservableProperty]
    private string? selectedTagCompletionCsv;

    [ObservableProperty]
    private bool isCompletionRemoveUnderscoresEnabled;

    [ObservableProperty]
    private bool filterExtraNetworksByBaseModel;

    [ObservableProperty]
    private bool isImageViewerPixelGridEnabled;

    [ObservableProperty]
    private bool isInferenceImageBrowserUseRecycleBinForDelete;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OutputImageFileNameFormatHint))]
    private string? outputImageFileNameFormat;

    [ObservableProperty]
    private bool isFloatingSearchEnabled;

    [ObservableProperty]
    private bool isCompactNewTabMenuEnabled;

    [ObservableProperty]
    private double dimensionStepChange;

    public ObservableCollection<string> SavedDimensions { get; } = [];

    /// <summary>
    /// A file name that the pattern gives for the sample values, or the unknown variable it names.
    /// </summary>
    public string OutputImageFileNameFormatHint
    {
        get
        {
            // Example: "{seed}_{width}" becomes "1234567890_1024" and the hint reads "Example:
            // 1234567890_1024.png". If any brace pair is left, such as "{foo}", only the first one
            // is reported.
            var name = string.IsNullOrEmpty(OutputImageFileNameFormat) ? DefaultOutputImageFileNameFormat : OutputImageFileNameFormat;
            foreach (var formatVar in OutputImageFileNameFormatVars)
                name = name.Replace(formatVar.Variable, formatVar.Example);
            var unknown = System.Text.RegularExpressions.Regex.Match(name, @"\{[^}]*\}");
            return unknown.Success ? $"Unknown variable {unknown.Value}" : $"Example: {name}.png";
        }
    }

    private DirectoryPath TagsDir => settingsManager.LibraryDir.JoinDir("Tags");

    public InferenceSettingsViewModel(ISettingsManager settingsManager)
    {
        this.settingsManager = settingsManager;
        // Values come from the settings and the Tags folder under the library directory, so they
        // are loaded through this callback rather than read here.
        settingsManager.RegisterOnLibraryDirSet(_ => Load());
    }

    /// <summary>
    /// Reads the values from the settings without saving them back.
    /// </summary>
    private void Load()
    {
        var settings = settingsManager.Settings;
        loading = true;
        IsPromptCompletionEnabled = settings.IsPromptCompletionEnabled;
        // The choices are filled before the selection is set, so the stored name can match an
        // entry.
        AvailableTagCompletionCsvs = FindTagCsvs();
        SelectedTagCompletionCsv = settings.TagCompletionCsv;
        IsCompletionRemoveUnderscoresEnabled = settings.IsCompletionRemoveUnderscoresEnabled;
        FilterExtraNetworksByBaseModel = settings.FilterExtraNetworksByBaseModel;
        IsImageViewerPixelGridEnabled = settings.IsImageViewerPixelGridEnabled;
        IsInferenceImageBrowserUseRecycleBinForDelete = settings.IsInferenceImageBrowserUseRecycleBinForDelete;
        OutputImageFileNameFormat = settings.InferenceOutputImageFileNameFormat;
        IsFloatingSearchEnabled = settings.IsFloatingSearchEnabled;
        IsCompactNewTabMenuEnabled = settings.IsCompactNewTabMenuEnabled;
        DimensionStepChange = settings.InferenceDimensionStepChange;
        // The bound collection is refilled in place rather than replaced, because it has no
        // setter.
        SavedDimensions.Clear();
        foreach (var dimension in settings.SavedInferenceDimensions)
            SavedDimensions.Add(dimension);
        loading = false;
    }

    /// <summary>
    /// File names only, in sorted order. A missing Tags folder gives an empty list.
    /// </summary>
    private IReadOnlyList<string> FindTagCsvs() =>
        TagsDir.Exists ? new DirectoryInfo(TagsDir).GetFiles("*.csv").Select(f => f.Name).Order().ToList() : [];

    partial void OnIsPromptCompletionEnabledChanged(bool value) =>
        Save(s => s.IsPromptCompletionEnabled = value);

    partial void OnSelectedTagCompletionCsvChanged(string? value) =>
        Save(s => s.TagCompletionCsv = value);

    partial void OnIsCompletionRemoveUnderscoresEnabledChanged(bool value) =>
        Save(s => s.IsCompletionRemoveUnderscoresEnabled = value);

    partial void OnFilterExtraNetworksByBaseModelChanged(bool value) =>
        Save(s => s.FilterExtraNetworksByBaseModel = value);

    partial void OnIsImageViewerPixelGridEnabledChanged(bool value) =>
        Save(s => s.IsImageViewerPixelGridEnabled = value);

    partial void OnIsInferenceImageBrowserUseRecycleBinForDeleteChanged(bool value) =>
        Save(s => s.IsInferenceImageBrowserUseRecycleBinForDelete = value);

    /// <summary>
    /// Empty text is stored as null, so the settings never hold an empty pattern and the hint falls
    /// back to the default.
    /// </summary>
    partial void OnOutputImageFileNameFormatChanged(string? value) =>
        Save(s => s.InferenceOutputImageFileNameFormat = string.IsNullOrEmpty(value) ? null : value);

    partial void OnIsFloatingSearchEnabledChanged(bool value) =>
        Save(s => s.IsFloatingSearchEnabled = value);

    partial void OnIsCompactNewTabMenuEnabledChanged(bool value) =>
        Save(s => s.IsCompactNewTabMenuEnabled = value);

    /// <summary>
    /// The step is stored as a whole number with the fraction cut off: 64.7 is saved as 64.
    /// </summary>
    partial void OnDimensionStepChangeChanged(double value)
    {
        // The number box clears to NaN when its text is emptied; that is no step size to save.
        if (!double.IsNaN(value))
            Save(s => s.InferenceDimensionStepChange = (int)value);
    }

    /// <summary>
    /// Copies a CSV file that the user picks into the Tags folder and chooses it.
    /// </summary>
    [RelayCommand]
    private async Task ImportTagCsv()
    {
        if (GetTopLevel() is not { } topLevel)
            return;

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(
            new FilePickerOpenOptions
            {
                Title = Resources.Label_PromptTagsImport,
                FileTypeFilter = [new FilePickerFileType("CSV") { Patterns = ["*.csv"] }],
            }
        );
        // A cancelled picker returns no files. A pick with no local path is ignored too.
        if (files.Count == 0 || files[0].TryGetLocalPath() is not { } sourcePath)
            return;

        // The folder may not exist yet. A CSV with the same name is overwritten.
        TagsDir.Create();
        var name = Path.GetFileName(sourcePath);
        File.Copy(sourcePath, Path.Combine(TagsDir, name), overwrite: true);
        AvailableTagCompletionCsvs = FindTagCsvs();
        // The list is refreshed first so the new name is among the choices. Setting it also saves
        // it as the chosen CSV.
        SelectedTagCompletionCsv = name;
    }

    /// <summary>
    /// Asks for a "width x height" size and adds it to the favourites.
    /// </summary>
    [RelayCommand]
    private async Task AddDimension()
    {
        var textBox = new TextBox { PlaceholderText = "1024 x 1024" };
        var dialog = new FAContentDialog
        {
            Title = "Add dimension",
            Content = textBox,
            PrimaryButtonText = Resources.Action_Save,
            CloseButtonText = Resources.Action_Cancel,
            DefaultButton = FAContentDialogButton.Primary,
        };
        dialog.Opened += (_, _) => textBox.Focus();
        // Without a main window the dialog is never shown.
        if (GetTopLevel() is not { } topLevel || await dialog.ShowAsync(topLevel) != FAContentDialogResult.Primary)
            return;
        // Text that does not parse is dropped without a message.
        if (!DimensionStringComparer.TryParse(textBox.Text, out var width, out var height))
            return;

        // Written in one fixed form, so the duplicate check compares sizes in the same shape.
        var dimension = $"{width} x {height}";
        if (SavedDimensions.Contains(dimension))
            return;
        SavedDimensions.Add(dimension);
        SaveDimensions();
    }

    [RelayCommand]
    private void RemoveSelectedDimension(object? item)
    {
        // Saves only when the item was actually in the list.
        if (item is string dimension && SavedDimensions.Remove(dimension))
            SaveDimensions();
    }

    /// <summary>
    /// Stores a new list, so the settings do not hold the bound collection itself.
    /// </summary>
    private void SaveDimensions() => Save(s => s.SavedInferenceDimensions = SavedDimensions.ToList());

    private void Save(Action<Core.Models.Settings.Settings> change)
    {
        // Every change handler saves through here, which lets Load set properties without saving
        // them.
        if (!loading)
            settingsManager.Transaction(change);
    }

    private static TopLevel? GetTopLevel() => App.MainWindow;
}

/// <summary>
/// A variable of the output file name pattern, with a sample value; the variables tip lists them.
/// </summary>
public record FileNameFormatVar(string Variable, string Example);

using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Edits an installed workflow's name, description and thumbnail; <see cref="Save"/> writes them into the workflow file.
/// </summary>
[View(typeof(WorkflowMetadataEditorDialog))]
public partial class WorkflowMetadataEditorViewModel : ContentDialogViewModelBase
{
    private InstalledWorkflow? installedWorkflow;

    /// <summary>
    /// The thumbnail as shown at first: the file keeps its own form of it unless another is chosen.
    /// </summary>
    private string? shownThumbnail;

    [ObservableProperty]
    private string? displayName;

    [ObservableProperty]
    private string? description;

    /// <summary>
    /// The thumbnail as a URL or a file path (what the file keeps).
    /// </summary>
    [ObservableProperty]
    private string? thumbnailSource;

    public InstalledWorkflow? InstalledWorkflow
    {
        get => installedWorkflow;
        set
        {
            installedWorkflow = value;
            DisplayName = value?.Workflow.Name;
            Description = value?.Workflow.Description;
            ThumbnailSource = shownThumbnail = value?.PreviewImageUri?.ToString();
        }
    }

    [RelayCommand]
    private async Task ChooseThumbnail()
    {
        var storage = App.MainWindow?.StorageProvider;
        if (storage is null)
            return;
        var files = await storage.OpenFilePickerAsync(
            new FilePickerOpenOptions { Title = "Choose image", FileTypeFilter = [FilePickerFileTypes.ImageAll] }
        );
        if (files.FirstOrDefault()?.TryGetLocalPath() is { } path)
            ThumbnailSource = path;
    }

    public void Save()
    {
        if (installedWorkflow is null)
            return;
        installedWorkflow.Workflow.Name = DisplayName;
        installedWorkflow.Workflow.Description = Description;
        if (ThumbnailSource != shownThumbnail)
            installedWorkflow.Workflow.Thumbnail = string.IsNullOrWhiteSpace(ThumbnailSource) ? null : ThumbnailSource;
        installedWorkflow.SaveMetadata();
    }
}

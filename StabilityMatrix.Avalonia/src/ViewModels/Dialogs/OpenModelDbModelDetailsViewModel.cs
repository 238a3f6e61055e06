using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api.OpenModelsDb;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// An OpenModelDB model's details: its images, description and files. The chosen file downloads
/// (through the download service) into the data folder's upscaler models folder or a chosen folder,
/// or is deleted from there when it is already present.
/// </summary>
[View(typeof(OpenModelDbModelDetailsDialog))]
public partial class OpenModelDbModelDetailsViewModel(
    ITrackedDownloadService downloadService,
    ISettingsManager settingsManager
) : ContentDialogViewModelBase
{
    private const string CustomLocation = "Custom folder...";

    [ObservableProperty]
    private OpenModelDbModel? model;

    [ObservableProperty]
    private IReadOnlyList<Uri> images = [];

    [ObservableProperty]
    private IReadOnlyList<ModelResourceViewModel> resources = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanImport))]
    [NotifyCanExecuteChangedFor(nameof(ImportCommand))]
    private ModelResourceViewModel? selectedResource;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCustomSelected), nameof(CanImport))]
    [NotifyCanExecuteChangedFor(nameof(ImportCommand))]
    private string? selectedDownloadLocation;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanImport))]
    [NotifyCanExecuteChangedFor(nameof(ImportCommand))]
    private string? customDownloadLocation;

    /// <summary>
    /// The upscaler models folder (shown relative to the data folder), then the custom choice.
    /// </summary>
    public IReadOnlyList<string> DownloadLocations { get; } =
        [Path.Combine("Models", SharedFolderType.ESRGAN.ToString()), CustomLocation];

    public bool IsCustomSelected => SelectedDownloadLocation == CustomLocation;

    public bool CanImport => SelectedResource is not null && DownloadFolder is not null;

    private DirectoryPath? DownloadFolder =>
        IsCustomSelected
            ? string.IsNullOrWhiteSpace(CustomDownloadLocation) ? null : new DirectoryPath(CustomDownloadLocation)
            : SelectedDownloadLocation is { } location ? settingsManager.LibraryDir.JoinDir(location) : null;

    partial void OnModelChanged(OpenModelDbModel? value)
    {
        Images = value?.Images.Select(image => image.PreviewUrl).OfType<Uri>().ToList() ?? [];
        Resources = value?.Resources.Where(r => r.Urls.Count > 0).Select(r => new ModelResourceViewModel(r)).ToList() ?? [];
        SelectedResource = Resources.FirstOrDefault();
        SelectedDownloadLocation ??= DownloadLocations[0];
        UpdateImported();
    }

    partial void OnSelectedDownloadLocationChanged(string? value) => UpdateImported();

    partial void OnCustomDownloadLocationChanged(string? value) => UpdateImported();

    /// <summary>
    /// Lets the user pick the custom download folder.
    /// </summary>
    public async Task SelectCustomFolder()
    {
        if (App.MainWindow is not { } window)
            return;
        var folders = await window.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions());
        if (folders.Count > 0 && folders[0].TryGetLocalPath() is { } path)
            CustomDownloadLocation = path;
    }

    /// <summary>
    /// Closes the dialog and downloads the resource into the chosen folder; the progress page lists the download.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanImport))]
    private async Task ImportAsync(ModelResourceViewModel? resource)
    {
        if ((resource ?? SelectedResource) is not { } chosen || DownloadFolder is not { } folder)
            return;

        var download = downloadService.NewDownload(chosen.Resource.Urls[0], folder.JoinFile(chosen.Resource.FileName));
        download.Start();
        CloseDialog(FAContentDialogResult.Primary);
        try
        {
            await download.WaitForCompletion();
        }
        catch (Exception)
        {
            // A failed or cancelled download shows on the progress page.
        }
        UpdateImported();
    }

    /// <summary>
    /// Deletes the selected resource's file from the chosen folder.
    /// </summary>
    [RelayCommand]
    private void Delete()
    {
        if (SelectedResource is { } resource && DownloadFolder?.JoinFile(resource.Resource.FileName) is { Exists: true } file)
            File.Delete(file);
        UpdateImported();
    }

    private void UpdateImported()
    {
        foreach (var resource in Resources)
            resource.IsImported = DownloadFolder?.JoinFile(resource.Resource.FileName).Exists == true;
    }

    public partial class ModelResourceViewModel(OpenModelDbResource resource) : ObservableObject
    {
        public OpenModelDbResource Resource { get; } = resource;

        public string Label => $"{Resource.Platform}: {Resource.FileName}";

        /// <summary>
        /// True when the file is already in the chosen folder: the dialog then offers Delete, not Import.
        /// </summary>
        [ObservableProperty]
        private bool isImported;
    }
}

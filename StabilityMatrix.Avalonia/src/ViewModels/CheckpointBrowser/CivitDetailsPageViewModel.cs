using System.Net.Http;
using System.Text.Json;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;

/// <summary>
/// A CivitAI model's details: its versions, the chosen version's files and image. A file downloads
/// (through the download service, with its connected-model info beside it) into the models folder
/// of its type or a folder picked from the download menu; installed files and versions can be
/// deleted. <see cref="Open"/> shows the page in the main window's frame.
/// </summary>
[View(typeof(CivitDetailsPage))]
public partial class CivitDetailsPageViewModel(
    CivitApiClient client,
    ITrackedDownloadService downloadService,
    ISettingsManager settingsManager,
    INavigationService<MainWindowViewModel> navigationService,
    IServiceProvider serviceProvider
) : ViewModelBase
{
    [ObservableProperty]
    private int modelId;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ModelName), nameof(DisplayModelType), nameof(Tags))]
    [NotifyCanExecuteChangedFor(nameof(DownloadAllCommand))]
    private CivitModel? model;

    [ObservableProperty]
    private IReadOnlyList<CivitModelVersionViewModel> modelVersions = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(VersionName))]
    private CivitModelVersionViewModel? selectedVersion;

    [ObservableProperty]
    private IReadOnlyList<CivitFileViewModel> files = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedFileInfo), nameof(IsInstalled), nameof(DownloadButtonToolTip))]
    [NotifyCanExecuteChangedFor(nameof(DownloadModelCommand))]
    private CivitFileViewModel? selectedFile;

    [ObservableProperty]
    private CivitImage? selectedImage;

    [ObservableProperty]
    private IReadOnlyList<string> downloadFolderMenuItems = [];

    [ObservableProperty]
    private bool isDownloading;

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private string? errorMessage;

    public string? ModelName => Model?.Name;

    public string? DisplayModelType => Model?.Type;

    public IReadOnlyList<string> Tags => Model?.Tags ?? [];

    public string? VersionName => SelectedVersion?.ModelVersion.Name;

    /// <summary>
    /// The file that Download and Delete act on.
    /// </summary>
    public CivitFileViewModel? SelectedFileInfo => SelectedFile;

    public bool IsInstalled => SelectedFile?.IsInstalled == true;

    public string DownloadButtonToolTip =>
        SelectedFile is { } file ? $"Download {file.CivitFile.Name} to {DefaultLocation(file)}" : "";

    private DirectoryPath ModelsDir => settingsManager.LibraryDir.JoinDir("Models");

    /// <summary>
    /// Shows this page in the main window's frame (Back returns) and loads the model, at the
    /// version given, else its newest.
    /// </summary>
    public void Open(int modelId, int? versionId = null)
    {
        navigationService.NavigateTo(this);
        _ = LoadAsync(modelId, versionId);
    }

    public async Task LoadAsync(int modelId, int? versionId = null)
    {
        ModelId = modelId;
        ErrorMessage = null;
        IsLoading = true;
        try
        {
            Model = await client.GetModelAsync(modelId);
        }
        catch (Exception e) when (e is HttpRequestException or JsonException)
        {
            ErrorMessage = $"Could not load the model {modelId}: {e.Message}";
            return;
        }
        finally
        {
            IsLoading = false;
        }
        ModelVersions = Model.ModelVersions.Select(v => new CivitModelVersionViewModel(v)).ToList();
        SelectedVersion = ModelVersions.FirstOrDefault(v => v.ModelVersion.Id == versionId) ?? ModelVersions.FirstOrDefault();
    }

    public override void OnLoaded() => UpdateInstalled();

    partial void OnSelectedVersionChanged(CivitModelVersionViewModel? value)
    {
        Files = value?.ModelVersion.Files.Select(f => new CivitFileViewModel(value.ModelVersion, f)).ToList() ?? [];
        SelectedFile = Files.FirstOrDefault(f => f.CivitFile.Primary) ?? Files.FirstOrDefault();
        SelectedImage = value?.ModelVersion.Images.FirstOrDefault();
        UpdateInstalled();
    }

    partial void OnSelectedFileChanged(CivitFileViewModel? value) => UpdateDownloadFolders();

    [RelayCommand(CanExecute = nameof(CanDownload))]
    private Task DownloadModelAsync() =>
        SelectedFile is { } file ? DownloadAsync([file], _ => ModelsDir.JoinDir(DefaultFolder(file))) : Task.CompletedTask;

    /// <summary>
    /// Downloads the selected file into the location: a folder of the download menu, relative to the
    /// data folder, or a full path.
    /// </summary>
    [RelayCommand]
    private Task DownloadToSelectedLocationAsync(string? location) =>
        SelectedFile is { } file && location is not null
            ? DownloadAsync([file], _ => settingsManager.LibraryDir.JoinDir(location))
            : Task.CompletedTask;

    /// <summary>
    /// Asks which files of every version to download, then downloads them each into its default folder.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDownloadAll))]
    private async Task DownloadAllAsync()
    {
        var dialog = serviceProvider.GetRequiredService<ConfirmBulkDownloadDialogViewModel>();
        dialog.Model = Model;
        if (await dialog.GetDialog().ShowAsync() != FAContentDialogResult.Primary)
            return;
        await DownloadAsync(
            dialog.FilesToDownload.Select(f => f.FileViewModel).ToList(),
            file => ModelsDir.JoinDir(DefaultFolder(file))
        );
    }

    /// <summary>
    /// Deletes the selected file from the models folders.
    /// </summary>
    [RelayCommand]
    private void DeleteModel() =>
        Delete(c => SelectedFile is { } file && c.Info.VersionId == file.Version.Id && c.File.Name == file.CivitFile.Name);

    /// <summary>
    /// Deletes every file of the version from the models folders.
    /// </summary>
    [RelayCommand]
    private void DeleteModelVersion(CivitModelVersion? version) => Delete(c => c.Info.VersionId == version?.Id);

    [RelayCommand]
    private Task RefreshAsync() => LoadAsync(ModelId, SelectedVersion?.ModelVersion.Id);

    [RelayCommand]
    private async Task ShowImageDialogAsync(CivitImage? image)
    {
        if (image is null)
            return;
        var picture = new BetterAdvancedImage((Uri?)null) { Source = image.Url, Stretch = Stretch.Uniform, MaxHeight = 600 };
        await new FAContentDialog { Content = picture, CloseButtonText = Languages.Resources.Action_Close }.ShowAsync();
    }

    private bool CanDownload() => SelectedFile is not null;

    private bool CanDownloadAll() => Model is not null;

    private string DefaultFolder(CivitFileViewModel file) => CivitDownloads.FolderTypeOf(Model!, file.CivitFile).ToString();

    private string DefaultLocation(CivitFileViewModel file) => Path.Combine("Models", DefaultFolder(file));

    private async Task DownloadAsync(IReadOnlyList<CivitFileViewModel> chosen, Func<CivitFileViewModel, DirectoryPath> folderOf)
    {
        IsDownloading = true;
        try
        {
            await Task.WhenAll(chosen.Select(async file =>
            {
                try
                {
                    await downloadService.DownloadCivitFileAsync(Model!, file.Version, file.CivitFile, folderOf(file));
                }
                catch (Exception)
                {
                    // A failed or cancelled download shows on the progress page.
                }
            }));
        }
        finally
        {
            IsDownloading = false;
            UpdateInstalled();
        }
    }

    private void Delete(Func<(FilePath File, ConnectedModelInfo Info), bool> which)
    {
        foreach (var (file, _) in CivitDownloads.FindConnectedFiles(ModelsDir, ModelId).Where(which))
        {
            File.Delete(file);
            File.Delete(ConnectedModelInfo.PathBeside(file));
        }
        UpdateInstalled();
    }

    /// <summary>
    /// Marks the versions and files that are in the data folder, by the connected-model info saved beside them.
    /// </summary>
    private void UpdateInstalled()
    {
        if (Model is null || !settingsManager.IsLibraryDirSet)
            return;
        var connected = CivitDownloads.FindConnectedFiles(ModelsDir, ModelId);
        foreach (var version in ModelVersions)
            version.IsInstalled = connected.Any(c => c.Info.VersionId == version.ModelVersion.Id);
        foreach (var file in Files)
            file.IsInstalled = connected.Any(c => c.Info.VersionId == file.Version.Id && c.File.Name == file.CivitFile.Name);
        OnPropertyChanged(nameof(IsInstalled));
        UpdateDownloadFolders();
    }

    /// <summary>
    /// The selected file's default folder and the folders under it, relative to the data folder.
    /// </summary>
    private void UpdateDownloadFolders()
    {
        if (SelectedFile is not { } file || !settingsManager.IsLibraryDirSet)
        {
            DownloadFolderMenuItems = [];
            return;
        }
        var folder = ModelsDir.JoinDir(DefaultFolder(file));
        DownloadFolderMenuItems =
        [
            DefaultLocation(file),
            .. (folder.Exists ? Directory.EnumerateDirectories(folder, "*", SearchOption.AllDirectories) : [])
                .Select(d => Path.GetRelativePath(settingsManager.LibraryDir, d))
                .Order(),
        ];
    }
}

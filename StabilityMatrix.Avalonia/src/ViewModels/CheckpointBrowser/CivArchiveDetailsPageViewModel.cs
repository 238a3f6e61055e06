using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Input.Platform;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api.CivArchive;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;

/// <summary>
/// One CivArchive model: its versions, and the chosen version's images, files, tags and trigger
/// words. A file downloads (through the download service) into the models folder of the model's
/// type, or a chosen one, with the model's ConnectedModelInfo beside it.
/// </summary>
[View(typeof(Views.CivArchiveDetailsPage))]
public partial class CivArchiveDetailsPageViewModel(
    CivArchiveApiClient client,
    ITrackedDownloadService downloadService,
    ISettingsManager settingsManager
) : ViewModelBase
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Descriptions), nameof(DefaultLocation))]
    private CivArchiveModel? model;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Images))]
    private CivArchiveModelVersion? selectedVersion;

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private string? errorMessage;

    /// <summary>
    /// Whether a file of the chosen version is in one of the model folders.
    /// </summary>
    [ObservableProperty]
    private bool isInstalled;

    [ObservableProperty]
    private bool isDownloading;

    public IReadOnlyList<GalleryImage> Images => SelectedVersion?.Images.Select(url => new GalleryImage(url)).ToList() ?? [];

    /// <summary>
    /// The description's paragraphs.
    /// </summary>
    public IReadOnlyList<string> Descriptions =>
        Model?.Description?.Split("\n\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() ?? [];

    /// <summary>
    /// The model folders (relative to the data folder) a download can go to.
    /// </summary>
    public IReadOnlyList<string> DownloadLocations { get; } =
        Enum.GetValues<SharedFolderType>().Select(type => Path.Combine("Models", type.ToString())).ToList();

    public string DefaultLocation => Path.Combine("Models", CivArchiveModel.FolderType(Model?.Type).ToString());

    /// <summary>
    /// Loads the model, showing the given version (else the latest).
    /// </summary>
    public async Task LoadAsync(int modelId, int versionId = 0)
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            Model = await client.GetModelAsync(modelId);
            SelectedVersion = Model.Versions.FirstOrDefault(v => v.Id == versionId) ?? Model.Versions.FirstOrDefault();
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            ErrorMessage = $"Could not load the model: {e.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    partial void OnSelectedVersionChanged(CivArchiveModelVersion? value) => UpdateInstalled();

    [RelayCommand]
    private Task DownloadFileAsync(CivArchiveFile file) => DownloadAsync(file, DefaultLocation);

    [RelayCommand]
    private Task DownloadModelToDefaultLocationAsync() => DownloadModelToLocationAsync(DefaultLocation);

    /// <summary>
    /// Downloads the version's primary file into the location.
    /// </summary>
    [RelayCommand]
    private async Task DownloadModelToLocationAsync(string location)
    {
        if (SelectedVersion?.Files is { Count: > 0 } files)
            await DownloadAsync(files.FirstOrDefault(f => f.IsPrimary) ?? files[0], location);
    }

    [RelayCommand]
    private Task CopySha256Async(CivArchiveFile file) => CopyAsync(file.Sha256);

    [RelayCommand]
    private Task CopyTriggerWordAsync(string word) => CopyAsync(word);

    [RelayCommand]
    private void OpenInBrowser(CivArchiveFileMirror mirror) => IOCommands.OpenUrlCommand.Execute(mirror.Url);

    [RelayCommand]
    private void ShowImageDialog(GalleryImage image) => IOCommands.OpenUrlCommand.Execute(image.Path);

    private async Task DownloadAsync(CivArchiveFile file, string location)
    {
        if (file.Mirrors.FirstOrDefault() is not { } mirror || Model is not { } model || SelectedVersion is not { } version)
            return;

        var path = settingsManager.LibraryDir.JoinDir(location).JoinFile(file.Name);
        var download = downloadService.NewDownload(new Uri(mirror.Url), path);
        download.Start();
        IsDownloading = true;
        try
        {
            await download.WaitForCompletion();
        }
        catch (Exception)
        {
            // A failed or cancelled download shows on the progress page.
            return;
        }
        finally
        {
            IsDownloading = false;
        }

        new ConnectedModelInfo
        {
            Source = "CivArchive",
            ModelId = model.Id,
            VersionId = version.Id,
            ModelName = model.Name,
            VersionName = version.Name,
            ModelType = model.Type,
            BaseModel = version.BaseModel,
            Nsfw = model.Nsfw,
            Tags = [.. model.Tags],
            TrainedWords = [.. version.TrainedWords],
            Hashes = file.Sha256 is { } sha256 ? new() { ["SHA256"] = sha256 } : new(),
            ThumbnailUrl = version.Images.FirstOrDefault(),
            ImportedAt = DateTimeOffset.Now,
        }.SaveBeside(path);
        UpdateInstalled();
    }

    private void UpdateInstalled() =>
        IsInstalled = SelectedVersion?.Files.Any(file => IsInModelFolders(settingsManager, file.Name)) == true;

    /// <summary>
    /// Whether a file of that name is in one of the data folder's model folders.
    /// </summary>
    public static bool IsInModelFolders(ISettingsManager settingsManager, string fileName) =>
        Enum.GetValues<SharedFolderType>()
            .Any(type => settingsManager.LibraryDir.JoinDir("Models", type.ToString()).JoinFile(fileName).Exists);

    public static async Task CopyAsync(string? text)
    {
        if (!string.IsNullOrEmpty(text) && App.MainWindow?.Clipboard is { } clipboard)
            await clipboard.SetTextAsync(text);
    }

    /// <summary>
    /// An image of the gallery, by its URL.
    /// </summary>
    public record GalleryImage(string Path);
}

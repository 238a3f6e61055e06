using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Helper;
using StabilityMatrix.Core.Processes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Confirms the download of one file (its name, size, author, info and licence) into its models
/// folder.
/// </summary>
[View(typeof(DownloadResourceDialog))]
public partial class DownloadResourceViewModel(ITrackedDownloadService downloadService, IModelIndexService modelIndex)
    : ContentDialogViewModelBase
{
    private static readonly HttpClient Http = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FileNameDisplay))]
    private RemoteResource resource = null!;

    [ObservableProperty]
    private string? fileSizeText;

    public string FileNameDisplay => Resource.FileName;

    public override async void OnLoaded() => FileSizeText = FormatSize(await GetSizeAsync(Resource));

    [RelayCommand]
    private void OpenInfoUrl()
    {
        if (Resource.InfoUrl is { } url)
            ProcessRunner.OpenUrl(url.ToString());
    }

    public Task DownloadAsync() => DownloadAsync(downloadService, modelIndex, Resource);

    /// <summary>
    /// The file's size as the server tells it (a HEAD request); null when it does not answer.
    /// </summary>
    public static async Task<long?> GetSizeAsync(RemoteResource resource)
    {
        try
        {
            using var response = await Http.SendAsync(new HttpRequestMessage(HttpMethod.Head, resource.DownloadUrl));
            return response.IsSuccessStatusCode ? response.Content.Headers.ContentLength : null;
        }
        catch (HttpRequestException)
        {
            return null;
        }
    }

    public static string FormatSize(long? bytes) =>
        bytes is { } size ? Converters.FileSizeConverters.HumanizeFileSizeConverter.Convert(size / 1024d, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string ?? "" : "Unknown size";

    /// <summary>
    /// Downloads the file into Models/&lt;its folder type&gt; through the download service (so the
    /// progress page lists it), then reads the model index again.
    /// </summary>
    public static async Task DownloadAsync(ITrackedDownloadService downloadService, IModelIndexService modelIndex, RemoteResource resource)
    {
        var path = modelIndex.ModelsDir.JoinDir(resource.ContextType.ToString()).JoinFile(resource.FileName);
        var download = downloadService.NewDownload(resource.DownloadUrl, path);
        download.Start();
        try
        {
            await download.WaitForCompletion();
        }
        catch (Exception)
        {
            // A failed or cancelled download shows on the progress page (a failed one also as an error).
            return;
        }
        modelIndex.Refresh();
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.Title = "Download Model";
        dialog.PrimaryButtonText = "Download";
        dialog.CloseButtonText = "Cancel";
        dialog.DefaultButton = FAContentDialogButton.Primary;
        return dialog;
    }
}

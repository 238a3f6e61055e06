using System.Net.Http;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.Api;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Models offered after the first package: CivitAI's most downloaded checkpoints and LoRAs; the
/// ticked ones download (each its newest version's primary file) into the models folder of their
/// type, with their connected-model info.
/// </summary>
[View(typeof(RecommendedModelsDialog))]
public partial class RecommendedModelsViewModel(CivitApiClient client, ITrackedDownloadService downloadService, ISettingsManager settingsManager)
    : ContentDialogViewModelBase
{
    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private IReadOnlyList<RecommendedModelItemViewModel> recommendedModels = [];

    public override void OnLoaded() => _ = LoadAsync();

    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            var page = await client.GetModelsAsync(
                new CivitModelsRequest { Types = ["Checkpoint", "LORA"], Sort = "Most Downloaded", Nsfw = false, Limit = 12 }
            );
            RecommendedModels = page.Items.Where(m => m.ModelVersions.FirstOrDefault()?.Files.Count > 0).Select(m => new RecommendedModelItemViewModel(m)).ToList();
        }
        catch (Exception e) when (e is HttpRequestException or JsonException)
        {
            RecommendedModels = []; // nothing to recommend while the site does not answer
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Downloads the ticked models; completes when their downloads have ended.
    /// </summary>
    public Task DownloadSelectedAsync() =>
        Task.WhenAll(
            RecommendedModels
                .Where(m => m.IsSelected)
                .Select(m =>
                {
                    var version = m.CivitModel.ModelVersions[0];
                    var file = version.Files.FirstOrDefault(f => f.Primary) ?? version.Files[0];
                    var folder = settingsManager.LibraryDir.JoinDir("Models", CivitDownloads.FolderTypeOf(m.CivitModel, file).ToString());
                    return downloadService.DownloadCivitFileAsync(m.CivitModel, version, file, folder);
                })
        );

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.FullSizeDesired = true;
        dialog.PrimaryButtonText = Resources.Action_Download;
        dialog.CloseButtonText = Resources.Action_Close;
        dialog.DefaultButton = FAContentDialogButton.Primary;
        return dialog;
    }
}

public partial class RecommendedModelItemViewModel(CivitModel civitModel) : ObservableObject
{
    public CivitModel CivitModel { get; } = civitModel;

    [ObservableProperty]
    private bool isSelected;

    public Uri? ThumbnailUrl => CivitModel.ModelVersions.FirstOrDefault()?.Images.FirstOrDefault()?.Url is { } url ? new Uri(url) : null;

    public string Author => $"by {CivitModel.Creator?.Username}";

    [RelayCommand]
    private void ToggleSelected() => IsSelected = !IsSelected;
}

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Models.CheckpointOrganizer;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;
using Status = StabilityMatrix.Avalonia.Models.CheckpointOrganizer.ModelOrganizationPreviewStatus;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Previews a naming pattern over the local models (counts, rows filtered by status) and organizes
/// the ready files.
/// </summary>
[View(typeof(OrganizeModelsDialog))]
public partial class OrganizeModelsDialogViewModel(
    ModelOrganizationService organizer,
    IModelIndexService modelIndex,
    CivitApiClient civitApi
) : ContentDialogViewModelBase
{
    private const int ShownItemCount = 50;

    private IReadOnlyList<ModelOrganizationPreviewItem> allItems = [];

    private IReadOnlyList<LocalModelFile> outdatedFiles = [];

    [ObservableProperty]
    private string? organizePattern;

    [ObservableProperty]
    private string? patternError;

    [ObservableProperty]
    private string? patternPreviewText;

    [ObservableProperty]
    private bool showReady = true;

    [ObservableProperty]
    private bool showConflict = true;

    [ObservableProperty]
    private bool showSkipped = true;

    [ObservableProperty]
    private bool showAllItems;

    [ObservableProperty]
    private bool isFormatVariablesTipOpen;

    [ObservableProperty]
    private OrganizeSummary summary = new(0, 0, 0, "");

    [ObservableProperty]
    private IReadOnlyList<ModelOrganizationPreviewItem> previewItems = [];

    [ObservableProperty]
    private int hiddenItemCount;

    public IReadOnlyList<ModelOrganizationVariable> FormatVariables => organizer.FormatVariables;

    public string ShowMoreText => ShowAllItems ? "Show fewer" : $"Show {HiddenItemCount} more";

    public bool HasMissingMetadata => Summary.SkippedCount > 0;

    public string MissingMetadataText => $"{Summary.SkippedCount} files have no connected model info for this pattern.";

    /// <summary>
    /// Files whose CivitAI info was saved before the site published their version (see CheckOutdatedMetadataAsync).
    /// </summary>
    public bool HasOutdatedMetadata => outdatedFiles.Count > 0;

    public string OutdatedMetadataText => $"{outdatedFiles.Count} files have info older than their site's.";

    public bool IsMetadataBannerVisible => HasMissingMetadata || HasOutdatedMetadata;

    public bool IsNothingToMove => allItems.Count > 0 && Summary.ReadyCount == 0;

    public string NothingToMoveText =>
        Summary.ConflictCount + Summary.SkippedCount == 0
            ? "Every file is where the pattern puts it already."
            : $"{Summary.ConflictCount} conflicts and {Summary.SkippedCount} skipped files stay where they are.";

    public string NothingToMoveActionText => "Show all files";

    public bool CanOrganize => Summary.ReadyCount > 0;

    partial void OnOrganizePatternChanged(string? value) => UpdatePreview();

    partial void OnShowReadyChanged(bool value) => ShowItems();

    partial void OnShowConflictChanged(bool value) => ShowItems();

    partial void OnShowSkippedChanged(bool value) => ShowItems();

    partial void OnShowAllItemsChanged(bool value) => ShowItems();

    private void UpdatePreview()
    {
        var pattern = OrganizePattern?.Trim() ?? "";
        PatternError = pattern.Length == 0 ? null : ModelOrganizationService.ValidatePattern(pattern);
        allItems = pattern.Length == 0 ? [] : organizer.Preview(pattern);
        Summary = new OrganizeSummary(
            allItems.Count(i => i.Status == Status.Ready),
            allItems.Count(i => i.Status == Status.Conflict),
            allItems.Count(i => i.Status == Status.Skipped),
            modelIndex.ModelsDir
        );
        PatternPreviewText = allItems.FirstOrDefault(i => i.TargetPath is not null)?.TargetPath is { } example
            ? $"e.g. {example}"
            : null;
        foreach (var name in new[] { nameof(HasMissingMetadata), nameof(MissingMetadataText), nameof(IsMetadataBannerVisible),
                     nameof(IsNothingToMove), nameof(NothingToMoveText), nameof(CanOrganize) })
            OnPropertyChanged(name);
        OrganizeCommand.NotifyCanExecuteChanged();
        ShowItems();
    }

    private void ShowItems()
    {
        var shown = allItems
            .Where(i => i.Status switch
            {
                Status.Ready => ShowReady,
                Status.Conflict => ShowConflict,
                Status.Skipped => ShowSkipped,
                _ => true,
            })
            .ToList();
        HiddenItemCount = ShowAllItems ? 0 : Math.Max(0, shown.Count - ShownItemCount);
        PreviewItems = shown.Take(ShowAllItems ? shown.Count : ShownItemCount).ToList();
        OnPropertyChanged(nameof(ShowMoreText));
    }

    [RelayCommand]
    private void ShowFormatVariables() => IsFormatVariablesTipOpen = !IsFormatVariablesTipOpen;

    /// <summary>
    /// Focusing an empty pattern box shows the variables it can use.
    /// </summary>
    [RelayCommand]
    private void PatternFocused() => IsFormatVariablesTipOpen |= string.IsNullOrEmpty(OrganizePattern);

    public override void OnLoaded() => _ = CheckOutdatedMetadataAsync();

    /// <summary>
    /// Asks CivitAI for the models of the connected files; a model the site no longer has is left out.
    /// </summary>
    public async Task CheckOutdatedMetadataAsync()
    {
        var outdated = new List<LocalModelFile>();
        foreach (var files in modelIndex.Models.Where(m => m.ConnectedModelInfo?.Source == "CivitAI").GroupBy(m => m.ConnectedModelInfo!.ModelId))
        {
            try
            {
                var site = await civitApi.GetModelAsync(files.Key);
                outdated.AddRange(files.Where(file =>
                    site.ModelVersions.FirstOrDefault(v => v.Id == file.ConnectedModelInfo!.VersionId)?.PublishedAt > file.ConnectedModelInfo!.ImportedAt));
            }
            catch (HttpRequestException) { }
        }
        outdatedFiles = outdated;
        foreach (var name in new[] { nameof(HasOutdatedMetadata), nameof(OutdatedMetadataText), nameof(IsMetadataBannerVisible) })
            OnPropertyChanged(name);
    }

    /// <summary>
    /// Looks up each file without info on CivitAI by its SHA256 and saves the info of the version found.
    /// </summary>
    [RelayCommand]
    private async Task FindMetadata()
    {
        foreach (var file in modelIndex.Models.Where(m => m.ConnectedModelInfo is null).ToList())
        {
            var sha256 = (await modelIndex.GetHashesAsync(file)).Sha256;
            try
            {
                if (await civitApi.GetModelVersionByHashAsync(sha256) is { } version)
                    await SaveSiteInfoAsync(file, version.ModelId, version.Id, sha256);
            }
            catch (HttpRequestException) { }
        }
        modelIndex.Refresh();
        UpdatePreview();
    }

    [RelayCommand]
    private async Task UpdateMetadata()
    {
        foreach (var file in outdatedFiles)
        {
            var info = file.ConnectedModelInfo!;
            try
            {
                await SaveSiteInfoAsync(file, info.ModelId, info.VersionId, info.Hashes.GetValueOrDefault("SHA256"));
            }
            catch (HttpRequestException) { }
        }
        modelIndex.Refresh();
        UpdatePreview();
        await CheckOutdatedMetadataAsync();
    }

    /// <summary>
    /// Saves beside the file the site's info of the version's file of that hash (else its primary file).
    /// </summary>
    private async Task SaveSiteInfoAsync(LocalModelFile file, int modelId, int versionId, string? sha256)
    {
        var model = await civitApi.GetModelAsync(modelId);
        if (model.ModelVersions.FirstOrDefault(v => v.Id == versionId) is not { Files.Count: > 0 } version)
            return;
        var siteFile = version.Files.FirstOrDefault(f => string.Equals(f.Hashes.GetValueOrDefault("SHA256"), sha256, StringComparison.OrdinalIgnoreCase))
            ?? version.Files.FirstOrDefault(f => f.Primary)
            ?? version.Files[0];
        CivitDownloads.ToConnectedModelInfo(model, version, siteFile).SaveBeside(file.FullPath);
    }

    [RelayCommand]
    private void NothingToMoveAction()
    {
        ShowReady = ShowConflict = ShowSkipped = true;
        ShowAllItems = true;
    }

    [RelayCommand(CanExecute = nameof(CanOrganize))]
    private void Organize()
    {
        organizer.Organize(allItems);
        CloseDialog(FAContentDialogResult.Primary);
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.FullSizeDesired = true;
        return dialog;
    }
}

public record OrganizeSummary(int ReadyCount, int ConflictCount, int SkippedCount, string DestinationRoot);

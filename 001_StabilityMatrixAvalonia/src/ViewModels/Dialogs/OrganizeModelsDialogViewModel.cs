using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Models.CheckpointOrganizer;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Services;
using Status = StabilityMatrix.Avalonia.Models.CheckpointOrganizer.ModelOrganizationPreviewStatus;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Previews a naming pattern over the local models (counts, rows filtered by status) and organizes
/// the ready files.
/// </summary>
[View(typeof(OrganizeModelsDialog))]
public partial class OrganizeModelsDialogViewModel(ModelOrganizationService organizer, IModelIndexService modelIndex)
    : ContentDialogViewModelBase
{
    private const int ShownItemCount = 50;

    private IReadOnlyList<ModelOrganizationPreviewItem> allItems = [];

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
    /// No file's info is known to be older than its site's.
    /// </summary>
    public bool HasOutdatedMetadata => false;

    public string OutdatedMetadataText => "";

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

    /// <summary>
    /// Finding a file's site model by its hash needs the site's client, which is not joined here.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanNotRun))]
    private void FindMetadata() { }

    [RelayCommand(CanExecute = nameof(CanNotRun))]
    private void UpdateMetadata() { }

    private static bool CanNotRun() => false;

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

/*
 * Works out which companion files a model's workflow profile needs that the model index lacks, and
 * offers them for download. OfferMissingAsync shows nothing when none are missing, the single-file
 * download dialog for one, and this checklist for several. Each checklist item reports selection
 * and size changes through a callback, so the selected count and total size are raised again.
 * Sizes come from HEAD requests when the dialog loads, and on confirmation the selected files are
 * downloaded into their models folders.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Helper;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// A file to choose for download, with its size once known.
/// </summary>
public partial class DownloadableModelItemViewModel(string displayName, RemoteResource resource, Action changed) : ObservableObject
{
    public string DisplayName { get; } = displayName;

    public RemoteResource Resource { get; } = resource;

    public string ModelType => Converters.EnumDescriptionConverter.GetDescription(Resource.ContextType);

    public string FileName => Resource.FileName;

    [ObservableProperty]
    private bool isSelected = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FileSizeText))]
    private long? fileSize;

    /// <summary>
    /// Shows an ellipsis while the size is null, which is also where it stays when the server gave
    /// no size.
    /// </summary>
    public string FileSizeText => FileSize is null ? "…" : DownloadResourceViewModel.FormatSize(FileSize);

    /// <summary>
    /// Both hooks call the parent's OnItemChanged, passed in by AddItem, so the parent's count and
    /// total are raised again.
    /// </summary>
    partial void OnIsSelectedChanged(bool value) => changed();

    partial void OnFileSizeChanged(long? value) => changed();
}

/// <summary>
/// The companion files (VAE, text encoders) that a model's workflow profile needs and the models
/// folders lack: the user picks which to download.
/// </summary>
[View(typeof(DownloadMissingModelsDialog))]
public partial class DownloadMissingModelsViewModel(ITrackedDownloadService downloadService, IModelIndexService modelIndex)
    : ContentDialogViewModelBase
{
    public string Description { get; set; } = "These models are needed but missing. Choose the ones to download.";

    public ObservableCollection<DownloadableModelItemViewModel> Items { get; } = [];

    [ObservableProperty]
    private bool isCalculatingSizes;

    public int SelectedCount => Items.Count(i => i.IsSelected);

    /// <summary>
    /// Items without a known size add 0, so the total grows as sizes arrive.
    /// </summary>
    public string TotalSizeText =>
        DownloadResourceViewModel.FormatSize(Items.Where(i => i.IsSelected).Sum(i => i.FileSize ?? 0));

    public void AddItem(InferenceCompanion companion) =>
        Items.Add(new DownloadableModelItemViewModel(companion.DisplayName, companion.Download, OnItemChanged));

    private void OnItemChanged()
    {
        OnPropertyChanged(nameof(SelectedCount));
        OnPropertyChanged(nameof(TotalSizeText));
    }

    [RelayCommand]
    private void SelectAll() => Items.ToList().ForEach(i => i.IsSelected = true);

    [RelayCommand]
    private void DeselectAll() => Items.ToList().ForEach(i => i.IsSelected = false);

    public override async void OnLoaded()
    {
        IsCalculatingSizes = true;
        // The requests run concurrently; each item's size is set as its own request ends, so the
        // total updates progressively.
        await Task.WhenAll(Items.Select(async i => i.FileSize = await DownloadResourceViewModel.GetSizeAsync(i.Resource)));
        IsCalculatingSizes = false;
    }

    public async Task DownloadSelectedAsync()
    {
        // Downloads run one after another; DownloadAsync returns without throwing when one fails,
        // so the rest still run.
        foreach (var item in Items.Where(i => i.IsSelected).ToList())
            await DownloadResourceViewModel.DownloadAsync(downloadService, modelIndex, item.Resource);
    }

    /// <summary>
    /// The companions the model's workflow profile needs (its VAE and text encoders) that no file
    /// of their models folder matches.
    /// </summary>
    public static IReadOnlyList<InferenceCompanion> FindMissing(IModelIndexService modelIndex, HybridModelFile model)
    {
        // The second argument is true only when the model's own file sits in the DiffusionModels
        // folder.
        var profile = InferenceWorkflowProfile.Detect(model, model.Local?.FolderType == SharedFolderType.DiffusionModels);
        var companions = profile.GetEncoderCompanions(model).ToList();
        if (profile.VaeCompanion is { } vae)
            companions.Add(vae);
        // A companion counts as missing when no indexed file of its download's folder type passes
        // its file name match.
        return companions
            .Where(c => !modelIndex.FindByFolderType(c.Download.ContextType).Any(f => c.Matches(f.FileName)))
            .ToList();
    }

    /// <summary>
    /// Offers the missing companions of the model: one in the single-file dialog, several in this
    /// list; the chosen ones are downloaded.
    /// </summary>
    public static async Task OfferMissingAsync(IServiceProvider services, HybridModelFile model)
    {
        var missing = FindMissing(services.GetRequiredService<IModelIndexService>(), model);
        // With no companion missing, neither dialog is shown.
        if (missing.Count == 1)
        {
            var single = services.GetRequiredService<DownloadResourceViewModel>();
            single.Resource = missing[0].Download;
            if (await single.GetDialog().ShowAsync(App.MainWindow) == FAContentDialogResult.Primary)
                await single.DownloadAsync();
        }
        else if (missing.Count > 1)
        {
            var list = services.GetRequiredService<DownloadMissingModelsViewModel>();
            missing.ToList().ForEach(list.AddItem);
            if (await list.GetDialog().ShowAsync(App.MainWindow) == FAContentDialogResult.Primary)
                await list.DownloadSelectedAsync();
        }
    }

    /// <summary>
    /// Labels the dialog's buttons; the primary Download result is what OfferMissingAsync checks
    /// before downloading.
    /// </summary>
    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.Title = "Download Missing Models";
        dialog.PrimaryButtonText = "Download";
        dialog.CloseButtonText = "Cancel";
        dialog.DefaultButton = FAContentDialogButton.Primary;
        return dialog;
    }
}

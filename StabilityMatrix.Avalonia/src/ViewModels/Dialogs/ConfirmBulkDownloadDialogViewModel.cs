using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.Api;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Asks before every version of a CivitAI model is downloaded: one model file of each version, by the
/// preferred precision and pruned or full, and the versions' VAEs when asked.
/// </summary>
[View(typeof(ConfirmBulkDownloadDialog))]
public partial class ConfirmBulkDownloadDialogViewModel : ContentDialogViewModelBase
{
    public const string AnyPrecision = "Any";

    [ObservableProperty]
    private CivitModel? model;

    [ObservableProperty]
    private bool includeVae;

    [ObservableProperty]
    private bool preferPruned = true;

    [ObservableProperty]
    private IReadOnlyList<string> availablePrecisions = [AnyPrecision];

    [ObservableProperty]
    private string selectedPrecision = AnyPrecision;

    [ObservableProperty]
    private IReadOnlyList<CivitFileDisplayViewModel> filesToDownload = [];

    [ObservableProperty]
    private string downloadSummary = "";

    partial void OnModelChanged(CivitModel? value)
    {
        AvailablePrecisions =
        [
            AnyPrecision,
            .. (value?.ModelVersions ?? []).SelectMany(v => v.Files).Select(f => f.Metadata.Fp).OfType<string>().Distinct(),
        ];
        UpdateFiles();
    }

    partial void OnIncludeVaeChanged(bool value) => UpdateFiles();

    partial void OnPreferPrunedChanged(bool value) => UpdateFiles();

    partial void OnSelectedPrecisionChanged(string value) => UpdateFiles();

    /// <summary>
    /// The files of a version to download: its model file of the precision asked (when it has one),
    /// pruned or full as preferred, else its primary; and its VAEs when asked.
    /// </summary>
    public static IEnumerable<CivitFile> ChooseFiles(CivitModelVersion version, bool includeVae, bool preferPruned, string precision)
    {
        var models = version.Files.Where(f => f.IsModel).ToList();
        if (models.Any(f => f.Metadata.Fp == precision))
            models = models.Where(f => f.Metadata.Fp == precision).ToList();
        var chosen = models.OrderByDescending(f => f.IsPruned == preferPruned).ThenByDescending(f => f.Primary).FirstOrDefault();
        if (chosen is not null)
            yield return chosen;
        if (includeVae)
            foreach (var vae in version.Files.Where(f => f.Type == "VAE"))
                yield return vae;
    }

    private void UpdateFiles()
    {
        FilesToDownload = (Model?.ModelVersions ?? [])
            .SelectMany(v => ChooseFiles(v, IncludeVae, PreferPruned, SelectedPrecision)
                .Select(f => new CivitFileDisplayViewModel(new CivitFileViewModel(v, f))))
            .ToList();
        var size = CivitFile.FormatSize(FilesToDownload.Sum(f => f.FileViewModel.CivitFile.SizeKb));
        DownloadSummary = $"{FilesToDownload.Count} files ({size}) of {Model?.ModelVersions.Count ?? 0} versions";
    }
}

/// <summary>
/// A file the bulk download would bring.
/// </summary>
public class CivitFileDisplayViewModel(CivitFileViewModel fileViewModel)
{
    public CivitFileViewModel FileViewModel { get; } = fileViewModel;
}

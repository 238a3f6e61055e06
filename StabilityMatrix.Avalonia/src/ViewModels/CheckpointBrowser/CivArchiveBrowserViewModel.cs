using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api.CivArchive;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;

/// <summary>
/// The CivArchive tab: search with model type and base model filters, results as cards; a card
/// opens the model's details in the tab, and going back returns to the results.
/// </summary>
[View(typeof(Views.CivArchiveBrowserPage))]
public partial class CivArchiveBrowserViewModel : PageViewModelBase, IHandleNavigation
{
    private readonly CivArchiveApiClient client;
    private readonly IServiceProvider services;
    private readonly ISettingsManager settingsManager;
    private bool hasSearched;
    private int searchNumber;

    public CivArchiveBrowserViewModel(CivArchiveApiClient client, IServiceProvider services, ISettingsManager settingsManager)
    {
        this.client = client;
        this.services = services;
        this.settingsManager = settingsManager;
        TypeFilters = new[] { "Checkpoint", "LORA", "TextualInversion", "VAE", "Controlnet" }.Select(NewFilter).ToList();
        BaseModelFilters = new[] { "SD 1.5", "SDXL 1.0", "Pony", "Flux.1 D" }.Select(NewFilter).ToList();
    }

    public override string Title => "CivArchive";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Library };

    public IReadOnlyList<FilterOption> TypeFilters { get; }

    public IReadOnlyList<FilterOption> BaseModelFilters { get; }

    [ObservableProperty]
    private string? searchQuery;

    [ObservableProperty]
    private IReadOnlyList<CivArchiveSearchResult> results = [];

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private string? errorMessage;

    /// <summary>
    /// The cards' scale.
    /// </summary>
    [ObservableProperty]
    private double resizeFactor = 1;

    /// <summary>
    /// Whether a card shows its whole image centred on a blurred fill, rather than filling the card.
    /// </summary>
    [ObservableProperty]
    private bool showCenteredImages = true;

    /// <summary>
    /// The opened model's details, shown instead of the results.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDetailsOpen))]
    private CivArchiveDetailsPageViewModel? details;

    public bool IsDetailsOpen => Details is not null;

    public override void OnLoaded()
    {
        if (!hasSearched && !SearchCommand.IsRunning)
            SearchCommand.Execute(null);
    }

    /// <summary>
    /// Searches with the query and the selected filters; a newer search's results replace an older one's.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task SearchAsync()
    {
        var number = ++searchNumber;
        hasSearched = true;
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var found = await client.SearchAsync(
                SearchQuery,
                TypeFilters.Where(f => f.IsSelected).Select(f => f.Name),
                BaseModelFilters.Where(f => f.IsSelected).Select(f => f.Name)
            );
            if (number != searchNumber)
                return;
            Results = found;
            UpdateInstalled();
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            Results = [];
            ErrorMessage = $"Could not reach CivArchive: {e.Message}";
        }
        finally
        {
            IsLoading = number != searchNumber;
        }
    }

    [RelayCommand]
    private async Task OpenModelDetailsAsync(CivArchiveSearchResult result)
    {
        // The details read the same site as the results.
        var details = ActivatorUtilities.CreateInstance<CivArchiveDetailsPageViewModel>(services, client);
        Details = details;
        await details.LoadAsync(result.Id, result.VersionId);
    }

    [RelayCommand]
    private void OpenOnCivArchive(CivArchiveSearchResult result) =>
        IOCommands.OpenUrlCommand.Execute(client.GetModelPageUrl(result.Id).AbsoluteUri);

    /// <summary>
    /// Searches for the creator's models.
    /// </summary>
    [RelayCommand]
    private Task BrowseCreatorAsync(CivArchiveSearchResult result)
    {
        SearchQuery = result.Creator;
        return SearchAsync();
    }

    [RelayCommand]
    private Task CopySha256Async(CivArchiveSearchResult result) => CivArchiveDetailsPageViewModel.CopyAsync(result.Sha256);

    [RelayCommand]
    private void CloseDetails() => GoBack();

    /// <summary>
    /// Closes the details, back to the results.
    /// </summary>
    public bool GoBack()
    {
        if (Details is null)
            return false;
        Details = null;
        UpdateInstalled();
        return true;
    }

    private FilterOption NewFilter(string name) => new(name, () => SearchCommand.Execute(null));

    private void UpdateInstalled()
    {
        foreach (var result in Results)
            result.IsInstalled = result.FileName is { } name && CivArchiveDetailsPageViewModel.IsInModelFolders(settingsManager, name);
    }

    /// <summary>
    /// A filter toggle; changing it searches again.
    /// </summary>
    public partial class FilterOption(string name, Action onChanged) : ObservableObject
    {
        public string Name { get; } = name;

        [ObservableProperty]
        private bool isSelected;

        partial void OnIsSelectedChanged(bool value) => onChanged();
    }
}

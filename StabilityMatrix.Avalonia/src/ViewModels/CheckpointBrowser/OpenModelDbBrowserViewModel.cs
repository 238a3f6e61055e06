using Avalonia.Controls.Notifications;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;

/// <summary>
/// The OpenModelDB tab: the site's models as cards, sorted while the query is empty, else those
/// matching the query. A card opens the model's details, where its files download.
/// </summary>
[View(typeof(Views.OpenModelDbBrowserPage))]
public partial class OpenModelDbBrowserViewModel(
    OpenModelDbApiClient client,
    IServiceProvider services,
    INotificationService notificationService
) : PageViewModelBase
{
    /// <summary>
    /// Every model's card, once the index has loaded.
    /// </summary>
    private IReadOnlyList<OpenModelDbBrowserCardViewModel>? allCards;

    public override string Title => "OpenModelDB";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Image };

    public IReadOnlyList<OpenModelDbSortOption> SortOptions { get; } = Enum.GetValues<OpenModelDbSortOption>();

    [ObservableProperty]
    private string? searchQuery;

    [ObservableProperty]
    private OpenModelDbSortOption selectedSortOption;

    /// <summary>
    /// True while the site's index loads.
    /// </summary>
    [ObservableProperty]
    private bool isRefreshing;

    [ObservableProperty]
    private IReadOnlyList<OpenModelDbBrowserCardViewModel> modelCardsView = [];

    public override void OnLoaded()
    {
        if (allCards is null && !RefreshCommand.IsRunning)
            RefreshCommand.Execute(null);
    }

    partial void OnSelectedSortOptionChanged(OpenModelDbSortOption value) => ShowCards();

    /// <summary>
    /// Loads the site's index the first time (and again after a failure), then shows what the query finds.
    /// </summary>
    [RelayCommand]
    private async Task RefreshAsync()
    {
        if (allCards is null)
        {
            IsRefreshing = true;
            try
            {
                var tags = client.GetTagsAsync();
                var architectures = client.GetArchitecturesAsync();
                var models = await client.GetModelsAsync();
                var (tagIndex, architectureIndex) = (await tags, await architectures);
                allCards = models
                    .Select(model => new OpenModelDbBrowserCardViewModel(model, client, tagIndex, architectureIndex))
                    .ToList();
            }
            catch (HttpRequestException e)
            {
                notificationService.Show("OpenModelDB", $"Could not load the models: {e.Message}", NotificationType.Error);
                return;
            }
            finally
            {
                IsRefreshing = false;
            }
        }
        ShowCards();
    }

    [RelayCommand]
    private async Task OpenModelCardAsync(OpenModelDbBrowserCardViewModel card)
    {
        var details = services.GetRequiredService<OpenModelDbModelDetailsViewModel>();
        details.Model = card.Model;
        await details.GetDialog().ShowAsync();
    }

    /// <summary>
    /// With a query, the cards it matches (matching names first, then the newest); else all, in the chosen order.
    /// </summary>
    private void ShowCards()
    {
        if (allCards is null)
            return;

        var query = SearchQuery?.Trim();
        ModelCardsView = string.IsNullOrEmpty(query)
            ? SelectedSortOption switch
            {
                OpenModelDbSortOption.Latest => allCards.OrderByDescending(card => card.Model.Date).ToList(),
                OpenModelDbSortOption.Oldest => allCards.OrderBy(card => card.Model.Date).ToList(),
                _ => allCards.OrderBy(card => card.Model.Name, StringComparer.OrdinalIgnoreCase).ToList(),
            }
            : allCards
                .Where(card => card.Matches(query))
                .OrderByDescending(card => card.Model.Name.Contains(query, StringComparison.OrdinalIgnoreCase))
                .ThenByDescending(card => card.Model.Date)
                .ToList();
    }
}

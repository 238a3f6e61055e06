using Avalonia.Controls.Notifications;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.CheckpointManager;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels;

/// <summary>
/// The local model files of the data folder's Models folders as cards, with search, selection,
/// organizing by a naming pattern and categories.
/// </summary>
[View(typeof(Views.CheckpointsPage))]
public partial class CheckpointsPageViewModel(IModelIndexService modelIndex, IServiceProvider services) : PageViewModelBase
{
    private IReadOnlyList<ModelCardViewModel> allCards = [];

    public override string Title => "Checkpoints";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Folder };

    public IModelIndexService ModelIndex => modelIndex;

    public IServiceProvider Services => services;

    /// <summary>
    /// The site pages of connected models, once registered (see IConnectedModelActions).
    /// </summary>
    public IConnectedModelActions? ConnectedModelActions => services.GetService<IConnectedModelActions>();

    [ObservableProperty]
    private string? searchQuery;

    [ObservableProperty]
    private IReadOnlyList<ModelCardViewModel> cards = [];

    public IEnumerable<ModelCardViewModel> SelectedCards => allCards.Where(card => card.IsSelected);

    public override void OnLoaded()
    {
        Refresh();
        // The conversion items show once a Python with PyTorch is found.
        if (ModelFormatConverter.PythonWithTorch is null)
            ModelFormatConverter.FindPythonWithTorchAsync()
                .ContinueWith(found => { if (found.Result is not null) Dispatcher.UIThread.Post(Refresh); }, TaskScheduler.Default);
    }

    partial void OnSearchQueryChanged(string? value) => ShowCards();

    /// <summary>
    /// Reads the Models folders again; the cards load their previews and hashes in the background.
    /// </summary>
    [RelayCommand]
    public void Refresh()
    {
        var selected = SelectedCards.Select(card => card.FilePath).ToHashSet();
        modelIndex.Refresh();
        allCards = modelIndex.Models.Select(model => new ModelCardViewModel(this, model)).ToList();
        foreach (var card in allCards)
        {
            card.IsSelected = selected.Contains(card.FilePath);
            _ = card.LoadAsync();
        }
        ShowCards();
    }

    private void ShowCards()
    {
        var query = SearchQuery?.Trim();
        Cards = allCards
            .Where(card =>
                string.IsNullOrEmpty(query)
                || card.DisplayName.Contains(query, StringComparison.OrdinalIgnoreCase)
                || card.Model.RelativePath.Contains(query, StringComparison.OrdinalIgnoreCase)
                || card.ModelCategory?.Contains(query, StringComparison.OrdinalIgnoreCase) == true
            )
            .ToList();
    }

    [RelayCommand]
    private void ClearSelection()
    {
        foreach (var card in allCards)
            card.IsSelected = false;
    }

    [RelayCommand]
    private async Task Organize()
    {
        var organizer = services.GetRequiredService<OrganizeModelsDialogViewModel>();
        await organizer.GetDialog().ShowAsync(); // cancelled too, the info it found or updated shows
        Refresh();
    }

    /// <summary>
    /// Manages the categories; with cards selected, also which categories those models are in.
    /// </summary>
    [RelayCommand]
    private async Task ManageCategories()
    {
        var categories = services.GetRequiredService<ModelCategoriesDialogViewModel>();
        categories.Load(SelectedCards.Select(card => card.Model).ToList());
        var dialog = categories.GetDialog();
        dialog.Title = "Model categories";
        dialog.PrimaryButtonText = "Save";
        dialog.CloseButtonText = "Cancel";
        if (await dialog.ShowAsync() != FAContentDialogResult.Primary)
            return;
        categories.Save();
        Refresh();
    }

    public void Notify(string title, string message) =>
        services.GetRequiredService<INotificationService>().Show(title, message, NotificationType.Warning);
}

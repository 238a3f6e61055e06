using CommunityToolkit.Mvvm.ComponentModel;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Settings;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels;

/// <summary>
/// The settings: a list of sub-pages, the chosen one opened in the page's own frame.
/// </summary>
[View(typeof(SettingsPage))]
public partial class SettingsViewModel : PageViewModelBase
{
    private readonly INavigationService<SettingsViewModel> navigationService;

    public override string Title => "Settings";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Settings };

    public IReadOnlyList<PageViewModelBase> SubPages { get; }

    [ObservableProperty]
    private PageViewModelBase? currentPage;

    public SettingsViewModel(
        INavigationService<SettingsViewModel> navigationService,
        InferenceSettingsViewModel inferenceSettings,
        NotificationSettingsViewModel notificationSettings
    )
    {
        this.navigationService = navigationService;
        SubPages = [inferenceSettings, notificationSettings];
    }

    partial void OnCurrentPageChanged(PageViewModelBase? value)
    {
        if (value is not null)
            navigationService.NavigateTo(value);
    }
}

/*
 * Holds the settings sub-pages and the selected one. Selecting a page opens it in the settings
 * frame through the navigation service, except when the selection only mirrors a step back that
 * the frame has already made. SettingsPage calls SelectPageGoneBackTo after its frame goes back,
 * so the selection and the frame stay in step without a second navigation.
 */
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
        MainSettingsViewModel mainSettings,
        InferenceSettingsViewModel inferenceSettings,
        NotificationSettingsViewModel notificationSettings,
        AccountSettingsViewModel accountSettings
    )
    {
        this.navigationService = navigationService;
        // The order here is the order shown. SettingsPage opens the first entry when no page is
        // selected yet.
        SubPages = [mainSettings, inferenceSettings, notificationSettings, accountSettings];
    }

    /// <summary>
    /// True only while SelectPageGoneBackTo sets CurrentPage, so the change handler skips
    /// navigating. Without it, going back would push the page onto the frame again.
    /// </summary>
    private bool isGoingBack;

    /// <summary>
    /// Selects the sub-page that the frame went back to, without opening it again.
    /// </summary>
    public void SelectPageGoneBackTo(PageViewModelBase page)
    {
        isGoingBack = true;
        CurrentPage = page;
        isGoingBack = false;
    }

    partial void OnCurrentPageChanged(PageViewModelBase? value)
    {
        if (value is not null && !isGoingBack)
            navigationService.NavigateTo(value);
    }
}

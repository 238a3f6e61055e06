using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Progress;

namespace StabilityMatrix.Avalonia.ViewModels;

/// <summary>
/// The navigation shell: each page is an item, and selecting one opens it in the frame.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The pages of the shell, in the order of its items.
    /// </summary>
    public static readonly Type[] PageTypes = [typeof(CheckpointBrowserViewModel), typeof(CheckpointsPageViewModel), typeof(PackageManager.PackageManagerViewModel), typeof(LaunchPageViewModel), typeof(InferenceViewModel), typeof(InstalledWorkflowsViewModel), typeof(ProgressManagerViewModel), typeof(SettingsViewModel)];

    private readonly INavigationService<MainWindowViewModel> navigationService;

    public IReadOnlyList<PageViewModelBase> Pages { get; }

    [ObservableProperty]
    private PageViewModelBase? currentPage;

    public MainWindowViewModel(
        INavigationService<MainWindowViewModel> navigationService,
        IServiceProvider serviceProvider
    )
    {
        this.navigationService = navigationService;
        Pages = PageTypes.Select(t => (PageViewModelBase)serviceProvider.GetRequiredService(t)).ToList();
    }

    private bool isGoingBack;

    /// <summary>
    /// Selects the page that the frame went back to, without opening it again.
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

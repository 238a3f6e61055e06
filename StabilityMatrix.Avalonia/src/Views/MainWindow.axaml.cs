/*
 * Hosts the shell's frame. The window hands its frame to the navigation service and then sets its
 * view model. Once the data folder is set, it opens the first page if none is selected. It turns
 * the navigation view's Back into a step back in the frame and passes the page now shown to the
 * view model.
 */
using Avalonia.Controls;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.Views;

public partial class MainWindow : Window
{
    private readonly INavigationService<MainWindowViewModel> navigationService;
    private readonly ISettingsManager settingsManager;

    public MainWindow(
        INavigationService<MainWindowViewModel> navigationService,
        MainWindowViewModel viewModel,
        ISettingsManager settingsManager
    )
    {
        this.navigationService = navigationService;
        this.settingsManager = settingsManager;
        InitializeComponent();
        navigationService.SetFrame(FrameView);
        DataContext = viewModel;
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // The frame navigates once its template is applied, and the pages once the data folder is set.
        if (DataContext is MainWindowViewModel viewModel)
            settingsManager.RegisterOnLibraryDirSet(_ => viewModel.CurrentPage ??= viewModel.Pages.FirstOrDefault());
    }

    private void NavigationView_OnBackRequested(object? sender, FANavigationViewBackRequestedEventArgs e)
    {
        // The page is passed on only when the service did go back. The page is found through the
        // data context of the view now in the frame.
        if (navigationService.GoBack() && FrameView.Content is Control { DataContext: PageViewModelBase page })
            (DataContext as MainWindowViewModel)?.SelectPageGoneBackTo(page);
    }
}

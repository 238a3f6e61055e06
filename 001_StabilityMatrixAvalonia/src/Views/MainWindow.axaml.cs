using Avalonia.Controls;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels;

namespace StabilityMatrix.Avalonia.Views;

public partial class MainWindow : Window
{
    private readonly INavigationService<MainWindowViewModel> navigationService;

    public MainWindow(INavigationService<MainWindowViewModel> navigationService, MainWindowViewModel viewModel)
    {
        this.navigationService = navigationService;
        InitializeComponent();
        navigationService.SetFrame(FrameView);
        DataContext = viewModel;
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // The frame navigates once its template is applied.
        if (DataContext is MainWindowViewModel viewModel)
            viewModel.CurrentPage ??= viewModel.Pages.FirstOrDefault();
    }

    private void NavigationView_OnBackRequested(object? sender, FANavigationViewBackRequestedEventArgs e) =>
        navigationService.GoBack();
}

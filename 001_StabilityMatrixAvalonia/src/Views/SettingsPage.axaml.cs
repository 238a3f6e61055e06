using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels;

namespace StabilityMatrix.Avalonia.Views;

public partial class SettingsPage : UserControlBase
{
    public SettingsPage(INavigationService<SettingsViewModel> navigationService)
    {
        InitializeComponent();
        navigationService.SetFrame(SettingsFrame);
    }

    protected override void OnLoaded(global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // The frame navigates once its template is applied.
        if (DataContext is SettingsViewModel viewModel)
            viewModel.CurrentPage ??= viewModel.SubPages[0];
    }
}

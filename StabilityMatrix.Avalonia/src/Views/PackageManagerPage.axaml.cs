using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Views;

/// <summary>
/// The package manager's frame: the installed packages, and the install pages opened over them.
/// The shell's Back goes back within the frame first.
/// </summary>
public partial class PackageManagerPage : UserControlBase, IHandleNavigation
{
    private readonly INavigationService<PackageManagerViewModel> navigationService;

    public PackageManagerPage(INavigationService<PackageManagerViewModel> navigationService)
    {
        this.navigationService = navigationService;
        InitializeComponent();
        navigationService.SetFrame(PackageManagerFrame);
    }

    protected override void OnLoaded(global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // The frame navigates once its template is applied.
        if (PackageManagerFrame.Content is null && DataContext is PackageManagerViewModel viewModel)
            navigationService.NavigateTo(viewModel.MainPackageManager);
    }

    public bool GoBack() => navigationService.GoBack();
}

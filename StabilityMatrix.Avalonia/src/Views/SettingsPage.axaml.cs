/*
 * Hosts the settings frame. The page gives its frame to the settings navigation service. When
 * loaded, it selects the first sub-page if none is selected. On the shell's Back, it steps the
 * frame back and tells the view model which sub-page the frame now shows.
 */
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Services;
using Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Views;

public partial class SettingsPage : UserControlBase, IHandleNavigation
{
    private readonly INavigationService<SettingsViewModel> navigationService;

    public SettingsPage(INavigationService<SettingsViewModel> navigationService)
    {
        this.navigationService = navigationService;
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

    /// <summary>
    /// The shell's Back goes to the sub-page shown before, and selects it.
    /// </summary>
    public bool GoBack()
    {
        // Returns false when the frame has nothing to go back to; the selection is then left as it
        // is.
        if (!navigationService.GoBack())
            return false;
        if (DataContext is SettingsViewModel viewModel && SettingsFrame.Content is Control { DataContext: PageViewModelBase page })
            viewModel.SelectPageGoneBackTo(page);
        return true;
    }
}

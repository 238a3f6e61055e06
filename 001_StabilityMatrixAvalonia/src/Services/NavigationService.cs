using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Navigation;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Services;

public class NavigationService<T>(IServiceProvider serviceProvider) : INavigationService<T>
{
    private FAFrame? frame;

    private FAFrame Frame => frame ?? throw new InvalidOperationException("The frame is not set");

    public void SetFrame(FAFrame frame)
    {
        frame.NavigationPageFactory = new ViewLocator();
        this.frame = frame;
    }

    /// <summary>
    /// Shows the view model's view; a page that is not one of the shell's (e.g. a details page)
    /// goes on the back stack, so Back returns to the page it was opened from.
    /// </summary>
    public void NavigateTo(ViewModelBase viewModel) =>
        Frame.NavigateFromObject(
            viewModel,
            new FAFrameNavigationOptions { IsNavigationStackEnabled = viewModel is not PageViewModelBase }
        );

    public void NavigateTo<TViewModel>()
        where TViewModel : ViewModelBase => NavigateTo(serviceProvider.GetRequiredService<TViewModel>());

    /// <summary>
    /// Lets the current page go back within itself first, then goes back in the frame.
    /// </summary>
    public bool GoBack()
    {
        if (Frame.Content is IHandleNavigation page && page.GoBack())
            return true;

        if (!Frame.CanGoBack)
            return false;

        Frame.GoBack();
        return true;
    }
}

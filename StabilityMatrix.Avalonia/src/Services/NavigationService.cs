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

    public void NavigateTo(ViewModelBase viewModel) => 
        Frame.NavigateFromObject(viewModel, new FAFrameNavigationOptions { IsNavigationStackEnabled = true });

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

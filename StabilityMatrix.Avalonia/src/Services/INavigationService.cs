using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;

namespace StabilityMatrix.Avalonia.Services;

/// <summary>
/// Navigates the frame of the shell that <typeparamref name="T"/> drives.
/// </summary>
public interface INavigationService<T>
{
    void SetFrame(FAFrame frame);

    void NavigateTo(ViewModelBase viewModel);

    void NavigateTo<TViewModel>()
        where TViewModel : ViewModelBase;

    bool GoBack();
}

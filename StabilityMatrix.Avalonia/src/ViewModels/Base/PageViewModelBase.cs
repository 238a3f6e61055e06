using FluentAvalonia.UI.Controls;

namespace StabilityMatrix.Avalonia.ViewModels.Base;

/// <summary>
/// A view model that the main window lists as a page of its navigation shell.
/// </summary>
public abstract class PageViewModelBase : ViewModelBase
{
    public abstract string Title { get; }

    public abstract FAIconSource IconSource { get; }
}
